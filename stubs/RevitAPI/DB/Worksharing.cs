// Stand-in for Revit (the host): worksharing, as far as who owns an element. There is one session
// here, so the host says which user has borrowed an element (another user's session cannot be had).
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }

	public partial class Document
	{
		internal readonly Dictionary<ElementId, string> owners = new Dictionary<ElementId, string>();

		/// <summary>Whether worksharing is enabled (the host says so; Revit's is read-only).</summary>
		public bool IsWorkshared { get; set; }
	}

	public static class WorksharingUtils
	{
		public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId)
		{
			string owner;
			if (!document.owners.TryGetValue(elementId, out owner) || string.IsNullOrEmpty(owner))
				return CheckoutStatus.NotOwned;
			return owner == document.Application.Username ? CheckoutStatus.OwnedByCurrentUser : CheckoutStatus.OwnedByOtherUser;
		}

		/// <summary>The host's part: the user who has borrowed the element (null: nobody).</summary>
		public static void SetOwner(Document document, ElementId elementId, string userName) => document.owners[elementId] = userName;
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		public string Username { get; set; } = "user";
	}
}
