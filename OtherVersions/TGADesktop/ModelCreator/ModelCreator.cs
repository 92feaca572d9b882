/*
 * Builds a Revit family for a product model and loads it into a project document, or reuses a
 * family already loaded under the same id. getFamily first searches the project for a family named
 * after an id built from the model's fields and returns its "Standard" type. Otherwise it creates
 * a family document from the first template id that yields one and imports up to three DWG
 * drawings as fine, medium and coarse geometry. It then sets their detail-level visibility,
 * rotates them for two categories, writes parameters, and adds one connector per connection entry
 * on a small extruded disc. The family is saved to the temp folder and loaded into the project.
 * The family document and each saved file are registered with a Cleaner that is disposed when
 * getFamily returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace TGADesktop.ModelCreator
{
    /// <summary>
    /// Holds only the UIApplication. getFamily is the public entry point, and the private helpers
    /// below take the family document or model data from it.
    /// </summary>
    internal class ModelCreator
    {
        /// <summary>
        /// Type name with three uses: it is searched for in existing families, created in new
        /// families, and loaded from the saved file. All three uses must match, or a new family is
        /// built on every call and the load step finds no symbol.
        /// </summary>
        private const string DEFAULT_TYPE_NAME = "Standard";

        /// <summary>
        /// Application handle used to create family documents, to reach the active document for the
        /// load transaction, and to get the shared parameter manager.
        /// </summary>
        private UIApplication uiApp { get; set; }

        /// <summary>
        /// Only stores the application handle. No document is opened or changed here.
        /// </summary>
        public ModelCreator(UIApplication uiApp)
        {
            this.uiApp = uiApp;

        }


        /// <summary>
        /// Returns the "Standard" type of an existing family whose name equals the built id.
        /// Otherwise it creates a family document, imports up to three drawings, adds connectors
        /// and parameters, saves the family to the temp folder and loads it into doc. Returns
        /// null when no template is found, no drawing imports, or the geometry step throws.
        /// </summary>
        public FamilySymbol getFamily(ModelEntity model, Document doc)
        {
            // Every return below sits inside this using, so the cleaner is disposed on the early
            // null returns as well as on success.
            using (Cleaner cleaner = new Cleaner())
            {
                // hstName controls the lookup of an existing family below and is written as
                // manufacturer. artikelnummer is written as model and also decides how many save
                // attempts are made.
                string sName = model.hstName;
                string sId = model.artikelnummer;

                string sLangtext = model.langtext;
                // Paths of the fine, medium and coarse drawings. Any of them may be empty, and
                // tryToImport then yields no geometry for that level.
                string sDwgPath = model.fullDwgPath;
                string sDwgPathEinfach = model.fullDwgPathEinfach;
                string sDwgPathSymbol = model.fullDwgPathSymbol;

                string artikelnummernAccessories = model.artikelnummernAccessories;

                // Only file names, not folders, are passed into the family id. The id is used both
                // as the family name to match and as the base of the saved file name.
                string dwgFileName = Path.GetFileName(sDwgPath);
                string dwgFileNameEinfach = Path.GetFileName(sDwgPathEinfach);
                string dwgFileNameSymbol = Path.GetFileName(sDwgPathSymbol);

                // Build Family/Symbol id.
                string fullFamilyId = LinFamilyId.createId(
                    sName,
                    sId,
                    model.kurztextOneLineDashSeparated,
                    artikelnummernAccessories,
                    dwgFileName,
                    dwgFileNameEinfach,
                    dwgFileNameSymbol,
                    model.geometryHash
                    );

                // An empty hstName skips the lookup, so a new family document is built every time
                // for such models.
                if (!string.IsNullOrEmpty(sName))
                {
                    // Matches Family elements whose Name equals the full id exactly. No partial or
                    // case-insensitive match is made.
                    var existingFamilies = new FilteredElementCollector(doc)
                        .OfClass(typeof(Family))
                        .Where(element => element.Name == fullFamilyId).ToList();

                    // The first symbol named "Standard" in any matching family is returned at
                    // once. Families without that type are passed over, and the method goes on to
                    // build a new one.
                    foreach (var element in existingFamilies)
                    {
                        // There can be more than one version of the family each containing a certain number of FamilySymbols

                        foreach (ElementId fsId in (element as Family).GetFamilySymbolIds())
                        {
                            // Symbol ids come from the family itself, so the lookup resolves to
                            // that family's types in this document.
                            FamilySymbol symbol = doc.GetElement(fsId) as FamilySymbol;
                            if (symbol.Name == DEFAULT_TYPE_NAME)
                            {
                                return symbol;
                            }
                        }
                    }
                }


                // Stays null until a template yields a document. The loop below breaks on the
                // first success.
                Document document = null;

                // try to create document by DTTemplateId
                for (int i = 0; i < 8; i++)
                {
                    // The ids are tried in this order: productType joined by "###" with each of
                    // the five tecInsName fields, then productType alone, then the prefix for the
                    // model's category, and last the mechanical equipment prefix. The first
                    // template that yields a document wins.
                    string DTTemplateId = "";
                    switch (i)
                    {
                        case 0:
                            DTTemplateId = model.productType + "###" + model.tecInsNameAw;
                            break;
                        case 1:
                            DTTemplateId = model.productType + "###" + model.tecInsNameGs;
                            break;
                        case 2:
                            DTTemplateId = model.productType + "###" + model.tecInsNameHz;
                            break;
                        case 3:
                            DTTemplateId = model.productType + "###" + model.tecInsNameLu;
                            break;
                        case 4:
                            DTTemplateId = model.productType + "###" + model.tecInsNameTw;
                            break;
                        case 5:
                            DTTemplateId = model.productType;
                            break;
                        case 6:
                            DTTemplateId = getTemplateFilePrefixByRevitFamilyCategory(model.revitFamilyCategory);
                            break;
                        case 7:
                            DTTemplateId = getTemplateFilePrefixByRevitFamilyCategory(ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT);
                            break;
                    }

                    // Skips empty ids and the bare separator. In C# null strings concatenate as
                    // empty, so a null productType and a null tecInsName give "###". With
                    // productType "P" and an empty tecInsName, the id "P###" is still tried. Empty
                    // ids come from unmapped categories in
                    // getTemplateFilePrefixByRevitFamilyCategory.
                    if (!string.IsNullOrEmpty(DTTemplateId) && DTTemplateId != "###")
                    {
                        if (!String.IsNullOrEmpty(DTTemplateId))
                        {
                            document = FamilyTemplateLoader.createFamilyDocumentViaTemplateFromSupportFolder(DTTemplateId, uiApp);
                        }

                        if (document != null)
                        {
                            break;
                        }
                    }
                }

                // Reached only when none of the eight ids produced a document. A second loader
                // path is tried.
                if (document == null)
                {
                    document = FamilyTemplateLoader.createFamilyDocumentViaTemplateFromUserSelection(uiApp);
                }

                // When both paths fail, the method returns before anything is registered with the
                // cleaner.
                if (document == null)
                {
                    return null;
                }

                // Registered only once it exists, so the cleaner never receives a null document.
                cleaner.addRevitDocument(document);


                // The view is passed to every DWG import and also to the geometry options in
                // createAnschluss. A missing reference level view is only logged, and work goes on
                // with a null view.
                View familyView = getView(document);
                if (familyView == null)
                {
                    Logger.getByEnum(Logger.ELogFile.eCsRevitConn).log("ERROR: getView() failed getting the reference plane. No plane with name \"Referenzebene\", \"Ref.-Ebene\" or \"Ref. Level\" found");
                }

                // begin family modification
                var factory = document.FamilyCreate;
                // Creation factory of the application, used by createAnschluss to build the curve
                // arrays for each connector disc.
                var app = uiApp.Application.Create;

                // One transaction covers imports, visibility, rotations, parameters and the new
                // type. The connectors follow later in their own transactions.
                using (var transaction = TransactionManager.getTransaction(document, "Create Model", true))
                {
                    // This is the basic geometry of the revit object. It will be imported from the dwg files
                    // It also represents the things that can be seen in the model-browser
                    // 1. Level: Fine , 2. Level: Coarse

                    try
                    {
                        // Each id stays null when its path is empty, the import returns false, or
                        // the import throws.
                        ElementId elementIdHighLevel = null;
                        ElementId elementIdMediumLevel = null;
                        ElementId elementIdLowLevel = null;

                        tryToImport(out elementIdHighLevel, sDwgPath, document, familyView);
                        tryToImport(out elementIdMediumLevel, sDwgPathEinfach, document, familyView);
                        tryToImport(out elementIdLowLevel, sDwgPathSymbol, document, familyView);

                        FamilyElementVisibility visibilityHighLevelObject = new FamilyElementVisibility(FamilyElementVisibilityType.Model);
                        FamilyElementVisibility visibilityMediumLevelObject = new FamilyElementVisibility(FamilyElementVisibilityType.Model);
                        FamilyElementVisibility visibilityLowLevelObject = new FamilyElementVisibility(FamilyElementVisibilityType.Model);

                        // getVisibility returns false only when all three imports failed. The
                        // method then returns null without committing this transaction.
                        if (!getVisibility(elementIdHighLevel, elementIdMediumLevel, elementIdLowLevel, ref visibilityHighLevelObject, ref visibilityMediumLevelObject, ref visibilityLowLevelObject))
                        {
                            return null;
                        }

                        ImportInstance highLevelInstance = null;
                        ImportInstance mediumLevelInstance = null;
                        ImportInstance lowLevelInstance = null;

                        // An id is resolved only when its import succeeded, so each instance below
                        // may be null independently.
                        if (elementIdHighLevel != null)
                        {
                            highLevelInstance = document.GetElement(elementIdHighLevel) as ImportInstance;
                        }

                        if (elementIdMediumLevel != null)
                        {
                            mediumLevelInstance = document.GetElement(elementIdMediumLevel) as ImportInstance;
                        }

                        if (elementIdLowLevel != null)
                        {
                            lowLevelInstance = document.GetElement(elementIdLowLevel) as ImportInstance;
                        }

                        // Applies the detail-level visibility chosen by getVisibility to each
                        // drawing that was imported.
                        if (highLevelInstance != null)
                        {
                            highLevelInstance.SetVisibility(visibilityHighLevelObject);
                        }

                        if (mediumLevelInstance != null)
                        {
                            mediumLevelInstance.SetVisibility(visibilityMediumLevelObject);
                        }

                        if (lowLevelInstance != null)
                        {
                            lowLevelInstance.SetVisibility(visibilityLowLevelObject);
                        }

                        // Imported instances are unpinned here, before any of the rotations below
                        // are applied to them.
                        if (highLevelInstance != null)
                        {
                            highLevelInstance.Pinned = false;
                        }

                        if (mediumLevelInstance != null)
                        {
                            mediumLevelInstance.Pinned = false;
                        }

                        if (lowLevelInstance != null)
                        {
                            lowLevelInstance.Pinned = false;
                        }


                        // Face-based back-side category: −90° about the global X axis, then +90°
                        // about Z, both through the origin. Traced, a direction along +Y ends
                        // along −Z, and +Z ends along −X. createAnschluss applies the same two
                        // rotations to each connector disc so connectors follow the geometry.
                        if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
                        {
                            if (highLevelInstance != null)
                                highLevelInstance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI * 0.5);
                            if (mediumLevelInstance != null)
                                mediumLevelInstance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI * 0.5);
                            if (lowLevelInstance != null)
                                lowLevelInstance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI * 0.5);
                            if (highLevelInstance != null)
                                highLevelInstance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI * 0.5);
                            if (mediumLevelInstance != null)
                                mediumLevelInstance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI * 0.5);
                            if (lowLevelInstance != null)
                                lowLevelInstance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI * 0.5);
                        }

                        // Damper category with exactly one connection. The connection's normal,
                        // the cross product of its x and y axes, is turned toward (0,0,-1) by a
                        // transform that is applied to every imported instance.
                        if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE && model.anschluesse.Count == 1)
                        {
                            Transform matrix = Transformations.fromVectorToVector(model.anschluesse[0].xAchse.CrossProduct(model.anschluesse[0].yAchse), new XYZ(0.0, 0.0, -1.0));
                            if (highLevelInstance != null)
                                Transformations.rotate(highLevelInstance, matrix, document, true);
                            if (mediumLevelInstance != null)
                                Transformations.rotate(mediumLevelInstance, matrix, document, true);
                            if (lowLevelInstance != null)
                                Transformations.rotate(lowLevelInstance, matrix, document, true);

                            // After that, if the geometry (the fine one, else the medium, else the
                            // coarse one) is deeper in Y than in X, a further -90° about Z puts the
                            // longer side along X.
                            BoundingBoxXYZ bbox = (highLevelInstance ?? mediumLevelInstance ?? lowLevelInstance).get_Geometry(new Options()).GetBoundingBox();
                            XYZ dim = bbox.Max - bbox.Min;
                            Transform rotation = Transform.Identity;
                            // For example, a box 200 long in X and 500 in Y gets the extra
                            // rotation. With equal sides the rotation stays Identity.
                            if (dim.Y > dim.X)
                            {
                                rotation = Transform.CreateRotation(new XYZ(0.0, 0.0, 1.0), -0.5 * Math.PI);
                            }

                            if (highLevelInstance != null)
                                Transformations.rotate(highLevelInstance, rotation, document, true);
                            if (mediumLevelInstance != null)
                                Transformations.rotate(mediumLevelInstance, rotation, document, true);
                            if (lowLevelInstance != null)
                                Transformations.rotate(lowLevelInstance, rotation, document, true);

                            // In Revit the right-hand transform of a product is applied first.
                            // This is the turn toward −Z followed by the optional turn about Z,
                            // the same order used on the geometry.
                            Transform combiRotation = rotation * matrix;


                            // The connection stored in the model is rewritten so createAnschluss
                            // places the connector on the rotated geometry. OfVector ignores
                            // translation, which fits because both rotations pass through the
                            // origin. The model object itself is changed, so callers see the
                            // rotated values afterwards.
                            model.anschluesse[0].ursprung = combiRotation.OfVector(model.anschluesse[0].ursprung);
                            model.anschluesse[0].xAchse = combiRotation.OfVector(model.anschluesse[0].xAchse);
                            model.anschluesse[0].yAchse = combiRotation.OfVector(model.anschluesse[0].yAchse);
                        }

                        // Parameter writing runs inside the same try. A failure here also shows
                        // the import error message and returns null.
                        DTDrawModelRevit.addSharedParameterInternalDefinitions(uiApp, document, model);

                        SharedParametersManager.getInstance(uiApp).writeInternalDefinitionsViaProNode(model.sharedParametersProNode, document);
                    }
                    catch (Exception e)
                    {
                        // Any exception in the block above ends here, including ones not caused by
                        // the import. The message names the article number and short text, and no
                        // family is returned.
                        MessageBox.Show($"Dwg import failed for art.no. \"{sId}\"  with short description \"{model.kurztextOneLineDashSeparated}\"", "Contoso - Error", MessageBoxButton.OK);
                        return null;
                    }

                    // NewType makes the new "Standard" type current, so the manufacturer and model
                    // values below are set on that type.
                    var fMan = document.FamilyManager;

                    // Create new type first 
                    fMan.NewType(DEFAULT_TYPE_NAME);

                    // The Families hstName - property
                    var pManufacturer = BuiltInParameter.ALL_MODEL_MANUFACTURER;
                    var pModel = BuiltInParameter.ALL_MODEL_MODEL;
                    var parameterManufacturer = fMan.get_Parameter(pManufacturer);
                    var parameterModel = fMan.get_Parameter(pModel);

                    // Manufacturer receives hstName and model receives the article number. Each is
                    // left unset when empty.
                    if (!String.IsNullOrEmpty(sName))
                    {
                        fMan.Set(parameterManufacturer, sName);
                    }

                    if (!String.IsNullOrEmpty(sId))
                    {
                        fMan.Set(parameterModel, sId);
                    }

                    /**
                     * We have to set this property to true, otherwise no pdf data can be generated for air terminals.
                     */
                    if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
                    {
                        // The parameter is read from the owner family and may be absent, in which
                        // case nothing is changed.
                        Parameter roomCalculationPointParameter = document.OwnerFamily.get_Parameter(BuiltInParameter.ROOM_CALCULATION_POINT);

                        if (roomCalculationPointParameter != null)
                        {
                            roomCalculationPointParameter.Set(1);

                            // this point is initially out of bbox -> which is unallowed after locking the rotation angle parameter
                            SpatialElementCalculationPoint point = new FilteredElementCollector(document).OfClass(typeof(SpatialElementCalculationPoint)).Cast<SpatialElementCalculationPoint>().ToList().FirstOrDefault();

                            if (point != null)
                            {
                                // Coordinates are in Revit's internal feet, so this places the
                                // point one foot below the origin.
                                point.Position = new XYZ(0, 0, -1);
                            }
                        }
                    }

                    // The handler is attached only around this commit. Import warnings about lost
                    // ACIS objects raised by this commit are deleted, and other transactions are
                    // left alone.
                    ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing += handleWarningEvents;
                    transaction.commit(false);
                    ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -= handleWarningEvents;
                }

                // Counts connectors that could not be created. createAnschluss increments it
                // through its ref parameter.
                int iErrorCounter = 0;

                // Origin and face normal of the connections numbered 1 and 2. They stay null when
                // such a connection is missing or its connector was not created.
                XYZ anschluss1NormalVector = null;
                XYZ anschluss1Origin = null;
                XYZ anschluss2NormalVector = null;
                XYZ anschluss2Origin = null;

                // Each connection gets its own transaction in createAnschluss. The last flag is
                // true only when the model has exactly one connection.
                foreach (var curAnschluss in model.anschluesse)
                {
                    XYZ normalVector = null;
                    XYZ connectorOrigin = null;
                    int connectorId = 0;

                    createAnschluss(
                        curAnschluss,
                        document,
                        factory,
                        app,
                        ref iErrorCounter,
                        ref normalVector,
                        ref connectorOrigin,
                        ref connectorId,
						model,
                        model.anschluesse.Count == 1
                    );
                    // Only numbers 1 and 2 are recorded. A later connection with the same number
                    // overwrites an earlier one.
                    if (connectorId == 1)
                    {
                        anschluss1Origin = connectorOrigin;
                        anschluss1NormalVector = normalVector;
                    }
                    if (connectorId == 2)
                    {
                        anschluss2Origin = connectorOrigin;
                        anschluss2NormalVector = normalVector;
                    }
                }

                // Compares the two recorded connections. Only when this returns true is the family
                // part type changed in a separate transaction.
                bool valveRequiresAdjustment = Utils.areNormalsOpposite(anschluss1Origin, anschluss1NormalVector, anschluss2Origin, anschluss2NormalVector);
                if (valveRequiresAdjustment)
                {
                    using (var transaction = TransactionManager.getTransaction(document, "Set Family PartType", true))
                    {
                        var pFamilyType = BuiltInParameter.FAMILY_CONTENT_PART_TYPE;
                        int iFamilyTypeValueSetToValve = 4; // Insert Primär
                        Parameter parameterFamilyType = document.OwnerFamily.get_Parameter(pFamilyType);
                        parameterFamilyType.Set(iFamilyTypeValueSetToValve); // PartType = Valve,
                        transaction.commit(false);
                    }
                }

                // Failed connectors only produce a warning. The family is still saved and loaded.
                if (iErrorCounter > 0)
                {
                    MessageBox.Show(String.Concat(iErrorCounter, " Anschlüsse konnten nicht erstellt werden."), "Contoso - Warnung", MessageBoxButton.OK);
                }

                string sPath = "";
                FamilySymbol fs = null;
                int iCurSymbol = 0;
                // A model without an article number gets up to five attempts, and one with an
                // article number gets a single attempt.
                int iMaxSymbol = String.IsNullOrEmpty(sId) ? 5 : 1;
                string sFirstFileName = fullFamilyId;
                // Each retry appends "#" to the file name. With id "ABC" the files are ABC.rfa,
                // ABC#.rfa, ABC##.rfa and so on, until a symbol loads or the attempts run out.
                while (fs == null && iCurSymbol < iMaxSymbol)
                {
                    if (iCurSymbol > 0)
                    {
                        sFirstFileName += "#";
                    }
                    iCurSymbol += 1;

                    // Save family to temp path

                    SaveAsOptions so = new SaveAsOptions();
                    so.OverwriteExistingFile = true;
                    sPath = Path.Combine(Path.GetTempPath(), sFirstFileName + ".rfa");
                    document.SaveAs(sPath, so);
                    // The path is re-read from the document, so the cleaner receives the path
                    // Revit actually saved to.
                    sPath = document.PathName;

                    // Every saved file is registered, including files from attempts whose load
                    // failed.
                    cleaner.addFile(sPath);

                    // The load transaction is committed only when a symbol came back. Otherwise it
                    // is left uncommitted, and the loop tries the next name if attempts remain.
                    using (var transaction = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Modell laden", true))
                    {
                        doc.LoadFamilySymbol(sPath, DEFAULT_TYPE_NAME, out fs);

                        if (fs != null)
                        {
                            transaction.commit(false);
                        }
                    }
                }

                // May be null when every load attempt failed.
                return fs;
            }
        }

        /// <summary>
        /// Looks for each name of the list in order under Revit's family template folder and opens
        /// the first existing file as a new family document. It returns null when the list is empty
        /// or none of the files exists.
        /// </summary>
        private Document createFamilyDocumentViaTemplateFromRevitDir(List<string> mechanicalTemplates)
        {
            Document result = null;

            string rfaTemplatePath = uiApp.Application.FamilyTemplatePath;
            foreach (string templateFile in mechanicalTemplates)
            {
                string fullPath = Path.Combine(rfaTemplatePath, templateFile);
                if (File.Exists(fullPath))
                {
                    result = uiApp.Application.NewFamilyDocument(fullPath);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first non-template floor plan named after the reference level in one of the
        /// three listed spellings, or null when there is none.
        /// </summary>
        private View getView(Document familyDocument)
        {
            View result = null;

            List<Element> elements = new List<Element>();
            FilteredElementCollector collector = new FilteredElementCollector(familyDocument);
            elements.AddRange(collector.OfClass(typeof(View)).ToElements());
            foreach (View element in elements)
            {
                if (!element.IsTemplate
                    && element.ViewType == ViewType.FloorPlan
                    && (element.Name == "Ref. Level" || element.Name == "Referenzebene" || element.Name == "Ref.-Ebene")
                    )
                {
                    result = element;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Deletes only warnings about ACIS objects lost on import. Every other failure message is
        /// left for Revit to process.
        /// </summary>
        void handleWarningEvents(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
            foreach (var failure in failuresAccessor.GetFailureMessages())
            {
                if (failure.GetFailureDefinitionId() == BuiltInFailures.ImportFailures.LostAcisObjectsOnImport)
                {
                    failuresAccessor.DeleteWarning(failure);
                }
            }
        }




        /// <summary>
        /// Adds one connector in its own transaction. The connection's origin and axes are
        /// converted from millimetres to feet, and a 1 mm disc is extruded on the connection plane.
        /// The disc's planar face that looks along the connection normal carries a connector
        /// created by AnschlussFactory, which is then rotated to the connection axes. The origin,
        /// face normal and switch point number are passed back through the ref parameters, but only
        /// when no early return happens.
        /// </summary>
        private void createAnschluss(
            AnschlussEntity curAnschluss
            , Document familyDocument
            , Autodesk.Revit.Creation.FamilyItemFactory factory
            , Autodesk.Revit.Creation.Application app
            , ref int iErrorCounter
            , ref XYZ normalVector
            , ref XYZ connectorOrigin
            , ref int iConnectorId
            , ModelEntity model
            , bool bOnlyConnector
            )
        {
            using (var transaction = TransactionManager.getTransaction(familyDocument, "Anschluss einfuegen", true))
            {
                // Origin and axes arrive in millimetres. Scaling the axes does not change their
                // directions, so the normal computed from the scaled axes and then normalized is
                // unaffected. For example, x (1,0,0) and y (0,1,0) give the normal (0,0,1).
                XYZ pos = new XYZ(Utils.MMtoFT(curAnschluss.ursprung.X), Utils.MMtoFT(curAnschluss.ursprung.Y), Utils.MMtoFT(curAnschluss.ursprung.Z));

                XYZ xAchse = new XYZ(Utils.MMtoFT(curAnschluss.xAchse.X), Utils.MMtoFT(curAnschluss.xAchse.Y), Utils.MMtoFT(curAnschluss.xAchse.Z));
                XYZ yAchse = new XYZ(Utils.MMtoFT(curAnschluss.yAchse.X), Utils.MMtoFT(curAnschluss.yAchse.Y), Utils.MMtoFT(curAnschluss.yAchse.Z));
                XYZ normalAxis = xAchse.CrossProduct(yAchse);
                xAchse = xAchse.Normalize();
                yAchse = yAchse.Normalize();
                normalAxis = normalAxis.Normalize();
                // The plane's basis vectors must be perpendicular unit vectors, which is why they
                // are normalized just above.
                Plane plane = Plane.CreateByOriginAndBasis(pos, xAchse, yAchse);
                SketchPlane sketch = SketchPlane.Create(familyDocument, plane);

                // create extrusion for creating a planar face for the connectors

                Arc arcSketch = Arc.Create(plane, Utils.MMtoFT(1), 0, 2 * Math.PI);
                // A full circle of 1 mm radius forms the single closed loop of the profile.
                CurveArray curveLoop = app.NewCurveArray();
                curveLoop.Append(arcSketch);

                CurveArrArray profile = app.NewCurveArrArray();
                profile.Append(curveLoop);
                // A solid extrusion 1 mm deep along the sketch plane normal. It exists only so the
                // connector has a planar face to sit on.
                Extrusion testExtru = factory.NewExtrusion(true, profile, sketch, Utils.MMtoFT(1.0));



                // This rotation depends of the artikel - definition
                if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
                {
                    // The same two rotations as the imported geometry of this category, so the
                    // disc ends where the rotated drawing has the connection.
                    if (testExtru != null) testExtru.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI * .5);
                    if (testExtru != null) testExtru.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI * .5);
                }

                // Now find the planar Face
                Options options = familyDocument.Application.Create.NewGeometryOptions();
                options.View = getView(familyDocument);
                // References must be computed, or the faces returned carry no Reference and the
                // connector could not be attached to boundFace.
                options.ComputeReferences = true;
                PlanarFace boundFace = null;
                // The two caps of the disc have normals pointing along and against normalAxis, at
                // angles 0 and π, and the round side is not planar. For the normal (0,0,1), the
                // top cap is chosen and the bottom cap is rejected.
                foreach (var ggo in testExtru.get_Geometry(options))
                {
                    Solid s = ggo as Solid;
                    if (s != null)
                    {
                        foreach (Autodesk.Revit.DB.Face face in s.Faces)
                        {
                            if (face is PlanarFace)
                            {
                                PlanarFace pFace = (PlanarFace)face;
                                var angle = pFace.FaceNormal.AngleTo(normalAxis);
                                if (angle <= 0.5 * Math.PI)
                                {
                                    boundFace = pFace;
                                    break;
                                }
                            }
                        }
                    }
                }


                if (boundFace != null)
                {

                    // Connect Plane to connector
                    ConnectorElement connectorElement = AnschlussFactory.createAnschluss(curAnschluss, familyDocument, boundFace.Reference);
                    // A null connector counts as an error unless the connection is of kind
                    // eBefestigung. The early return skips the commit and the ref outputs, so the
                    // caller records connector id 0 and nothing else.
                    if (connectorElement == null)
                    {
                        if (curAnschluss.rohrKanalElektro != AnschlussEntity.ERohrKanalElektro.eBefestigung)
                        {
                            iErrorCounter += 1;
                        }

                        return;
                    }


                    // In a nutshell, I have a connector with a random rotation (only visible for anschlusselements that are nested in a family I think - because of its CoordinateSystem), 
                    // a wanted connector rotation and a face of some sort, onto which a connector should be placed.
                    // First, I have to transform the connector from its rotation to the desired one. This should only be visible for nested families. For top-level families this is obsolete

                    Transform connectorTransform = connectorElement.CoordinateSystem;

                    // Built from the model's axes in millimetres rather than the converted ones.
                    // Normalizing makes the units irrelevant to the rotation.
                    Transform axisTransform = Transform.Identity;
                    axisTransform.BasisX = curAnschluss.xAchse;
                    axisTransform.BasisY = curAnschluss.yAchse;
                    axisTransform.BasisZ = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse);
                    axisTransform.BasisX = axisTransform.BasisX.Normalize();
                    axisTransform.BasisY = axisTransform.BasisY.Normalize();
                    axisTransform.BasisZ = axisTransform.BasisZ.Normalize();


                    // only transform, if necessary (only rotation of connector shall be transformed - so first create a rotation of the connectorTransform and do the same for the connector transform connectorElement.CoordinateSystem) - aggregate with the normal rotation!
                    Transformations.Rotation destinationRotation = Transformations.getAbsoluteRotation(axisTransform);
                    Transformations.Rotation sourceRotation = Transformations.getAbsoluteRotation(connectorTransform);
                    Transformations.Rotation rotationNecessaryForConnector = new Transformations.Rotation();
                    rotationNecessaryForConnector.rotationOverXAxis = destinationRotation.rotationOverXAxis - sourceRotation.rotationOverXAxis;
                    rotationNecessaryForConnector.rotationOverYAxis = destinationRotation.rotationOverYAxis - sourceRotation.rotationOverYAxis;
                    rotationNecessaryForConnector.rotationOverZAxis = destinationRotation.rotationOverZAxis - sourceRotation.rotationOverZAxis;
                    rotationNecessaryForConnector.simplify();

                    // Each non-zero angle is applied about a global axis through the origin, in
                    // the order X, Y, Z.
                    if (rotationNecessaryForConnector.rotationOverXAxis != 0)
                    {
                        connectorElement.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), rotationNecessaryForConnector.rotationOverXAxis);
                    }
                    if (rotationNecessaryForConnector.rotationOverYAxis != 0)
                    {
                        connectorElement.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisY), rotationNecessaryForConnector.rotationOverYAxis);
                    }
                    if (rotationNecessaryForConnector.rotationOverZAxis != 0)
                    {
                        connectorElement.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), rotationNecessaryForConnector.rotationOverZAxis);
                    }

                    // Only for an air terminal with a single connection. Flow configuration is
                    // always set to 1. "zuluft" sets classification 1 and flow In, and "abluft"
                    // sets classification 2 and flow Out. Any other value, including a different
                    // capitalisation, leaves both untouched.
                    if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL && bOnlyConnector)
                    {
                        Parameter systemClassificationParameter = connectorElement.get_Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
                        Parameter flowDirection = connectorElement.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM);
                        Parameter flowConfigurationParameter = connectorElement.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM);
                        flowConfigurationParameter.Set(1);

                        if (model.sZuluftAbluft == "zuluft")
                        {
                            systemClassificationParameter?.Set(1);
                            flowDirection?.Set((int)FlowDirectionType.In);
                        }
                        else if (model.sZuluftAbluft == "abluft")
                        {
                            systemClassificationParameter?.Set(2);
                            flowDirection?.Set((int)FlowDirectionType.Out);
                        }
                    }
                    // The commit happens only on the path where a face was found. With no face,
                    // the error is counted and the transaction is not committed.
                    transaction.commit(false);
                }
                else
                {
                    iErrorCounter += 1;
                }

                // The normal is null when no face was found. The origin is the converted position
                // in feet, and the id is the connection's switch point number.
                normalVector = boundFace != null ? boundFace.FaceNormal : null;
                connectorOrigin = pos;
                iConnectorId = curAnschluss.switchPunktNummer;
            }
        }

        /// <summary>
        /// Assigns each detail level to one of the imported drawings. Fine goes to the high drawing
        /// when present. Coarse goes to the low drawing, or to the medium drawing when there is no
        /// low one. Medium goes to the medium drawing, or to the low drawing when only high and low
        /// exist. A lone drawing shows at every level. Flags of missing drawings are set but never
        /// applied, because their instances are null. The method returns false only when no drawing
        /// was imported.
        /// </summary>
        private bool getVisibility(
            ElementId elementIdHighLevel
            , ElementId elementIdMediumLevel
            , ElementId elementIdLowLevel
            , ref FamilyElementVisibility visibilityFineObject
            , ref FamilyElementVisibility visibilityMediumObject
            , ref FamilyElementVisibility visibilityCoarseObject
            )
        {
            bool bFileHighLevelExisting = elementIdHighLevel != null;
            bool bFileMediumLevelExisting = elementIdMediumLevel != null;
            bool bFileLowLevelExisting = elementIdLowLevel != null;

            bool bFileHighLevelVisibilityCoarse = true;
            bool bFileHighLevelVisibilityMedium = true;
            bool bFileHighLevelVisibilityFine = true;

            bool bFileMediumLevelVisibilityCoarse = true;
            bool bFileMediumLevelVisibilityMedium = true;
            bool bFileMediumLevelVisibilityFine = true;

            bool bFileLowLevelVisibilityCoarse = true;
            bool bFileLowLevelVisibilityMedium = true;
            bool bFileLowLevelVisibilityFine = true;

            if (!bFileHighLevelExisting && !bFileMediumLevelExisting && !bFileLowLevelExisting)
            {
                return false;
            }
            else if (!bFileHighLevelExisting && !bFileMediumLevelExisting && bFileLowLevelExisting)
            {
                bFileLowLevelVisibilityCoarse = true;
                bFileLowLevelVisibilityMedium = true;
                bFileLowLevelVisibilityFine = true;
            }
            else if (!bFileHighLevelExisting && bFileMediumLevelExisting && !bFileLowLevelExisting)
            {
                bFileMediumLevelVisibilityCoarse = true;
                bFileMediumLevelVisibilityMedium = true;
                bFileMediumLevelVisibilityFine = true;
                bFileLowLevelVisibilityCoarse = false;
                bFileLowLevelVisibilityMedium = false;
                bFileLowLevelVisibilityFine = false;
            }
            else if (!bFileHighLevelExisting && bFileMediumLevelExisting && bFileLowLevelExisting)
            {
                bFileMediumLevelVisibilityCoarse = false;
                bFileMediumLevelVisibilityMedium = true;
                bFileMediumLevelVisibilityFine = true;
                bFileLowLevelVisibilityCoarse = true;
                bFileLowLevelVisibilityMedium = false;
                bFileLowLevelVisibilityFine = false;
            }
            else if (bFileHighLevelExisting && !bFileMediumLevelExisting && !bFileLowLevelExisting)
            {
                bFileHighLevelVisibilityCoarse = true;
                bFileHighLevelVisibilityMedium = true;
                bFileHighLevelVisibilityFine = true;
            }
            else if (bFileHighLevelExisting && !bFileMediumLevelExisting && bFileLowLevelExisting)
            {
                bFileHighLevelVisibilityCoarse = false;
                bFileHighLevelVisibilityMedium = false;
                bFileHighLevelVisibilityFine = true;
                bFileLowLevelVisibilityCoarse = true;
                bFileLowLevelVisibilityMedium = true;
                bFileLowLevelVisibilityFine = false;
            }
            else if (bFileHighLevelExisting && bFileMediumLevelExisting && !bFileLowLevelExisting)
            {
                bFileHighLevelVisibilityCoarse = false;
                bFileHighLevelVisibilityMedium = false;
                bFileHighLevelVisibilityFine = true;
                bFileMediumLevelVisibilityCoarse = true;
                bFileMediumLevelVisibilityMedium = true;
                bFileMediumLevelVisibilityFine = false;
            }
            else if (bFileHighLevelExisting && bFileMediumLevelExisting && bFileLowLevelExisting)
            {
                bFileHighLevelVisibilityCoarse = false;
                bFileHighLevelVisibilityMedium = false;
                bFileHighLevelVisibilityFine = true;
                bFileMediumLevelVisibilityCoarse = false;
                bFileMediumLevelVisibilityMedium = true;
                bFileMediumLevelVisibilityFine = false;
                bFileLowLevelVisibilityCoarse = true;
                bFileLowLevelVisibilityMedium = false;
                bFileLowLevelVisibilityFine = false;
            }

            visibilityFineObject.IsShownInCoarse = bFileHighLevelVisibilityCoarse;
            visibilityFineObject.IsShownInMedium = bFileHighLevelVisibilityMedium;
            visibilityFineObject.IsShownInFine = bFileHighLevelVisibilityFine;

            visibilityMediumObject.IsShownInCoarse = bFileMediumLevelVisibilityCoarse;
            visibilityMediumObject.IsShownInMedium = bFileMediumLevelVisibilityMedium;
            visibilityMediumObject.IsShownInFine = bFileMediumLevelVisibilityFine;

            visibilityCoarseObject.IsShownInCoarse = bFileLowLevelVisibilityCoarse;
            visibilityCoarseObject.IsShownInMedium = bFileLowLevelVisibilityMedium;
            visibilityCoarseObject.IsShownInFine = bFileLowLevelVisibilityFine;

            return true;
        }

        /// <summary>
        /// Imports one DWG centred and oriented to the given view, in millimetres. An empty path,
        /// an import that returns false, and any exception all leave elementId null, so callers
        /// only need a null check.
        /// </summary>
        private void tryToImport(out ElementId elementId, string sDwgPath, Document familyDocument, View view)
        {
            elementId = null;
            DWGImportOptions importOptions = new DWGImportOptions();
            importOptions.Placement = ImportPlacement.Centered;
            importOptions.OrientToView = true;
            importOptions.Unit = ImportUnit.Millimeter;
            try
            {
                if (!string.IsNullOrEmpty(sDwgPath))
                {
                    if (!familyDocument.Import(sDwgPath, importOptions, view, out elementId))
                    {
                        elementId = null;
                    }
                }
            }
            catch (Exception)
            {
                elementId = null;
            }
        }


        /// <summary>
        /// Maps a category to a template file name prefix. Both face-based categories share one
        /// template. Any category not listed returns an empty string, which the template loop in
        /// getFamily skips.
        /// </summary>
        private string getTemplateFilePrefixByRevitFamilyCategory(ModelEntity.RevitFamilyCategories revitFamilyCategory)
        {
            if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.AIR_TERMINAL);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.DUCT_ACCESSORY);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.DUCT_ACCESSORY_KLAPPE);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.FLEX_DUCT)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.FlexDuct);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.PLUMBING_FIXTURE)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.PLUMBING_FIXTURE);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED);
            }
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM)
            {
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED);
            }

            return "";
        }
    }
}
