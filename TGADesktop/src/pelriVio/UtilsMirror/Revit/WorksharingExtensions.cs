using Autodesk.Revit.DB;
using System;

namespace pelriVio.UtilsMirror.Revit
{
	public static class WorksharingExtensions
	{
		// https://docs.microsoft.com/de-de/dotnet/csharp/programming-guide/classes-and-structs/extension-methods

		/// <summary>
		/// Figures out, if an element belongs to a shared workset and as such can be edited
		/// </summary>
		public static bool CanEditElement(this Document doc, ElementId id)
		{
			// Callers must pass a valid id; null and InvalidElementId throw rather than returning
			// false.
			if (doc == null)
				throw new ArgumentNullException("doc");

			if (id == null)
				throw new ArgumentNullException("id");

			if (id == ElementId.InvalidElementId)
				throw new ArgumentException("invalid element id", "id");

			// Without worksharing nobody else can own an element, so every element is editable.
			if (!doc.IsWorkshared)
				return true;

			switch (WorksharingUtils.GetCheckoutStatus(doc, id))
			{
				case CheckoutStatus.OwnedByOtherUser:
					return false;
				case CheckoutStatus.NotOwned:
				case CheckoutStatus.OwnedByCurrentUser:
					return true;
			}

			// Any checkout status not listed above is treated as not editable.
			return false;
		}
	}
}
