/*
 * Creates an isometric 3D view within a transaction taken from TransactionManager, and keeps both
 * for the lifetime of the object. Dispose deletes the view, then commits and disposes the
 * transaction, so callers are expected to use the object in a using block and read the view
 * through getView3D.
 */
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Views
{
    [Obsolete("do not use this anymore! creating views is expensive and can usually be avoided!")]
    public class TemporaryView3D : IDisposable
    {
        private LinTransaction transaction;
        private View3D view3D;
        
        public TemporaryView3D(Document document)
        {
            try
            {
                transaction = TransactionManager.getTransaction(document, "Erstelle temporäre 3d-Ansicht.");
                // This is null when the document has no 3D view family type. familyType.Id then
                // throws, and the catch below handles it.
                var familyType = new FilteredElementCollector(document)
                    .OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>()
                    .FirstOrDefault(x => ViewFamily.ThreeDimensional == x.ViewFamily);
                view3D = View3D.CreateIsometric(document, familyType.Id);
            }
            catch (Exception)
            {
                // A failure is passed on; as the caller gets no object to dispose, the transaction
                // opened here is closed (rolled back) first.
                transaction?.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (view3D != null)
            {
                // The view is deleted before the commit, so the view does not remain in the model.
                view3D.Document.Delete(view3D.Id);
            }

            if (transaction != null)
            {
                // If the transaction was reused from an earlier caller, getTransaction raised its
                // count.
                transaction.commit(false);
                transaction.Dispose();
            }
        }

        public View3D getView3D()
        {
            return view3D;
        }
    }
}
