/*
 * Lists the shared parameter elements of the active Revit document and deletes selected ones. The
 * SharedParamsPurger singleton holds the UIApplication, which callers must set before anything
 * else. delete() returns a builder that gathers names and GUIDs and, on submit, deletes all
 * matches inside one transaction. deleteInternalDefinitionsByIsToBeDeletedProperty deletes the
 * models a UI has flagged, also in one transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;


namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsPurger
{
    /// <summary>
    /// Builder for one deletion: chain byName and byGuid calls, then call submit once.
    /// </summary>
    public class SharedParamsPurgerDeleteTransaction
    {

        /// <summary>
        /// Created only when uiApp was set at construction; otherwise they stay null.
        /// </summary>
        private List<string> toBeDeletedByName;
        private List<Guid> toBeDeletedByGuid;

        /// <summary>
        /// With uiApp null the lists are left null, so byName, byGuid and submit need uiApp set
        /// before delete() is called.
        /// </summary>
        public SharedParamsPurgerDeleteTransaction()
        {
            if (SharedParamsPurger.getInstance().uiApp == null)
            {
                return;
            }

            toBeDeletedByName = new List<string>();
            toBeDeletedByGuid = new List<Guid>();
        }
        /// <summary>
        /// Returns the same builder so calls can be chained. At submit, a name is matched exactly
        /// against definition names.
        /// </summary>
        public SharedParamsPurgerDeleteTransaction byName(string name)
        {
            toBeDeletedByName.Add(name);
            return this;
        }

        public SharedParamsPurgerDeleteTransaction byGuid(Guid guid)
        {
            toBeDeletedByGuid.Add(guid);

            return this;
        }

        /// <summary>
        /// Collects the document's shared parameter elements once, then deletes every element whose
        /// name or GUID was given, each at most once, and commits. Example: byName("A").byGuid(g),
        /// where g belongs to an element named A, deletes that element once.
        /// </summary>
        public void submit()
        {
            // With nothing queued, no transaction is opened.
            if (toBeDeletedByName.Count == 0 && toBeDeletedByGuid.Count == 0)
            {
                return;
            }

            Document doc = SharedParamsPurger.getInstance().uiApp.ActiveUIDocument.Document;
            using (LinTransaction transaction = TransactionManager.getTransaction(doc, i18n.__TR("Gemeinsame Parameter bereinigen"), true))
            {
                // Read inside the transaction before any deletion, so both lookups refer to the
                // same set of element ids.
                List<InternalDefinitionModel> internalDefinitions = SharedParamsPurger.getInstance().getAllInternalDefinitions();
                // Shared by the name pass and the GUID pass, so an element hit by both is deleted
                // only once.
                HashSet<ElementId> alreadyDeleted = new HashSet<ElementId>();

                if (toBeDeletedByName.Count > 0) //Deleting by name
                {
                    Dictionary<string, List<ElementId>> lookUp = new Dictionary<string, List<ElementId>>();
                    foreach (InternalDefinitionModel def in internalDefinitions)
                    {
                        // Several shared parameters (other GUIDs) can have the same name; a
                        // deletion by that name deletes each of them.
                        if (!lookUp.ContainsKey(def.Name))
                            lookUp.Add(def.Name, new List<ElementId>());
                        lookUp[def.Name].Add(def.elementId);
                    }
                    // Names that match no definition are skipped.
                    foreach (string name in toBeDeletedByName)
                    {
                        List<ElementId> ids;
                        if (lookUp.TryGetValue(name, out ids))
                        {
                            foreach (ElementId id in ids)
                            {
                                if (!alreadyDeleted.Contains(id))
                                {
                                    doc.Delete(id);
                                    alreadyDeleted.Add(id);
                                }
                            }
                        }
                    }
                }

                if (toBeDeletedByGuid.Count > 0) //Deleting by guid
                {
                    // One element per GUID; GUIDs with no element in the document are skipped.
                    Dictionary<Guid, ElementId> lookUp = new Dictionary<Guid, ElementId>();
                    foreach (InternalDefinitionModel def in internalDefinitions)
                    {
                        lookUp.Add(def.GUID, def.elementId);
                    }
                    foreach (Guid guid in toBeDeletedByGuid)
                    {
                        ElementId id;
                        if (lookUp.TryGetValue(guid, out id) && !alreadyDeleted.Contains(id))
                        {
                            doc.Delete(id);
                            alreadyDeleted.Add(id);
                        }
                    }
                }

                transaction.commit(false);
            }
        }
    }

    /// <summary>
    /// Row describing one shared parameter element, for display and for choosing which ones to
    /// purge.
    /// </summary>
    public class InternalDefinitionModel
    {
        public bool IsToBePurged { get; set; }
        public ElementId elementId { get; set; }

        /// <summary>
        /// Gruppe holds the element's GroupId as text and Typ holds the definition's ParameterType
        /// name; getAllInternalDefinitions fills both.
        /// </summary>
        public string Gruppe { get; set; } = "";
        public string Name { get; set; } = "";
        public string Typ { get; set; } = "";

        public Guid GUID { get; set; } = Guid.Empty;
    }

    public class SharedParamsPurger
    {

        static SharedParamsPurger instance;

        /// <summary>
        /// Set by callers; every other member reads the active document through it.
        /// </summary>
        public UIApplication uiApp;

        public static SharedParamsPurger getInstance()
        {
            if (instance == null)
            {
                instance = new SharedParamsPurger();
            }

            return instance;
        }

        /// <summary>
        /// Builds a model for each SharedParameterElement in the active document, with name, type,
        /// GUID and element id; IsToBePurged starts false.
        /// </summary>
        public List<InternalDefinitionModel> getAllInternalDefinitions()
        {
            List<InternalDefinitionModel> internalDefinitions = new List<InternalDefinitionModel>();
            FilteredElementCollector collector = new Autodesk.Revit.DB.FilteredElementCollector(getInstance().uiApp.ActiveUIDocument.Document)
                .OfClass(typeof(SharedParameterElement));

            foreach (Element element in collector)
            {
                SharedParameterElement sharedparam = element as SharedParameterElement;

                InternalDefinitionModel model = new InternalDefinitionModel();
                model.Gruppe = sharedparam.GroupId.ToString();
                model.Name = sharedparam.GetDefinition().Name;
                model.Typ = sharedparam.GetDefinition().ParameterType.ToString();
                model.GUID = sharedparam.GuidValue;
                model.elementId = sharedparam.Id;

                internalDefinitions.Add(model);
            }
            return internalDefinitions;
        }

        /// <summary>
        /// Each call starts a new, empty builder.
        /// </summary>
        public SharedParamsPurgerDeleteTransaction delete()
        {
            return new SharedParamsPurgerDeleteTransaction();
        }

        /// <summary>
        /// Deletes each flagged model's element in one transaction. Unlike submit, it does not skip
        /// repeated ids.
        /// </summary>
        public void deleteInternalDefinitionsByIsToBeDeletedProperty(List<InternalDefinitionModel> internalDefinitions)
        {
            Document doc = SharedParamsPurger.getInstance().uiApp.ActiveUIDocument.Document;
            using (LinTransaction transaction = TransactionManager.getTransaction(doc, i18n.__TR("Gemeinsame Parameter bereinigen"), true))
            {
                foreach (InternalDefinitionModel model in internalDefinitions)
                {
                    if (model.IsToBePurged)
                    {
                        doc.Delete(model.elementId);
                    }
                }
                transaction.commit(false);
            }
        }
    }
}
