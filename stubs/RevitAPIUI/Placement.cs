// Stand-in for Revit (the host): the user places instances of a family type. The clicks come from
// the points the host queued; with none left, the user pressed Escape.
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.UI
{
	public partial class UIDocument
	{
		private static readonly Queue<XYZ> s_placements = new Queue<XYZ>();

		/// <summary>Where the user's next click places an instance (the host queues it).</summary>
		public static void QueuePlacement(XYZ point)
		{
			lock (s_placements)
				s_placements.Enqueue(point);
		}

		public static void ClearPlacements()
		{
			lock (s_placements)
				s_placements.Clear();
		}

		/// <summary>
		/// The user's next click places an instance of the type, in a transaction of its own as
		/// Revit's placement makes one (it cannot start while another is open); null when no click
		/// is queued (Escape).
		/// </summary>
		public FamilyInstance PlaceInstanceByUser(FamilySymbol symbol)
		{
			lock (s_placements)
			{
				if (s_placements.Count == 0)
					return null;
				using (var t = new Transaction(Document, "Place " + symbol.FamilyName))
				{
					t.Start();
					XYZ point = s_placements.Dequeue();
					if (!symbol.IsActive)
						symbol.Activate();
					FamilyInstance instance = Document.Create.NewFamilyInstance(point, symbol, StructuralType.NonStructural);
					t.Commit();
					return instance;
				}
			}
		}

		/// <summary>The user places an instance at each queued point, then presses Escape.</summary>
		public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
		{
			while (PlaceInstanceByUser(familySymbol) != null)
			{
			}
			throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user ended the placement.");
		}
	}
}
