using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Linq;


namespace pelriVio.UtilsMirror.Revit.Views
{
    /// <summary>
    /// A helper class to wrap the lifetime of a temporary View3D.
    /// </summary>
    /// <note>Do not use! Creating views is usually a very expensive operation!</note>
    [Obsolete("do not use this anymore! creating views is expensive and can usually be avoided!")]
    public class TemporaryView3D : IDisposable
    {
        private LinTransaction transaction;
        private Autodesk.Revit.DB.View3D view3D;

        public TemporaryView3D(Autodesk.Revit.DB.Document document)
        {
            try
            {
                this.transaction = TransactionManager.getTransaction(document, "Erstelle temporäre 3d-Ansicht.", true);

                // Create isometric 3D view
                Autodesk.Revit.DB.ElementId viewFamilyTypeId = new FilteredElementCollector(document)
                    .OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType))
                    .Cast<Autodesk.Revit.DB.ViewFamilyType>()
                    .FirstOrDefault(x => x.ViewFamily == Autodesk.Revit.DB.ViewFamily.ThreeDimensional)
                    .Id;
                this.view3D = Autodesk.Revit.DB.View3D.CreateIsometric(document, viewFamilyTypeId);
            }
            catch (Exception)
            {
                // The caller gets no object to dispose, so the transaction opened here is closed
                // (rolled back) before the failure is passed on.
                this.transaction?.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // The view is deleted before the commit, so the temporary view lands in the model only
            // inside the undo step.
            if(this.view3D != null)
            {
                view3D.Document.Delete(view3D.Id);
            }
            if (transaction != null)
            {
                transaction.commit(false);
                transaction.Dispose(); 
            }
        }

        public View3D getView3D()
        {
            return this.view3D;
        }
    }
}
