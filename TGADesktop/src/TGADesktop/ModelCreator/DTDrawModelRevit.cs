/*
 * Places a product model, described by a ProNode, into the active Revit project and attaches
 * product data to the placed instances. drawModel reads the node into a ModelEntity, finds, loads
 * or builds the family symbol, then either lets the user place instances or replaces a picked
 * element, all inside one transaction group. The placed element ids reach a postprocessing
 * callback, either directly or later through CreateSimilarInterface, and that callback writes
 * shared parameters, extensible storage, EED and attachment instances. linWebCmd_export fetches
 * JSON from a portal, downloads the drawings it names into a temp folder, and rebuilds the data as
 * the ProNode layout drawModel reads. The static addedInstances list is shared between drawModel
 * and the DocumentChanged handlers, so each drawModel call clears it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Windows;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.Piping;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using TGADesktop.telreTor;

namespace TGADesktop.ModelCreator {
    using RevitUtils = pelriVio.UtilsMirror.Revit;

    /// <summary>
    /// Holds only static members; the event handlers below are static, so the element ids they
    /// collect live in a static field that drawModel reads afterwards.
    /// </summary>
    class DTDrawModelRevit {
        /// <summary>
        /// Filled by OnDocumentChanged or OnDocumentChangedForMultipleInsertions while the
        /// placement prompt runs, and by drawModel for a replaced instance, then passed to the
        /// postprocessing callback. It is cleared at the start of every drawModel call, so ids
        /// never carry over between calls.
        /// </summary>
        private static List<ElementId> addedInstances = new List<ElementId>();

        /// <summary>
        /// Logs the incoming ProNode and any family-loading problems.
        /// </summary>
        private static Logger LOGGER = Logger.getByEnum(Logger.ELogFile.eCsModelCreator);
        /// <summary>
        /// Returns a ProNode whose name reports the outcome: "Failure" on any early exit, "Success"
        /// when postprocessing ran at once, or "AsyncStarted" when placement was handed to
        /// CreateSimilarInterface and the callback will run later.
        /// </summary>
        public static ProNode drawModel(UIApplication uiApp, ProNode proNode) {
            // Placing instances needs a project document; for a family document a localized
            // message is shown and nothing is changed.
            if (uiApp.ActiveUIDocument.Document.IsFamilyDocument)
            {
                // Only German gets its own text; every other Revit UI language gets the English
                // message.
                if(uiApp.Application.Language == LanguageType.German)
                    MessageBox.Show("Bauteile können nicht in einem Familien-Dokument platziert werden.", "Contoso");
                else
                    MessageBox.Show("Components cannot be placed inside a family document.", "Contoso");
                
                // Returns before any transaction group is opened, so the document is untouched.
                return new ProNode("Failure");
            }

            // Default result; the callback replaces it with a fresh "Success" node whose
            // attributes carry the UniqueIds of the processed instances.
            ProNode returnNode = new ProNode("Success");

            // Filled from proNode below; every later decision (runtime or file family, place or
            // replace, which data to write) reads this object.
            ModelEntity model = new ModelEntity();
            // Set only when CreateSimilarInterface takes over placement; it decides at the end
            // whether the callback runs now or is left for CreateSimilarInterface to call.
            bool bCreateSimilarCalled = false;

            addedInstances.Clear();
            // Rebuilt by the callback from the element ids it receives; the replace path also adds
            // its new instance here so that its id gets into addedInstances.
            List<FamilyInstance> insertedFamilyInstances = new List<FamilyInstance>();

            // The same creator builds the main symbol for runtime families and the symbols of all
            // attachments.
            ModelCreator modelCreator = new ModelCreator(uiApp);

            // Declared before the callback so the delegate captures the variable itself; it is
            // assigned later in the transaction, and the callback reads the final symbol when
            // filtering ids by family name.
            FamilySymbol familySymbol = null;

            LOGGER.log(proNode.ToString());

            try {
                // Any parse error ends the call with "Failure" after showing the exception
                // message; nothing has been opened yet, so there is nothing to roll back.
                model.readInViaProNode(proNode);
            }
            catch (Exception ex) {
                MessageBox.Show("Corrupt data: " + ex.Message,
                               "Contoso - Error");
                return new ProNode("Failure");
            }
            // An empty fullRfaPath means the family geometry is described in the ProNode and built
            // at runtime; otherwise an existing or file-based family is used.
            bool bFamilyRuntimeCreated = string.IsNullOrEmpty(model.fullRfaPath);

            // Enables writing the shared parameters carried in the ProNode's own sub-node, on top
            // of the fixed set written by addSharedParameters.
            bool bCreateSharedParamsViaProNode = model.sharedParametersProNode != null;
            // Extensible storage product data is written only when the model has an article
            // number.
            bool bCreateExtensibleStorageData = !string.IsNullOrEmpty(model.artikelnummer);

            // begin of transaction-group
            using (TransactionGroup tg = new TransactionGroup(uiApp.ActiveUIDocument.Document, "Create Model")) {
                
                // The group gathers the creation transaction and the postprocessing into one entry
                // that Assimilate merges into a single undo step.
                tg.Start();

                // cache world transforms of insertedFamilyInstances
                Dictionary<FamilyInstance, Transform> mainObjectWorldTransforms = new Dictionary<FamilyInstance, Transform>();

                // Captured now, before any asynchronous placement, because the callback may run
                // after this method has returned.
                bool bCalledFromCmdHandler = CmdHandler.iRecCnt > 0;

                // Postprocesses the placed instances. It runs synchronously at the end of
                // drawModel, or later when CreateSimilarInterface reports the ids it created.
                CreateSimilarInterface.CallWhenFinished callWhenFinished = delegate (List<ElementId> cbElementIds) {
                    // callback

                    returnNode = new ProNode("Success");
                    // The flag passed is true only when placement went through
                    // CreateSimilarInterface and CmdHandler.iRecCnt was positive; the new
                    // returnNode is handed over as well.
                    using (new ScopeWorker_SignalCmdHandler(uiApp, bCreateSimilarCalled && bCalledFromCmdHandler, returnNode)) {
                        // A separate group so the postprocessing forms one undo step, whether it
                        // runs inside the outer group or after it has closed.
                        using (TransactionGroup postprocessingTg = new TransactionGroup(uiApp.ActiveUIDocument.Document, "Create Model Postprocessing")) {
                            postprocessingTg.Start();

                            // Keeps only ids that resolve to a FamilyInstance of the family just
                            // placed; any other element that appeared during placement is dropped.
                            cbElementIds.RemoveAll(x => {
                                FamilyInstance fi = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(x) as FamilyInstance;
                                if (fi == null)
                                    return true;

                                // Compared by family name, so every type of the same family is
                                // kept, not only the chosen symbol.
                                return fi.Symbol.FamilyName != familySymbol.FamilyName;
                            });

                            // get insertedFamilyInstances (a replaced instance is among the ids already)
                            insertedFamilyInstances.Clear();
                            // Instances are resolved again from the active document; the filter
                            // above also looked in linked documents.
                            foreach (ElementId elementId in cbElementIds) {
                                FamilyInstance fi = uiApp.ActiveUIDocument.Document.GetElement(elementId) as FamilyInstance;
                                if (fi != null) {
                                    // An instance without a location cannot give a placement
                                    // transform, so the callback shows an error and stops before
                                    // writing any data.
                                    if (fi.Location == null) {
                                        MessageBox.Show("Failure inserting the object.",
                                                       "Contoso - Error");
                                        return;
                                    }

                                    // Cached per instance as the base frame for positioning
                                    // attachments below.
                                    Transform worldTransform = fi.GetTotalTransform();

                                    // Rebuilt from the ids alone, so a replaced instance counts
                                    // once even if the replace path had already collected it.
                                    insertedFamilyInstances.Add(fi);
                                    mainObjectWorldTransforms[fi] = worldTransform;
                                }
                            }

                            // After filtering, no matching instance means there is nothing to
                            // write.
                            if (cbElementIds.Count < 1)
                                return;

                            // write shared parameters + EDS
                            using (LinTransaction t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Create Model Postprocessing")) {
                                // Each instance receives the same data from the same model; with
                                // multiple insertions this repeats for every placed copy.
                                foreach (FamilyInstance familyInstance in insertedFamilyInstances) {

                                    // Identity is a fallback for an instance whose transform was
                                    // not cached; attachments then sit at their raw translation
                                    // from the origin.
                                    Transform worldTransform = Transform.Identity;
                                    if (mainObjectWorldTransforms.ContainsKey(familyInstance))
                                        worldTransform = mainObjectWorldTransforms[familyInstance];

                                    // Writes the four fixed text parameters (manufacturer, article
                                    // number, short and long description).
                                    if (!model.dontWriteLinParameters)
                                        addSharedParameters(uiApp, familyInstance, model);

                                    // Writing happens in two passes for air terminals: first only
                                    // the airflow parameter, so it can be associated with the
                                    // instance, then all parameters with a null filter.
                                    if (bCreateSharedParamsViaProNode) {
                                        // When no custom name is given, the airflow parameter
                                        // defaults to "LIN_VE_AIRFLOWRATE".
                                        if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL) {
                                            string sParam = model.customAirFlowParameterName;
                                            if (string.IsNullOrWhiteSpace(sParam))
                                                sParam = "LIN_VE_AIRFLOWRATE";

                                            SharedParametersManager.getInstance(uiApp).writeParamsViaProNode(
                                                    model.sharedParametersProNode, familyInstance, model.dontWriteLinParameters, new List<string> { sParam });

                                            Utils.associateAirFlowParam(uiApp, familyInstance, sParam);
                                        }

                                        SharedParametersManager.getInstance(uiApp).writeParamsViaProNode(
                                            model.sharedParametersProNode, familyInstance, model.dontWriteLinParameters, null);
                                    }

                                    // Passes the incoming proNode so that its Accessories child,
                                    // if present, is stored with the main instance; attachments
                                    // below pass none.
                                    if (bCreateExtensibleStorageData)
                                        addExtensibleStorageData(uiApp.ActiveUIDocument.Document, familyInstance, model, proNode);

                                    // Extended data goes onto the type (Symbol.Id), not the
                                    // instance, so every instance of the symbol shares it and each
                                    // pass writes it again.
                                    foreach (KeyValuePair<string, string> eed in model.extendedData) {
                                        ExtensibleStorageManager.appendToElement(uiApp.ActiveUIDocument.Document, familyInstance.Symbol.Id,
                                                eed.Key, eed.Value);
                                    }

                                    // Writes the EED sub-node when the model carries one.
                                    if (model.proNodeEed != null)
                                        EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, familyInstance, model.proNodeEed);

                                    // attached symbols
                                    // Mode must be ACTIVATE for apply x/y rotations
                                    foreach (ModelEntity curModelAttached in model.anbauteile) {
                                        // Each attachment gets its own symbol, built with the same
                                        // low-detail setting as the main model.
                                        FamilySymbol familySymbolAttachment = modelCreator.getFamily(
                                            curModelAttached, uiApp.ActiveUIDocument.Document, model.geometryLowDetailOnly);

                                        // An attachment whose symbol cannot be built is skipped
                                        // and the others are still placed.
                                        if (familySymbolAttachment == null)
                                            continue;

                                        // Attachment offsets come in millimetres and are converted
                                        // to feet, Revit's internal length unit.
                                        XYZ delta = new XYZ(
                                            Utils.MMtoFT(curModelAttached.attachTranslation.X),
                                            Utils.MMtoFT(curModelAttached.attachTranslation.Y),
                                            Utils.MMtoFT(curModelAttached.attachTranslation.Z)
                                            );
                                        // Composing world with the offset moves the attachment in
                                        // the main instance's own frame: with the instance rotated
                                        // 90° about Z, an offset of (1000, 0, 0) mm becomes about
                                        // 3.28 ft along world Y from the instance origin.
                                        Transform dTransform = Transform.CreateTranslation(delta);
                                        // Gives the attachment's absolute position and rotation in
                                        // one transform, read out just below.
                                        Transform cursorTransformAttachmentInserted = worldTransform * dTransform;

                                        FamilyInstance attachmentInstance = null;

                                        // Any exception is swallowed; the null check below skips
                                        // attachments for which no instance was returned.
                                        try {
                                            // A symbol has to be active before Revit can place an
                                            // instance of it.
                                            familySymbolAttachment.Activate();
                                            // Created at the origin first, then regenerated, moved
                                            // and rotated into the composed transform.
                                            attachmentInstance = uiApp.ActiveUIDocument.Document.Create.NewFamilyInstance(
                                                new XYZ(0, 0, 0), familySymbolAttachment, StructuralType.NonStructural);
                                            uiApp.ActiveUIDocument.Document.Regenerate();

                                            // The extension methods split the composed transform
                                            // into a position and a rotation that are applied in
                                            // that order.
                                            var absolutePosition = cursorTransformAttachmentInserted.getAbsolutePosition();
                                            var absoluteRotation = cursorTransformAttachmentInserted.getAbsoluteRotation();
                                            
                                            attachmentInstance.setAbsolutePosition(absolutePosition, uiApp.ActiveUIDocument.Document);
                                            attachmentInstance.setAbsoluteRotation(absoluteRotation, uiApp.ActiveUIDocument.Document);

                                        }
                                        catch (Exception) {
                                        }

                                        // Without an instance, no parameters or storage can be
                                        // written for this attachment.
                                        if (attachmentInstance == null)
                                            continue;

                                        // Attachments get the fixed parameters from their own
                                        // model entry, not from the main model.
                                        if (!model.dontWriteLinParameters)
                                            addSharedParameters(uiApp, attachmentInstance, curModelAttached);

                                        // Attachment product data comes without the Accessories
                                        // child, as no proNode is passed.
                                        if (!string.IsNullOrEmpty(curModelAttached.artikelnummer))
                                            addExtensibleStorageData(uiApp.ActiveUIDocument.Document, attachmentInstance, curModelAttached);

                                        if (curModelAttached.proNodeEed != null)
                                            EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, attachmentInstance, curModelAttached.proNodeEed);
                                    }

                                    // One "elementId" attribute per processed instance, holding
                                    // its UniqueId, so the caller can identify every placed
                                    // element; a null lookup yields a null value.
                                    ProNodeAttr attr = new ProNodeAttr("elementId");
                                    attr.setValue(uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(familyInstance.Id)?.UniqueId);
                                    returnNode.addAttr(attr);
                                }

                                // All writes for every instance are committed together in this one
                                // transaction.
                                t.commit(false);
                            }

                            // After the first commit, the airflow parameter alone is written once
                            // more to every instance in its own transaction, using the same name
                            // fallback as above.
                            if (model.sharedParametersProNode != null
                                && model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL) {
                                // write initial flow parameter
                                // read parameter value out of xml is handled outside

                                using (LinTransaction t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Write parameters")) {
                                    string sParam = model.customAirFlowParameterName;
                                    if (string.IsNullOrWhiteSpace(sParam))
                                        sParam = "LIN_VE_AIRFLOWRATE";

                                    foreach (FamilyInstance fi in insertedFamilyInstances) {
                                        SharedParametersManager.getInstance(uiApp).writeParamsViaProNode(model.sharedParametersProNode, fi,
                                                                                                          model.dontWriteLinParameters,
                                                                                                          new List<string> { sParam });

                                    }

                                    t.commit(false);
                                }
                            }

                            // Merges the postprocessing transactions into one undo entry.
                            postprocessingTg.Assimilate();
                        }
                    }
                };

                // Symbol lookup, creation, placement or replacement all run inside this
                // transaction, which is committed before the callback runs.
                using (LinTransaction t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Create Model")) {
                    
                    // create symbol

                    if (bFamilyRuntimeCreated) { // family defined in pro-node
                        // A null result means the family could not be built from the ProNode and
                        // the whole call fails.
                        familySymbol = modelCreator.getFamily(
                            model, uiApp.ActiveUIDocument.Document, model.geometryLowDetailOnly);

                        if (familySymbol == null)
                            return new ProNode("Failure");

                    }
                    else { // pre-created family

                        // try existing family and symbol
                        if (!string.IsNullOrEmpty(model.rfaName)) { // rfa family specification only valid if not empty
                            // The family is matched by exact name, then its type by exact rfaType;
                            // either miss leaves familySymbol null so loading from file is tried
                            // next.
                            Document doc = uiApp.ActiveUIDocument.Document;

                            Family family = new FilteredElementCollector(doc).OfClass(typeof(Family))
                                               .OfType<Family>()
                                               .FirstOrDefault(f => f.Name == model.rfaName);

                            if (family != null) {
                                familySymbol = family
                                               .GetFamilySymbolIds()
                                               .Select(id => doc.GetElement(id))
                                               .OfType<FamilySymbol>()
                                               .FirstOrDefault(fs => fs.Name == model.rfaType);
                            }
                        }

                        // if not available, try to load it
                        if (familySymbol == null && !string.IsNullOrWhiteSpace(model.fullRfaPath)) {

                            // At most two paths are tried: first a subfolder named after the
                            // running Revit version, then the path as given. With fullRfaPath
                            // D\Valve.rfa and version number V, try 0 uses D\V\Valve.rfa and try 1
                            // uses D\Valve.rfa.
                            for (int pathTryNbr = 0; pathTryNbr < 2; pathTryNbr++) {

                                // The version-specific path is tried only when
                                // rfaFindFamilyForRunningInstance is set.
                                if (pathTryNbr == 0 &&
                                    model.rfaFindFamilyForRunningInstance == false)
                                    continue; // skip first attempt

                                string familyFileName = null;

                                switch (pathTryNbr) {

                                    case 0:
                                        string revitVersionNumber = uiApp.Application.VersionNumber;
                                        string pathRfa = Path.GetDirectoryName(model.fullRfaPath);
                                        string rfaFileName = Path.GetFileName(model.fullRfaPath);
                                        familyFileName = Path.Combine(pathRfa, revitVersionNumber, rfaFileName);
                                        break;

                                    case 1:
                                        familyFileName = model.fullRfaPath;
                                        break;


                                }


                                // A missing file is only logged as a warning and the loop goes on
                                // to the next path.
                                if (File.Exists(familyFileName)) {
                                    try {
                                        FamilyLoadOptions loadOptions = new FamilyLoadOptions(true, false);
                                        // LoadFamilySymbol reports the loaded type through the out
                                        // parameter; it stays null when the file has no type named
                                        // rfaType.
                                        uiApp.ActiveUIDocument.Document.LoadFamilySymbol(familyFileName, model.rfaType, loadOptions, out familySymbol);
                                        
                                        // Revit simply does not find the new symbol inside GetFamilySymbol IDs if the doc was NOT REGENERATED after the load! No idea why
                                        uiApp.ActiveUIDocument.Document.Regenerate();
                                        
                                        // This break leaves the path loop, not the switch, so the
                                        // first path that yields a symbol wins.
                                        if (familySymbol != null)
                                            break; // else the next path is tried

                                    }
                                    catch(Exception e) {
                                        // Load errors are logged with message and stack trace, and
                                        // the next path is still tried.
                                        LOGGER.log($"ERROR: Cannot load family \"{familyFileName}\" with type \"{model.rfaType}\"");
                                        LOGGER.log(e.Message);
                                        LOGGER.log(e.StackTrace);
                                    }
                                }
                                else {
                                    LOGGER.log($"WARNING: Cannot load family \"{familyFileName}\" with type \"{model.rfaType}\". File does not exist.");
                                }
                            }

                        }

                        // Runtime families have already been checked, so this catches a file-based
                        // family that neither the document lookup nor any path supplied.
                        if (familySymbol == null) {
                            MessageBox.Show("Family Symbol could not be loaded.", "Contoso - Error");
                            return new ProNode("Failure");
                        }
                    }

                    // The family name is registered once for each of the five block-name maps,
                    // each with the model's matching tecInsName value.
                    RevitUtils.RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document,
                                                              RevitUtils.RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_HZ, familySymbol.FamilyName,
                                                              model.tecInsNameHz);

                    RevitUtils.RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document,
                                              RevitUtils.RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_TW, familySymbol.FamilyName,
                                              model.tecInsNameTw);

                    RevitUtils.RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document,
                                              RevitUtils.RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_AW, familySymbol.FamilyName,
                                              model.tecInsNameAw);

                    RevitUtils.RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document,
                                              RevitUtils.RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_LU, familySymbol.FamilyName,
                                              model.tecInsNameLu);

                    RevitUtils.RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document,
                                              RevitUtils.RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_GS, familySymbol.FamilyName,
                                              model.tecInsNameGs);

                    // Placement mode lets the user click new instances; replace mode swaps a
                    // picked element for an instance of this symbol.
                    if (model.replace == false) {
                        // place - assume single instance placed or dialogue interrupted
                        using(new LinTransactionInterruptor(uiApp.ActiveUIDocument.Document)) {
                            // When CreateSimilarInterface offers placement it takes over and later
                            // calls callWhenFinished with the created ids; the per-instance
                            // delegate does nothing, and the single-placement flag is the inverse
                            // of multipleInsertions.
                            if (CreateSimilarInterface.Exists_PlaceInstance()) {
                                bCreateSimilarCalled = true;
                                CreateSimilarInterface.PlaceInstance(
                                    uiApp, familySymbol, !model.multipleInsertions, delegate (FamilyInstance x) {
                                    }, callWhenFinished);
                            }
                            else {
                                // The DocumentChanged handler collects the ids added during the
                                // prompt; the single-insertion variant also ends the prompt after
                                // the first addition.
                                EventHandler<DocumentChangedEventArgs> changedHandler;

                                if (model.multipleInsertions)
                                    changedHandler = OnDocumentChangedForMultipleInsertions;
                                else
                                    changedHandler = OnDocumentChanged;

                                // Subscribed only for the prompt and removed in the finally block,
                                // so the handler never outlives this call, even when the prompt
                                // throws.
                                uiApp.Application.DocumentChanged += changedHandler;

                                int iTriesCounter = 0;
                                bool bSuccess = false;

                                try {
                                    // Retries while Revit refuses to start the prompt: up to 25
                                    // attempts 200 ms apart, about five seconds in all.
                                    while (!bSuccess && iTriesCounter < 25) {
                                        try {
                                            uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(familySymbol);
                                            bSuccess = true;
                                        }
                                        catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
                                            // Cancelling is a normal end, whether the user pressed
                                            // Escape or OnDocumentChanged ended the prompt after
                                            // the first placement.
                                            bSuccess = true;
                                        }
                                        catch (Autodesk.Revit.Exceptions.InvalidOperationException) {
                                            System.Threading.Thread.Sleep(200);
                                            iTriesCounter++;
                                        }
                                    }
                                }
                                finally {
                                    uiApp.Application.DocumentChanged -= changedHandler;
                                }

                                // Reached only when every attempt threw InvalidOperationException.
                                if (!bSuccess) {
                                    MessageBox.Show("Failure inserting the object.", "Contoso - Error");
                                    return new ProNode("Failure");
                                }
                            }
                        }
                    }
                    else {
                        // replace
                        if (model.replaceIds.Count == 0) {
                            // With no ids to replace, the user picks the element; cancelling the
                            // pick leaves the reference null and the call fails.
                            UIDocument uiDoc = uiApp.ActiveUIDocument;
                            Selection selection = uiDoc.Selection;
                            Reference reference = null;
                            try {
                                reference = selection.PickObject(ObjectType.Element);
                            }
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
                            }
                            if (reference == null)
                                return new ProNode("Failure"); // user aborted

                            // Only a family instance can be replaced; any other picked element
                            // fails the call with a message.
                            FamilyInstance selectedFamilyInstance = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(reference.ElementId) as FamilyInstance;
                            if (selectedFamilyInstance == null) {
                                MessageBox.Show("Selected element is invalid.", "Contoso - Error");
                                return new ProNode("Failure");
                            }

                            FamilyInstance newFamilyInstance = null;

                            try {
                                // rollbackOnFailure is attached to the application's failure
                                // processing only while the replacement and its commit run, and
                                // ScopeCleaner detaches it again when the scope ends, with or
                                // without an exception.
                                using(new ScopeCleaner(() => ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -= rollbackOnFailure)) {
                                    ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing += rollbackOnFailure;
                                    newFamilyInstance = PipingUtils.replacePipeOrDuctAccessory(selectedFamilyInstance, familySymbol, uiApp.ActiveUIDocument);
                                    // The commit happens here, while the failure handler is still
                                    // attached, so failures raised by the replacement are
                                    // processed by rollbackOnFailure.
                                    t.forceCommitAndRestart();
                                }
                            }
                            catch(PipingUtils.NoOpposingConnectorsException e) {
                                MessageBox.Show(e.Message, "Contoso");
                                t.rollbackGroupWhenFinished();
                                return new ProNode("Failure");
                            }
                            catch {
                                t.rollbackGroupWhenFinished();
                                return new ProNode("Failure");
                            }

                            // The new instance is collected so its id goes into addedInstances
                            // below and reaches the callback.
                            if (newFamilyInstance != null) {
                                insertedFamilyInstances.Add(newFamilyInstance);
                            }
                            else {
                                MessageBox.Show("Error replacing selected element.",
                                    "Contoso - Error");
                            }

                        }
                    }

                    // Commits the creation transaction before postprocessing reads the new
                    // instances.
                    t.commit(false);
                }

                // Without CreateSimilarInterface, placement finished inside the prompt loop, so
                // the callback runs now on the collected ids.
                if (!bCreateSimilarCalled) {
                    // Adds the replaced instance's id; in placement mode this list is empty and
                    // the ids already came from the DocumentChanged handlers.
                    foreach (FamilyInstance fi in insertedFamilyInstances) {
                        if (fi != null)
                            addedInstances.Add(fi.Id);
                    }

                    callWhenFinished(addedInstances);
                }
                else {
                    // Reports that placement continues asynchronously; the later callback builds
                    // its own "Success" node and hands it to ScopeWorker_SignalCmdHandler instead
                    // of returning it here.
                    returnNode = new ProNode("AsyncStarted");
                }

                // Merges creation and, when run synchronously, postprocessing into one undo step
                // named "Create Model".
                tg.Assimilate();
            } // end of transaction-group

            return returnNode;
        }

        /// <summary>
        /// Converts JSON fetched from the portal into the ProNode layout drawModel reads and places
        /// the result. Any exception, including a failure to obtain the reader, ends in an
        /// empty-named ProNode.
        /// </summary>
        public static ProNode linWebCmd_export(UIApplication uiApp, ProNode proNode)
        {
            XmlDictionaryReader reader = getJsonData(proNode);
            try
            {
                // JsonReaderWriterFactory exposes the JSON as XML: the root object is an element
                // named "root", object members are child elements, and array entries are "item"
                // elements.
                reader.Read();
                reader.ReadToDescendant("configuration");
                // The first drawing's data goes straight onto this node; each later drawing gets
                // its own DtAnbauteilData child, and connectors and metadata are attached as
                // children.
                ProNode configData = new ProNode("root");
                int dwgCounter = 0;
                string fullDwgPath = "",
                       attachTranslationX = "",
                       attachTranslationY = "",
                       attachTranslationZ = "",
                       vendor = "",
                       vendorName = "",
                       artNr = "",
                       shortText = "",
                       longText = "";

                // Points at the node that receives the current drawing's fields; it moves to a new
                // child whenever another "dwg" element starts.
                ProNode dtAnbauteilData = configData;
                while (reader.Read())
                {
                    // End elements are ignored here; each field is handled when its start element
                    // is reached.
                    if (reader.NodeType == XmlNodeType.EndElement) { }
                    else {
                    if (reader.Name == "dwg")
                    {// always create new node
                        // Counts drawings so that the second and later ones open a new
                        // DtAnbauteilData child; every following field lands on that child until
                        // the next "dwg".
                        dwgCounter++;
                        if (dwgCounter > 1)
                        {
                            dtAnbauteilData = new ProNode("DtAnbauteilData");
                            configData.addChild(dtAnbauteilData);
                        }
                        else
                            dtAnbauteilData = configData;

                        // Moves from the "dwg" start element to its text node, which holds the
                        // drawing URL.
                        reader.Read();
                        fullDwgPath = reader.Value;
                        // The last three URL segments give two folder names and the file name,
                        // mirrored under a temp folder: .../a/b/c/file.dwg becomes
                        // %TEMP%\linWebCmd\b\c\file.dwg. A URL with fewer than three segments
                        // throws and is caught below.
                        string[] tokens = fullDwgPath.Split(new char[] { '/' });
                        string localRoot = Path.GetFullPath(Path.GetTempPath() + "linWebCmd" + Path.DirectorySeparatorChar);
                        string fullDwgPathLocal = Path.GetFullPath(localRoot + tokens[tokens.Length - 3] + Path.DirectorySeparatorChar + tokens[tokens.Length - 2] + Path.DirectorySeparatorChar);
                        string fileName = Path.GetFullPath(fullDwgPathLocal + tokens[tokens.Length - 1]);
                        // After full-path resolution, both the folder and the file must stay below
                        // the temp root; segments such as ".." that resolve elsewhere throw
                        // InvalidDataException.
                        if (!fullDwgPathLocal.StartsWith(localRoot, StringComparison.OrdinalIgnoreCase)
                            || !fileName.StartsWith(fullDwgPathLocal, StringComparison.OrdinalIgnoreCase)
                            || fileName.Length <= fullDwgPathLocal.Length)
                            throw new InvalidDataException("Invalid drawing path: " + fullDwgPath);
                        Directory.CreateDirectory(fullDwgPathLocal);
                        // A file already present locally is reused without downloading it again.
                        if (!File.Exists(fileName))
                        { 
                            System.Net.WebClient wc = new System.Net.WebClient();
                            wc.DownloadFile(fullDwgPath, fileName);
                        }
                        ProNodeAttr attrFullDwgPath = new ProNodeAttr("FullDwgPath");
                        attrFullDwgPath.m_values.Add(Path.GetDirectoryName(fileName) + "//" + Path.GetFileName(fileName)); // ModelEntity takes only paths with a drive, a UNC prefix or "//"
                        dtAnbauteilData.addAttr(attrFullDwgPath);
                        // Stores the bare file name taken from the URL.
                        ProNodeAttr attrDwgBaseName = new ProNodeAttr("DwgBaseName");
                        attrDwgBaseName.m_values.Add(tokens[tokens.Length - 1]);
                        dtAnbauteilData.addAttr(attrDwgBaseName);
                    }
                    else if (reader.Name == "position")
                    {
                        // Assumes "position" has exactly three scalar children in order with no
                        // other nodes between: each Read pair moves to the next child element and
                        // then to its text, and the extra Read skips the previous end element,
                        // giving X, Y and Z.
                        reader.Read();
                        reader.Read();
                        attachTranslationX = reader.Value;
                        reader.Read();
                        reader.Read();
                        reader.Read();
                        attachTranslationY = reader.Value;
                        reader.Read();
                        reader.Read();
                        reader.Read();
                        attachTranslationZ = reader.Value;
                        // The three values are stored as strings in X, Y, Z order under one
                        // attribute.
                        ProNodeAttr attrAttachTranslation = new ProNodeAttr("AttachTranslation");
                        attrAttachTranslation.m_values.Add(attachTranslationX);
                        attrAttachTranslation.m_values.Add(attachTranslationY);
                        attrAttachTranslation.m_values.Add(attachTranslationZ);
                        dtAnbauteilData.addAttr(attrAttachTranslation);
                    }
                    else if (reader.Name == "vendor")
                    {
                        // The vendor value is read but never added to any node.
                        reader.Read();
                        vendor = reader.Value;
                    }
                    else if (reader.Name == "vendorName")
                    {
                        reader.Read();
                        vendorName = reader.Value;
                        ProNodeAttr attrHstName = new ProNodeAttr("HstName");
                        attrHstName.m_values.Add(vendorName);
                        dtAnbauteilData.addAttr(attrHstName);
                    }
                    else if (reader.Name == "artNr")
                    {
                        reader.Read();
                        artNr = reader.Value;
                        ProNodeAttr attrArtikelnummer = new ProNodeAttr("Artikelnummer");
                        attrArtikelnummer.m_values.Add(artNr);
                        dtAnbauteilData.addAttr(attrArtikelnummer);
                    }
                    else if (reader.Name == "shortText")
                    {
                        reader.Read();
                        // "&r&n" is the marker getJsonData put in place of "\n" escapes; it is
                        // turned back into CRLF here, and escaped quotes become plain quotes.
                        shortText = reader.Value.Replace("&r&n", "\r\n").Replace("\\\"", "\"");
                        ProNodeAttr attrKurztext = new ProNodeAttr("Kurztext");
                        attrKurztext.m_values.Add(shortText);
                        dtAnbauteilData.addAttr(attrKurztext);
                    }
                    else if (reader.Name == "longText")
                    {
                        reader.Read();
                        longText = reader.Value.Replace("&r&n", "\r\n").Replace("\\\"", "\"");
                        ProNodeAttr attrLangtext = new ProNodeAttr("Langtext");
                        attrLangtext.m_values.Add(longText);
                        dtAnbauteilData.addAttr(attrLangtext);
                    }
                    else if (reader.Name == "connectors")
                    {
                        // Reads until the closing "connectors" element; each "item" becomes an
                        // Anschluss child node whose attributes come from the item's leaf
                        // elements.
                        ProNode connector = null;
                        string curElement = null;
                        string value = "";
                        while (reader.Read())
                        {
                            // Tested before the other branches so the loop ends at the matching
                            // close tag instead of treating it as a leaf end.
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "connectors")
                            { // read until end of connectors
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                            {
                                connector = new ProNode("Anschluss");
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "item")
                            {
                                // Tested before the general end-element branch, so closing an item
                                // adds the finished connector instead of creating an attribute.
                                dtAnbauteilData.addChild(connector);
                                connector = null;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                curElement = reader.Name;
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                // JSON decode
                                value += reader.Value.Replace("\\\"", "\"");
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                // Leaves without a name or with empty text add no attribute.
                                if (string.IsNullOrEmpty(curElement) || string.IsNullOrEmpty(value))
                                {
                                    // nothing
                                }
                                else
                                {
                                    ProNodeAttr attr = new ProNodeAttr(curElement);
                                    attr.setValueRaw(value);
                                    connector.addAttr(attr);
                                }

                                curElement = null;
                                // Resetting to null works because string concatenation treats null
                                // as empty, so the next leaf starts from its own text.
                                value = null;
                            }
                            else
                            {
                                // pseudo - elements etc.
                            }
                        }
                    }
                    else if (reader.Name == "sharedParams")
                    {
                        // Shared parameters go under a Metadata/Attributes node pair added to the
                        // root, one child per item, no matter which drawing is current.
                        ProNode metaData = new ProNode("Metadata");
                        ProNode attributes = new ProNode("Attributes");
                        metaData.addChild(attributes);
                        configData.addChild(metaData);
                        ProNode sharedParam = null;
                        string curElement = null;
                        string value = "";
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "sharedParams")
                            { // read until end of sharedParams
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                            {
                                // Created unnamed; its name is filled from the "sharedParamName"
                                // leaf.
                                sharedParam = new ProNode("");
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "item")
                            {
                                // Items that never received a name are not added.
                                if (sharedParam.m_strName != "") // don't add when name is not set (i.e. error)
                                {
                                    attributes.addChild(sharedParam);
                                    sharedParam = null;
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                curElement = reader.Name;
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                // JSON-Decode
                                value += reader.Value.Replace("\\\"", "\"");
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (string.IsNullOrEmpty(curElement))
                                {
                                    // nothing
                                }
                                else
                                {
                                    // "sharedParamName" supplies the node name, "unitText" and
                                    // "name" are ignored, and every other leaf becomes an
                                    // attribute.
                                    if (reader.Name == "sharedParamName")
                                        sharedParam.m_strName = value;
                                    else if (reader.Name == "unitText")
                                    {
                                        // nothing
                                    }
                                    else if (reader.Name == "name")
                                    {
                                        // dont create type
                                    }
                                    else
                                    {
                                        ProNodeAttr attr = new ProNodeAttr(curElement);
                                        attr.setValueRaw(value);
                                        sharedParam.addAttr(attr);
                                    }
                                }

                                curElement = null;
                                value = null;
                            }
                            else
                            {
                                // pseudo - elements etc.
                            }
                        }
                    }
                    }
                }

                // The rebuilt node goes through the same path as a direct call, so all of
                // drawModel's checks and dialogs apply.
                return drawModel(uiApp, configData);
            }
            catch (Exception)
            {
            }
            return new ProNode("");
        }

        public static ProNode linWebCmd_annotate(UIApplication uiApp, ProNode proNode)
        {
            // Returns an empty-named ProNode without touching the document.
            return new ProNode("");
        }

        public static ProNode linWebCmd_collect(UIApplication uiApp, ProNode proNode)
        {
            // Returns an empty-named ProNode without touching the document.
            return new ProNode("");
        }

        /// <summary>
        /// Used for single placement: collects every added id and, once any exists, ends the
        /// placement prompt.
        /// </summary>
        private static void OnDocumentChanged(object sender, DocumentChangedEventArgs e) {
            // begin of static OnDocumentChanged

            addedInstances.AddRange(e.GetAddedElementIds());

             // After the first addition, two messages carrying the Escape character are posted to
             // the Revit main window; the resulting cancellation ends the prompt, which drawModel
             // counts as success.
             if (addedInstances.Count >= 1) {
                 // fire message to stop PromptForPlacement-loop

                 if(ComponentManager.ApplicationWindow != IntPtr.Zero) {
                     WindowsMessaging.PostWindowsMessage((int) ComponentManager.ApplicationWindow, 0x0100, (int) '\x1B', 0);
                     WindowsMessaging.PostWindowsMessage((int) ComponentManager.ApplicationWindow, 0x0100, (int) '\x1B', 0);
                 }
             }

            // end of static OnDocumentChanged
        }

        /// <summary>
        /// Used for multiple placement: only collects added ids and leaves the prompt running until
        /// the user ends it.
        /// </summary>
        private static void OnDocumentChangedForMultipleInsertions(object sender, DocumentChangedEventArgs e) {
            // begin of static OnDocumentChangedForMultipleInsertions

            addedInstances.AddRange(e.GetAddedElementIds());

            // end of static OnDocumentChangedForMultipleInsertions
        }

        /// <summary>
        /// Downloads the JSON for the "uuid" attribute from the "cadPortalUrl" host and returns a
        /// JSON reader over it, or null when reading the attributes or creating the reader throws.
        /// </summary>
        private static XmlDictionaryReader getJsonData(ProNode proNode)
        {
            try
            {
                string fileId = proNode.getAttrByName("uuid").m_values[0] as string;
                string serverHost = proNode.getAttrByName("cadPortalUrl").m_values[0] as string;
                // The fetch URL is host + "/autocad/fetch/" + uuid, with no separator added after
                // the host.
                string strBaseApiUrl = serverHost + "/autocad/fetch/" + fileId;
                byte[] jsonBytes = null;
                try
                {
                    System.Net.WebClient wc = new System.Net.WebClient();
                    // Download errors are swallowed and leave jsonBytes null, which then makes
                    // creating the reader fail.
                    jsonBytes = wc.DownloadData(strBaseApiUrl);
                    {
                        // JSON encode
                        string sBytes = Encoding.Default.GetString(jsonBytes);
                        // Replaces each two-character "\n" escape with the "&r&n" marker before
                        // parsing, so line breaks survive as text and linWebCmd_export turns them
                        // back into CRLF.
                        sBytes = sBytes.Replace("\\n", "&r&n");
                        jsonBytes = Encoding.Default.GetBytes(sBytes);
                        // Logs the JSON after the marker replacement.
                        Logger.getByEnum(Logger.ELogFile.eCsModelCreatorWeb).log(Encoding.Default.GetString(jsonBytes));
                    }
                }
                catch
                {
                }


                XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                // Default quotas are used, so the reader enforces the standard XmlDictionaryReader
                // limits.
                return JsonReaderWriterFactory.CreateJsonReader(jsonBytes, quotas);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // done step by step for easier on-the-fly adaption to changes in specifications
        private static void addExtensibleStorageData(Document doc, FamilyInstance familyInstance, ModelEntity curModel, ProNode proNode = null)
        {
            // Builds one "ProductData" node with ten fixed attributes from the model and
            // serializes it as a single string.
            ProNode proNodeEDS = new ProNode("ProductData");
            proNodeEDS.addAttr(new ProNodeAttr("Artikelnummer", curModel.artikelnummer));
            proNodeEDS.addAttr(new ProNodeAttr("Kurztext", curModel.kurztextOneLineDashSeparated));
            proNodeEDS.addAttr(new ProNodeAttr("Langtext", curModel.langtext));
            proNodeEDS.addAttr(new ProNodeAttr("HstName", curModel.hstName));
            proNodeEDS.addAttr(new ProNodeAttr("Gewerk", curModel.gewerk));
            proNodeEDS.addAttr(new ProNodeAttr("Titel", curModel.titel));
            proNodeEDS.addAttr(new ProNodeAttr("KatalogKzl", curModel.katalogKzl));
            proNodeEDS.addAttr(new ProNodeAttr("MmdKzl", curModel.mmdKzl));
            proNodeEDS.addAttr(new ProNodeAttr("TgaNumber", curModel.sTgaNumber));
            proNodeEDS.addAttr(new ProNodeAttr("VdiBlattNr", curModel.vdiBlattNbr));

            // Only the main instance passes its ProNode, so only the main instance's data includes
            // the Accessories child.
            if (proNode != null)
            {
                ProNode accessories = proNode.findChild("Accessories");
                if (accessories != null)
                    proNodeEDS.addChild(accessories);
            }

            string sEDSdata = proNodeEDS.ToString(false);
            // The same string is stored on the type and on the instance, so both carry the product
            // data.
            ExtensibleStorageManager.appendToElement(doc, familyInstance.Symbol.Id, "ProductData", sEDSdata);
            ExtensibleStorageManager.appendToElement(doc, familyInstance.Id, "ProductData", sEDSdata);
        }

        /// <summary>
        /// Entry point for writing the fixed parameters into a family document rather than an
        /// instance.
        /// </summary>
        internal static void addSharedParameterInternalDefinitions(UIApplication uiApp, Document familyDocument, ModelEntity model) {
            // appendExternalDefinitions to fam-doc for internally loaded families
            addSharedParametersInternal(uiApp, familyDocument, model);
        }

        /// <summary>
        /// Private entry point for placed instances; both wrappers share
        /// addSharedParametersInternal.
        /// </summary>
        private static void addSharedParameters(UIApplication uiApp, FamilyInstance familyInstance, ModelEntity model)
        {
            addSharedParametersInternal(uiApp, familyInstance, model);
        }

        /// <summary>
        /// Accepts a FamilyInstance or a family Document; any other object, including a project
        /// document, is ignored without error.
        /// </summary>
        private static void addSharedParametersInternal(UIApplication uiApp, object familyInstanceOrDocument, ModelEntity model) {

            WritingParamTransaction transactionBuilder = null;

            if (familyInstanceOrDocument is FamilyInstance)
                transactionBuilder = SharedParametersManager.getInstance(uiApp).writeParameters(familyInstanceOrDocument as FamilyInstance);
            else if (familyInstanceOrDocument is Document && (familyInstanceOrDocument as Document).IsFamilyDocument)
                transactionBuilder = SharedParametersManager.getInstance(uiApp).writeParameters(familyInstanceOrDocument as Document);
            else {
                return;
            }
                

            // Always writes the same four text parameters from the model, then submits them in one
            // call.
            transactionBuilder
                                    .addParamByEnum(SharedParamDefs.EParams.LIN_MANUFACTURER, model.hstName, EUnit.eUnitText)//
                                    .addParamByEnum(SharedParamDefs.EParams.LIN_ARTICLE_NUMBER, model.artikelnummer, EUnit.eUnitText)//
                                    .addParamByEnum(SharedParamDefs.EParams.LIN_SHORT_DESCRIPTION, model.kurztextOneLineDashSeparated, EUnit.eUnitText)//
                                    .addParamByEnum(SharedParamDefs.EParams.LIN_LONG_DESCRIPTION, model.langtext, EUnit.eUnitText)//
                                    .submit();
        }

        /// <summary>
        /// Attached only during replacement. Warnings are deleted outright; any remaining failure
        /// deletes its failing elements and rolls the transaction back, and when none remain,
        /// processing continues normally.
        /// </summary>
        private static void rollbackOnFailure(object sender, FailuresProcessingEventArgs e) {
            FailuresAccessor f = e.GetFailuresAccessor();
            f.DeleteAllWarnings();

            IList<FailureMessageAccessor> lFailureMessageAccessors = f.GetFailureMessages();
            bool bRollback = false;

            // Each failure message, whatever its severity, has its elements deleted and forces a
            // rollback.
            foreach (FailureMessageAccessor fma in lFailureMessageAccessors) {
                f.DeleteElements(fma.GetFailingElementIds().ToList());
                bRollback = true;
            }

            if(bRollback) {
                FailureHandlingOptions options = f.GetFailureHandlingOptions();
                // Clearing after rollback keeps the resolved failures from being reported to the
                // user.
                options.SetClearAfterRollback(true);
                f.SetFailureHandlingOptions(options);
                f.ResolveFailures(lFailureMessageAccessors);
                e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
            }
            else {
                // Only warnings were present, and those are already deleted, so the commit goes
                // ahead.
                e.SetProcessingResult(FailureProcessingResult.Continue);
            }
        }
    }
}
