/*
 * Places and removes helper graphics in a Revit document. Connection lines and warning tags are
 * family instances loaded from the support folder, and a view filter named pelriVio_VisualHelper
 * colours the matching mechanical equipment magenta. Each insert first makes sure the filter is on
 * the active view. It then loads the family symbol, retrying once after deleting a family of the
 * same name, places the instance and commits its own transaction. The delete methods remove
 * instances by family name, and deleteAll also removes both families.
 */
using pelriVio.UtilsMirror.Revit.GUI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit.GUI {
    public class VisualHelpers {


        /// <summary>
        /// The filter is created and looked up under this name. Any project filter with this name
        /// is reused as it stands, whatever its rules.
        /// </summary>
        public static string FILTERNAME_VISUALHELPER = "pelriVio_VisualHelper";



        public static void addVisualHelpersFilterToView(Document doc, View view) {
            ParameterFilterElement visualHelperFilter = FilterUtils.getFilterInProject(doc, FILTERNAME_VISUALHELPER);
            // Nothing changes when the filter exists and is already in the view. An existing
            // filter that is missing from the view is added, and its overrides are set again.
            if (visualHelperFilter != null && FilterUtils.isFilterActiveInView(doc, view, visualHelperFilter.Id)) {
                return;
            } else {
                using (LinTransaction trans = TransactionManager.getTransaction(doc, "Add Filter Rule", true)) {


                    if (visualHelperFilter == null) {
                        IList<ElementId> categories = new List<ElementId>();
                        categories.Add(new ElementId(BuiltInCategory.OST_MechanicalEquipment));
                        // The rule matches elements whose parameter with built-in id -1010103
                        // equals "pelriVio Visual Helper". The true argument makes the comparison
                        // case-sensitive.
                        FilterRule filterColorRule = ParameterFilterRuleFactory.CreateEqualsRule(
                            new ElementId((BuiltInParameter)(-1010103)), "pelriVio Visual Helper", true
                            );
                        IList<FilterRule> colorRuleList = new List<FilterRule>();
                        colorRuleList.Add(filterColorRule);
                        visualHelperFilter = ParameterFilterElement.Create(doc, FILTERNAME_VISUALHELPER, categories, colorRuleList);
                    }

                    view.AddFilter(visualHelperFilter.Id);
                    OverrideGraphicSettings filterSettings = view.GetFilterOverrides(visualHelperFilter.Id);
                    // Both the projection line colour and the fill colour are set to RGB 255, 0,
                    // 255.
                    filterSettings.SetProjectionLineColor(new Color(0xFF, 0x00, 0xFF));
                    filterSettings.SetProjectionFillColor(new Color(0xFF, 0x00, 0xFF));

                    view.SetFilterOverrides(visualHelperFilter.Id, filterSettings);
                    trans.commit(false);
                }
            }
        }


        public static bool insertConnectionLine(Document doc, XYZ p1, XYZ p2) {
            addVisualHelpersFilterToView(doc, doc.ActiveView);

            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Hilfslinie einfügen", true)) {
                FamilySymbol connectionLine = ResourceHandling.FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Connection Line", "Standard", doc);
                // A failed load is retried once after deleting any family of that name. A second
                // failure returns false without committing.
                if (connectionLine == null) {
                    deleteFamily(doc, "pelriVio Connection Line");
                    connectionLine = ResourceHandling.FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Connection Line", "Standard", doc);
                    if (connectionLine == null) {
                        return false;
                    }
                }

                // The distance is in Revit internal length units, which is what Parameter.Set
                // expects for a length parameter.
                double dist = p1.DistanceTo(p2);

                // A symbol must be active before instances of it can be created. Regenerate then
                // brings the new instance up to date before its parameters are read.
                connectionLine.Activate();
                FamilyInstance connectionLineInstance = doc.Create.NewFamilyInstance(p1, connectionLine, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                doc.Regenerate();


                IList<Parameter> paramsLength = connectionLineInstance.GetParameters("Length");
                // Without a Length parameter the method returns false, and the transaction is not
                // committed.
                if (paramsLength.Count < 1) {
                    return false;
                }
                paramsLength.ElementAt(0).Set(dist);


                // The transform maps the Y axis onto p2 − p1. For example, p1 (0,0,0) and p2
                // (3,0,0) turn +Y onto +X.
                Transform transform = Transformations.fromVectorToVector(new XYZ(0, 1, 0), p2 - p1);
                Transformations.rotate(connectionLineInstance, transform
                    , doc
                    , true
                    );


                trans.commit(false);
            }
            return true;
        }


        public static bool insertWarningTag(Document doc, XYZ location) {
            addVisualHelpersFilterToView(doc, doc.ActiveView);

            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Warning Tag einfügen", true)) {

                //prüfen ob bereits tag vorhanden an dieser stelle
                foreach (FamilyInstance e in new List<FamilyInstance>(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(e => (e.Symbol.Family).Name == "pelriVio Warning Tag"))) {
                    // DistanceTo returns internal units, so the value is converted to millimetres
                    // before it is compared with 10.
                    double distance = UnitUtils.ConvertFromInternalUnits(e.GetTotalTransform().Origin.DistanceTo(location), DisplayUnitType.DUT_MILLIMETERS);
                    if (distance < 10) {
                        return true;
                    }
                }

                FamilySymbol warningTag = ResourceHandling.FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Warning Tag", "Standard", doc);
                if (warningTag == null) {
                    deleteFamily(doc, "pelriVio Warning Tag");
                    warningTag = ResourceHandling.FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Warning Tag", "Standard", doc);
                    if (warningTag == null) {
                        return false;
                    }
                }

                warningTag.Activate();
                FamilyInstance warningTagInstance = doc.Create.NewFamilyInstance(location, warningTag, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                doc.Regenerate();

                //move warninglabeltag korrekt auf ebene koordinate. Irgendwie rundet er zumindest auf cm sonst
                LocationPoint labelLocationPoint = warningTagInstance.Location as LocationPoint;
                // Example: a location Z of 3.0004 ft and a placed Z of 3.0 ft give a zMove of
                // 0.0004 ft, applied upward.
                double zMove = location.Z - labelLocationPoint.Point.Z;
                if (zMove != 0) {
                    XYZ vec = new XYZ(0, 0, zMove);
                    warningTagInstance.Location.Move(vec);
                }


                trans.commit(false);
            }
            return true;
        }

        public static void deleteWarningTags(Document doc) {
            List<ElementId> warningTagIdList = ElementGetters.getFamilyInstanceIdsByFamilyName(doc, "pelriVio Warning Tag");
            // With nothing to delete, no transaction is opened.
            if (warningTagIdList.Count == 0) {
                return;
            }
            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Warning Tags löschen", true)) {
                doc.Delete(warningTagIdList);
                trans.commit(false);
            }
        }

        public static void deleteConnectionLines(Document doc) {
            List<ElementId> idList = ElementGetters.getFamilyInstanceIdsByFamilyName(doc, "pelriVio Connection Line");
            if (idList.Count == 0) {
                return;
            }
            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Verbindungslinien löschen", true)) {
                doc.Delete(idList);
                trans.commit(false);
            }
        }

        public static void deleteAll(Document doc) {
            // Instances are removed before their families, all inside one outer transaction. Each
            // helper call opens its own transaction through TransactionManager.
            using (LinTransaction trans = TransactionManager.getTransaction(doc, "@visual helpers@Grafische Hilfsobjekte löschen", true)) {


                deleteConnectionLines(doc);
                deleteWarningTags(doc);
                deleteFamily(doc, "pelriVio Warning Tag");
                deleteFamily(doc, "pelriVio Connection Line");

                trans.commit(false);

            }
        }


        private static void deleteFamily(Document doc, string familyName) {
            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Familie löschen", true)) {
                // Names are compared with StringUtils.equalsNoCase, and only the first matching
                // family is deleted. The transaction is committed even when no family matches.
                List<Family> families = new List<Family>(new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Where(e => General.PrimitiveUtils.StringUtils.equalsNoCase(e.Name, familyName)));
                if (families.Count > 0) {
                    doc.Delete(families.First().Id);
                }
                trans.commit(false);
            }
        }

    }


}
