/*
 * Builds or reuses a Revit family for one product model and returns its "Standard" symbol loaded
 * into the target document. getFamily first looks for an existing family named by the computed id.
 * Failing that, it creates a family document from the first template that resolves and imports up
 * to three DWG detail levels, whose per-detail visibility getVisibility sets. It then orients the
 * imports, writes parameters, adds connectors through createAnschluss, draws extension lines
 * through extendConnectorConnection and links connectors. Each stage runs in its own transaction
 * on the family document, and the rotations write back into the model's connector data, so later
 * stages depend on earlier ones. The finished family is saved to the temp folder and loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Transform = Autodesk.Revit.DB.Transform;
using Document = Autodesk.Revit.DB.Document;

namespace TGADesktop.ModelCreator
{
	/// <summary>
	/// Holds only the UI application; every document it works on is passed in or reached through
	/// uiApp.
	/// </summary>
	internal class ModelCreator
	{
		/// <summary>
		/// Used for template loading, geometry object creation and shared parameter writing, and as
		/// the active document that the loading transaction is opened on.
		/// </summary>
		private UIApplication uiApp { get; set; }
		/// <summary>
		/// The same name finds a reusable symbol, names the new family type and picks the symbol
		/// when loading, so these three uses stay in step through this constant.
		/// </summary>
		private const string DEFAULT_TYPE_NAME = "Standard";

		/// <summary>
		/// ModelCreator constructor
		/// </summary>
		/// <param name="uiApp"></param>
		public ModelCreator(UIApplication uiApp)
		{
			this.uiApp = uiApp;
		}

		/// <summary>
		/// Handles the call if a FamilySymbol has to be created
		/// </summary>
		/// <param name="model"></param>
		/// <param name="doc"></param>
		/// <param name="bGeometryLowDetailOnly"></param>
		/// <returns></returns>
		public FamilySymbol getFamily(ModelEntity model, Document doc, bool bGeometryLowDetailOnly = false)
		{
			// The family document and the temporary .rfa files are registered with cleaner; the
			// using block ends its scope on every exit, including the early null returns below.
			using (var cleaner = new Cleaner())
			{
				#region 1.) Get valid FamilySymbol

				#region a.) Open FamilyDocument

				//Get relevant data from equipment
				string sHstName = model.hstName;
				string artikelnummer = model.artikelnummer;
				string langText = model.langtext;

				//Get DWG file paths
				string fullDwgPath = model.fullDwgPath;
				string fullDwgPathEinfach = model.fullDwgPathEinfach;
				string fullDwgPathSymbol = model.fullDwgPathSymbol;
				string artikelNummernAccessories = model.artikelnummernAccessories;

				//Extract DWG file name
				string sDwgFileName = Path.GetFileName(fullDwgPath);
				string sDwgEinfachFileName = Path.GetFileName(fullDwgPathEinfach);
				string sDwgSymbolFileName = Path.GetFileName(fullDwgPathSymbol);

				// The id combines manufacturer, article number, short text, accessory article
				// numbers, the three DWG file names (without folders), the geometry hash and the
				// low-detail flag. It is the family name searched for below and the base of the
				// temporary file name.
				string sId = LinFamilyId.createId(
					sHstName, 
					artikelnummer, 
					model.kurztextOneLineDashSeparated, 
					artikelNummernAccessories,
					sDwgFileName,
					sDwgEinfachFileName,
					sDwgSymbolFileName,
					model.geometryHash,
					bGeometryLowDetailOnly
				);

				//SEARCH FAMILY SYMBOL IN CURRENT DOCUMENT

				//Search Families with name
				if (!string.IsNullOrEmpty(sHstName))
				{
					// Reuse is attempted only when a manufacturer name is present; models without
					// one always get a newly built family. Families are matched by exact name
					// equality with sId.
					FilteredElementCollector fec = new FilteredElementCollector(doc).OfClass(typeof(Family));
					IEnumerable<Element> lFamilies = fec.Where(element => element.Name == sId);
					List<Element> familiesList = lFamilies.ToList();

					//Search the displayed document for a family symbol
					foreach (Element curFamElement in familiesList)
					{
						// The cast holds because the collector is restricted to Family elements.
						Family curFam = curFamElement as Family;
						ISet<ElementId> symbolIds = curFam.GetFamilySymbolIds();

						//Iterate String Collection
						foreach (ElementId id in symbolIds)
						{
							// The first symbol named DEFAULT_TYPE_NAME ends the method. Families
							// whose types all carry other names are passed over, and when nothing
							// matches a new family is built.
							var symbol = doc.GetElement(id) as FamilySymbol;
							//Suche symbol mit dem Standardtype
							if (symbol.Name == DEFAULT_TYPE_NAME)
							{
								return symbol;
							}
						}
					}
				}

				// Stays null until one of the template attempts yields a document; the loop below
				// tests it after every attempt.
				Document familyDocument = null;

				//6.) Try to find a template and create a family document from it
				int iCounter = 0;
				// Tries up to eight template names, from most to least specific: the product type
				// joined by "###" with each of the five installation names, then the product type
				// alone, then the template prefix for the model's category, and finally the
				// mechanical equipment prefix. The loop leaves at the first attempt that produces
				// a document.
				while (iCounter < 8)
				{
					string sTemplateType = "";
					switch (iCounter)
					{
						case 0:
							sTemplateType = model.productType + "###" + model.tecInsNameAw;
							break;

						case 1:
							sTemplateType = model.productType + "###" + model.tecInsNameGs;
							break;

						case 2:
							sTemplateType = model.productType + "###" + model.tecInsNameHz;
							break;

						case 3:
							sTemplateType = model.productType + "###" + model.tecInsNameLu;
							break;

						case 4:
							sTemplateType = model.productType + "###" + model.tecInsNameTw;
							break;

						case 5:
							sTemplateType = model.productType;
							break;

						case 6:
							// getTemplateFilePrefixByRevitFamilyCategory maps both face-based
							// equipment categories to the same face-based template and returns an
							// empty string for unmapped categories.
							sTemplateType = getTemplateFilePrefixByRevitFamilyCategory(model.revitFamilyCategory);
							break;

						case 7:
							// Last attempt before asking the user: the mechanical equipment
							// template, whatever the model's category.
							sTemplateType = getTemplateFilePrefixByRevitFamilyCategory(ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT);
							break;

						default:
							break;
					}

					// Case 6 gives an empty string for categories without a template prefix, and
					// case 5 does so when productType is empty; such attempts are skipped without
					// a lookup.
					if (string.IsNullOrEmpty(sTemplateType))
					{
						//skip
					}
					else
					{
						// A bare "###" arises when productType and the installation name are both
						// null or empty, because string concatenation treats null as empty; that
						// name is not looked up. Example: productType "P" with an empty
						// installation name still gives "P###", which is looked up.
						if (sTemplateType != "###")
						{
							//Check if template exists, query for the lowest level first
							if (!string.IsNullOrEmpty(sTemplateType))
								familyDocument =
									FamilyTemplateLoader.createFamilyDocumentViaTemplateFromSupportFolder(sTemplateType,
										uiApp);
						}

						//Check if template document could be created
						if (familyDocument != null)
						{
							break;
						}
					}

					// The counter advances after skipped and failed attempts alike, so each case
					// runs at most once.
					iCounter++;
				}

				//7.) If no template can be found, open the revit dialog for selecting a file 
				if (familyDocument == null)
					familyDocument = FamilyTemplateLoader.createFamilyDocumentViaTemplateFromUserSelection(uiApp);

				//8.) Check the document is valid 
				if (familyDocument == null)
				{
					// Neither a template nor the user selection produced a document. Nothing has
					// been created, so the method returns before anything is registered with
					// cleaner.
					return null;
				}
				else
				{
					// Registered only once it exists, so the cleaner receives the family document
					// exactly once.
					cleaner.addRevitDocument(familyDocument);
				}

				#endregion

				//Get view reference
				View curView = getView(familyDocument);
				// A missing view is only logged; the null view is still passed to the DWG imports
				// and the work goes on.
				if (curView == null)
				{
					Logger.getByEnum(Logger.ELogFile.eCsRevitConn).log(
						"ERROR: getView() failed getting the reference plane. No plane with name \"Referenzebene\", \"Ref.-Ebene\" or \"Ref. Level\" found");
				}

				// Both factories are taken here because createAnschluss, which runs after this
				// transaction, needs them.
				FamilyItemFactory factory = familyDocument.FamilyCreate;
				Autodesk.Revit.Creation.Application app = uiApp.Application.Create;

				// These two carry the low-level (symbol) import and its visibility out of the
				// transaction to extendConnectorConnection. They stay null when no symbol DWG was
				// imported, and that method then does nothing.
				FamilyElementVisibility visibilityPlane = null;
				ImportInstance symbolInstancePlane = null;

				// Imports, orientation and parameter writes share this transaction, which is
				// committed only at t.commit below; the returns inside the block leave without
				// that commit.
				using (var t = TransactionManager.getTransaction(familyDocument, "Create Model", true))
				{
					try
					{
						//Do the import for each dwg file and save the if from the import instans so we can query their bounding box later on
						ElementId elementIdHighLevel = null;
						ElementId elementIdMediumLevel = null;
						ElementId elementIdLowLevel = null;

						// With bGeometryLowDetailOnly the detailed DWG is never imported, so
						// elementIdHighLevel stays null and getVisibility treats that level as
						// absent.
						if (!bGeometryLowDetailOnly)
							tryToImport(out elementIdHighLevel, fullDwgPath, familyDocument, curView);
						tryToImport(out elementIdMediumLevel, fullDwgPathEinfach, familyDocument, curView);
						tryToImport(out elementIdLowLevel, fullDwgPathSymbol, familyDocument, curView);
						
						// All three are built even for levels that were not imported.
						// getVisibility sets flags only on those whose id is non-null, and only
						// those are applied below.
						FamilyElementVisibility visibilityHighObject = new FamilyElementVisibility(FamilyElementVisibilityType.ViewSpecific);
						FamilyElementVisibility visibilityMediumObject = new FamilyElementVisibility(FamilyElementVisibilityType.ViewSpecific);
						FamilyElementVisibility visibilityLowObject = new FamilyElementVisibility(FamilyElementVisibilityType.ViewSpecific);

						// getVisibility returns false only when none of the three imports
						// succeeded; with no geometry at all, the method gives up with null.
						if (!getVisibility(elementIdHighLevel, elementIdMediumLevel, elementIdLowLevel,
							ref visibilityHighObject, ref visibilityMediumObject, ref visibilityLowObject))
						{
							return null;
						}

						//get symbol instances and set visibility and locations
						ImportInstance symbolInstanceHightLevel = null;
						ImportInstance symbolInstanceMediumLevel = null;
						ImportInstance symbolInstanceLowLevel = null;
						// An id can be non-null yet not resolve to an ImportInstance; the
						// null-conditional calls below then skip that level.
						if (elementIdHighLevel != null)
							symbolInstanceHightLevel = familyDocument.GetElement(elementIdHighLevel) as ImportInstance;
						if (elementIdMediumLevel != null)
							symbolInstanceMediumLevel = familyDocument.GetElement(elementIdMediumLevel) as ImportInstance;
						if (elementIdLowLevel != null)
							symbolInstanceLowLevel = familyDocument.GetElement(elementIdLowLevel) as ImportInstance;

						symbolInstanceHightLevel?.SetVisibility(visibilityHighObject);
						symbolInstanceMediumLevel?.SetVisibility(visibilityMediumObject);
						symbolInstanceLowLevel?.SetVisibility(visibilityLowObject);


						// The instances are unpinned before the rotations and transformations
						// below move them.
						if (symbolInstanceHightLevel != null)
							symbolInstanceHightLevel.Pinned = false;
						if (symbolInstanceMediumLevel != null)
							symbolInstanceMediumLevel.Pinned = false;
						if (symbolInstanceLowLevel != null)
							symbolInstanceLowLevel.Pinned = false;

						// Captured after visibility is applied, so extendConnectorConnection draws
						// its lines with the same detail-level visibility as the symbol import.
						visibilityPlane = visibilityLowObject;
						symbolInstancePlane = symbolInstanceLowLevel;

						// For back-face-based equipment, each import is turned -90° about X and
						// then +90° about Z through the origin, and the order matters. Example:
						// the model's +Z (0,0,1) becomes (0,1,0) after the first turn and (-1,0,0)
						// after the second, so it ends up pointing along -X. createAnschluss
						// applies the same two turns to its connector extrusions.
						if (model.revitFamilyCategory ==
							ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
						{
							//rotate around x axis
							if (symbolInstanceHightLevel != null)
								symbolInstanceHightLevel.Location.Rotate(
									Autodesk.Revit.DB.Line.CreateBound(Autodesk.Revit.DB.XYZ.Zero,
										Autodesk.Revit.DB.XYZ.BasisX), -Math.PI / 2);
							if (symbolInstanceMediumLevel != null)
								symbolInstanceMediumLevel.Location.Rotate(
									Autodesk.Revit.DB.Line.CreateBound(Autodesk.Revit.DB.XYZ.Zero,
										Autodesk.Revit.DB.XYZ.BasisX), -Math.PI / 2);
							if (symbolInstanceLowLevel != null)
								symbolInstanceLowLevel.Location.Rotate(
									Autodesk.Revit.DB.Line.CreateBound(Autodesk.Revit.DB.XYZ.Zero,
										Autodesk.Revit.DB.XYZ.BasisX), -Math.PI / 2);

							//rotate around z axis
							if (symbolInstanceHightLevel != null)
								symbolInstanceHightLevel.Location.Rotate(
									Autodesk.Revit.DB.Line.CreateBound(Autodesk.Revit.DB.XYZ.Zero,
										Autodesk.Revit.DB.XYZ.BasisZ), Math.PI / 2);
							if (symbolInstanceMediumLevel != null)
								symbolInstanceMediumLevel.Location.Rotate(
									Autodesk.Revit.DB.Line.CreateBound(Autodesk.Revit.DB.XYZ.Zero,
										Autodesk.Revit.DB.XYZ.BasisZ), Math.PI / 2);
							if (symbolInstanceLowLevel != null)
								symbolInstanceLowLevel.Location.Rotate(
									Autodesk.Revit.DB.Line.CreateBound(Autodesk.Revit.DB.XYZ.Zero,
										Autodesk.Revit.DB.XYZ.BasisZ), Math.PI / 2);
						}

						// Applied only for this category with exactly one connector. The first
						// transform turns the connector normal (xAchse × yAchse) onto (0,0,-1).
						// The second turns the geometry a further -90° about Z when its bounding
						// box is deeper in Y than in X. Example: a box of 2 by 5 in X by Y gets
						// the extra turn; a 5 by 2 or 3 by 3 box does not.
						if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE && model.anschluesse.Count == 1)
						{
							//Erste Transformation, welche den x/y plane auf die aufrechte bringt
							Transform qRot = pelriVio.UtilsMirror.Revit.Transformations.fromVectorToVector(model.anschluesse[0].xAchse.CrossProduct(model.anschluesse[0].yAchse), new XYZ(0, 0, -1));
							if (symbolInstanceHightLevel != null)
								pelriVio.UtilsMirror.Revit.Transformations.rotate(symbolInstanceHightLevel, qRot, familyDocument);
							if (symbolInstanceMediumLevel != null)
								pelriVio.UtilsMirror.Revit.Transformations.rotate(symbolInstanceMediumLevel, qRot, familyDocument);
							if (symbolInstanceLowLevel != null)
								pelriVio.UtilsMirror.Revit.Transformations.rotate(symbolInstanceLowLevel, qRot, familyDocument);
							// The second turn reads the bounding box of the instance that exists
							// (high, else medium, else low level).
							GeometryElement geo = (symbolInstanceHightLevel ?? symbolInstanceMediumLevel ?? symbolInstanceLowLevel).get_Geometry(new Options());
							BoundingBoxXYZ bounding = geo.GetBoundingBox();
							XYZ size = bounding.Max - bounding.Min;
							//Zweite Transformation, welche den Hebel immer über eine gleiche Seite legt
							Transform qRot2 = Transform.Identity;
							if (size.Y > size.X)
								qRot2 = Transform.CreateRotation(new XYZ(0, 0, 1), -Math.PI / 2);
							if (symbolInstanceHightLevel != null)
								pelriVio.UtilsMirror.Revit.Transformations.rotate(symbolInstanceHightLevel, qRot2, familyDocument);
							if (symbolInstanceMediumLevel != null)
								pelriVio.UtilsMirror.Revit.Transformations.rotate(symbolInstanceMediumLevel, qRot2, familyDocument);
							if (symbolInstanceLowLevel != null)
								pelriVio.UtilsMirror.Revit.Transformations.rotate(symbolInstanceLowLevel, qRot2, familyDocument);

							//Transformation für den Anschluss muss in das mathematisch negative gehen, nach der selben Regel wie oben im Test
							Transform transformConANew = qRot2 * qRot;
							// qRot2 * qRot applies qRot first and qRot2 second, matching the order
							// the geometry was turned in. The connector data on model is
							// overwritten in place, so createAnschluss and
							// extendConnectorConnection later see the turned values. OfVector
							// ignores translation, so ursprung is turned about the coordinate
							// origin.
							model.anschluesse[0].ursprung = transformConANew.OfVector(model.anschluesse[0].ursprung);
							model.anschluesse[0].xAchse = transformConANew.OfVector(model.anschluesse[0].xAchse);
							model.anschluesse[0].yAchse = transformConANew.OfVector(model.anschluesse[0].yAchse);
						}

						//Infos über Shared parameter in die Projektparameterinfos schreiben
						DTDrawModelRevit.addSharedParameterInternalDefinitions(uiApp, familyDocument, model);
						// Alle Projektparameter in das Familiendokument übernehmen
						if (model.sharedParametersProNode != null)
						{
							// Danach werden die aus dem Projektinfofile geladenen Parameter in das Familiendokument übertragen
							SharedParametersManager.getInstance(uiApp).writeInternalDefinitionsViaProNode(model.sharedParametersProNode, familyDocument);
						}


					}
					catch (Exception)
					{
						// Any exception in the import, orientation or parameter steps ends in a
						// message naming the article number and short text, and in a null result
						// without commit.
						string sMsg = string.Format("Dwg import failed for art.no. \"{0}\"  with short description \"{1}\"", artikelnummer, model.kurztextOneLineDashSeparated);
						MessageBox.Show(sMsg, "Exampleware - Error", MessageBoxButton.OK);
						return null;
					}

					// Create a new type 
					FamilyManager newManager = familyDocument.FamilyManager;
					// The new type is created after the try block but inside the same transaction.
					// The manufacturer and model parameters are written only when their values are
					// non-empty; otherwise they stay as the template left them.
					FamilyType newType = newManager.NewType(DEFAULT_TYPE_NAME);
					var manufacturerParameterId = BuiltInParameter.ALL_MODEL_MANUFACTURER;
					var articleParameterId = BuiltInParameter.ALL_MODEL_MODEL;

					FamilyParameter manufacturerParam = newManager.get_Parameter(manufacturerParameterId);
					FamilyParameter articleParam = newManager.get_Parameter(articleParameterId);
					if (!string.IsNullOrEmpty(sHstName))
						newManager.Set(manufacturerParam, sHstName);
					if (!string.IsNullOrEmpty(artikelnummer))
						newManager.Set(articleParam, artikelnummer);

					//a.) For air terminals we need to enable MEP Calculation mechanical
					if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
					{
						// Only for air terminals: the family's calculation point is switched on,
						// and the first calculation point found is placed at (0,0,-1), one foot
						// below the origin in Revit's internal feet.
						Parameter mepObject =
							familyDocument.OwnerFamily.get_Parameter(
								BuiltInParameter.ROOM_CALCULATION_POINT);
						if (mepObject != null)
						{
							//enable the calculation point
							mepObject.Set(1);

							//get calculation object and set its position
							List<SpatialElementCalculationPoint> lCalc =
								new FilteredElementCollector(familyDocument).OfClass(
										typeof(SpatialElementCalculationPoint)).Cast<SpatialElementCalculationPoint>()
									.ToList();
							SpatialElementCalculationPoint calcObj = lCalc.FirstOrDefault();
							if (calcObj != null) calcObj.Position = new XYZ(0, 0, -1);
						}
					}
					// Subscribe to warning events
					ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing +=
						new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(handleWarningEvents);
					t.commit(false);
					// Unsubscribe warning
					ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -=
						new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(handleWarningEvents);

				}
				//hole die Seiten Anschlussdaten aus dem ModelEngity Objekt, erzeuge anschluesse und gebe immer eine liste anschluesse frei
				int iErrorCounter = 0;

				// Only connectors whose switchPunktNummer is 1 or 2 are kept for the
				// opposite-normal test and for linking; the others still count toward
				// iValidAnschluesseCounter.
				XYZ anschluss1NormalVector = null;
				XYZ anschluss1Origin = null;
				XYZ anschluss2NormalVector = null;
				XYZ anschluss2Origin = null;
				ConnectorElement anschluss1 = null;
				ConnectorElement anschluss2 = null;
				int iValidAnschluesseCounter = 0;
				foreach (AnschlussEntity curAnschluss in model.anschluesse)
				{
					XYZ anschlussNormalVector = null;
					XYZ anschlussPunkt = null;
					int iConnectorId = 0;

					// Each call runs its own transaction. bOnlyConnector is true exactly when the
					// model has one connector, which createAnschluss requires before it applies
					// the air terminal connector settings.
					ConnectorElement connectorElement = createAnschluss(curAnschluss, familyDocument, factory, app,
						ref iErrorCounter, ref anschlussNormalVector, ref anschlussPunkt, ref iConnectorId, model, model.anschluesse.Count == 1);


					// When two connectors share a number, the later one overwrites the earlier
					// here. If the factory fails after a face was found, the call returns before
					// setting iConnectorId, which stays 0 and matches neither branch. When no face
					// was found, the number is still set and a null connector is stored.
					if (iConnectorId == 1)
					{
						anschluss1NormalVector = anschlussNormalVector;
						anschluss1Origin = anschlussPunkt;
						anschluss1 = connectorElement;
					}

					if (iConnectorId == 2)
					{
						anschluss2NormalVector = anschlussNormalVector;
						anschluss2Origin = anschlussPunkt;
						anschluss2 = connectorElement;
					}

					//Falls die linie gezeichnet werden kann, dann erhöhen wir den Counter, für die direkte verbindung.
					if (connectorElement != null)
						iValidAnschluesseCounter++;
				}

				//wenn der anschluss auf schlaufe aus mittelhohem level ist entfervntes gelöscht und durch nachbau aus hohem level erstetzt
				using (var t = TransactionManager.getTransaction(familyDocument, "Extend connector connections", true))
				{
					// Runs in its own transaction after the connectors exist. It reads the
					// connector data of model, already turned for single-connector dampers, and
					// draws lines from the symbol import's bounding box out to connectors lying
					// outside it.
					extendConnectorConnection(familyDocument, model, symbolInstancePlane, visibilityPlane);
					t.commit(false);
				}

				//test, ob mit 2 anschlüssen lin. abhängig
				bool bLinearlyDependent = Utils.areNormalsOpposite(anschluss1NormalVector, anschluss1Origin,
					anschluss2NormalVector, anschluss2Origin);

				if (bLinearlyDependent)
				{
					using (var t = TransactionManager.getTransaction(familyDocument, "Set Family PartType", true))
					{
						Parameter partTypeParameter =
							familyDocument.OwnerFamily.get_Parameter(
								BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
						partTypeParameter.Set(4);
						t.commit(false);
					}
				}

				//AUFSETZEN AUF BASIS
				BuiltInCategory? revitBuiltInCategoryForCategoryName = null;
				PartType? revitPartType = null;

				if (revitBuiltInCategoryForCategoryName != null && revitPartType != null)
				{
					using (var t = TransactionManager.getTransaction(familyDocument, "Set Family PartType", true))
					{
						Family curFam = familyDocument.OwnerFamily;
						Parameter partTypeParameter = curFam.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
						curFam.FamilyCategoryId = new ElementId((BuiltInCategory)revitBuiltInCategoryForCategoryName);
						partTypeParameter.Set((int)(PartType)revitPartType);
						t.commit(false);
					}
				}

				//Verbinde die Anschlüsse miteinander
				ElementId connectorCategoryId = familyDocument?.OwnerFamily?.FamilyCategoryId;
				using (var t = TransactionManager.getTransaction(familyDocument, "Set Family PartType", true))
				{
					// Linking happens only when exactly two connectors were created. It is done
					// when the heating installation name equals "H_14" and both numbered
					// connectors exist, or when the normals are opposite and the family is a duct
					// or pipe accessory.
					if (iValidAnschluesseCounter == 2)
					{
						if (model.tecInsNameHz == "H_14" && anschluss1 != null && anschluss2 != null)
							anschluss1.SetLinkedConnectorElement(anschluss2);

						if ((bLinearlyDependent && connectorCategoryId == new ElementId(BuiltInCategory.OST_DuctAccessory)) ||
							(bLinearlyDependent && connectorCategoryId == new ElementId(BuiltInCategory.OST_PipeAccessory)))
							anschluss1.SetLinkedConnectorElement(anschluss2);
					}

					t.commit(false);
				}

				//show warning that some connections couldn't be created
				if (iErrorCounter > 0)
					MessageBox.Show(
						iErrorCounter.ToString() + " Anschlüsse konnten nicht erstellt werden.",
						"Exampleware - Warnung",
						MessageBoxButton.OK
					);

				#region Create Symbol from family dcoument which was created as recource file

				//Save and load the family document
				string sFileName = "";
				FamilySymbol loadedSymbol = null;
				int iLoopCounter = 0;
				// With no article number, up to five save-and-load attempts are made, each retry
				// appending "#" to the name. Example: id "A" gives A.rfa, A#.rfa, A##.rfa,
				// A###.rfa, A####.rfa. With an article number there is a single attempt.
				int iMaxLoopCounter = (string.IsNullOrEmpty(artikelnummer)) ? 5 : 1;
				string sModifiedId = sId;

				while (loadedSymbol == null && iLoopCounter < iMaxLoopCounter)
				{
					if (iLoopCounter > 0)
						sModifiedId += "#";
					iLoopCounter++;

					SaveAsOptions options = new SaveAsOptions();
					options.OverwriteExistingFile = true;

					// Saved in the user's temp folder with overwrite on, so a file left by an
					// earlier run with the same id is replaced. PathName is read back so the path
					// registered with cleaner is the one the document was actually saved to.
					sFileName = Path.Combine(Path.GetTempPath(), sModifiedId + ".rfa");
					familyDocument.SaveAs(sFileName, options);
					sFileName = familyDocument.PathName;

					//Delete the file after loading
					cleaner.addFile(sFileName);
					
					// The transaction is opened on the active UI document while the symbol is
					// loaded into doc, so doc is expected to be that active document. The
					// transaction is committed only when a symbol was loaded.
					using (var t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Modell laden", true))
					{
						doc.LoadFamilySymbol(sFileName, DEFAULT_TYPE_NAME, out loadedSymbol);

						if (loadedSymbol != null)
							t.commit(false);
					}
				}

				// Null when every load attempt failed.
				return loadedSymbol;

				#endregion

				#endregion
			}
		}

		/// <summary>
		/// Creates a line "XYZ To FT" via p1 and  p2 
		/// </summary>
		/// <param name="familyDocument"></param>
		/// <param name="point1"></param>
		/// <param name="point2"></param>
		/// <param name="visibility"></param>
		private void createModelLine(Document familyDocument, XYZ point1, XYZ point2, FamilyElementVisibility visibility)
		{
			// Draws a straight model line from point1 to point2 in the family document. It needs
			// an open transaction, which the caller of extendConnectorConnection provides.
			FamilyItemFactory factory = familyDocument.FamilyCreate;

			//break if nearly equal
			if (point2.IsAlmostEqualTo(point1, 1e-05))
				return;

			//calculate normal vectores
			XYZ vector1 = (point2 - point1).Normalize();
			// The sketch plane must contain the line, so its normal is the cross product of the
			// direction with a basis vector not parallel to it: BasisZ when the direction has an
			// XY component, BasisY when it is almost vertical. Example: direction (0,0,1) has an
			// XY sum of 0, so BasisY is used and the normal is (0,0,1)×(0,1,0) = (-1,0,0).
			double xyComponentSum = (Math.Abs(vector1.X) + Math.Abs(vector1.Y));
			XYZ basisvector = xyComponentSum > 0.001 ? XYZ.BasisZ : XYZ.BasisY;

			XYZ orthogonalNormal = vector1.CrossProduct(basisvector).Normalize();

			//Create plane object
			Plane plane = Plane.CreateByNormalAndOrigin(orthogonalNormal, point1);

			// create and append line to surface
			SketchPlane sketchPlane = SketchPlane.Create(familyDocument, plane);

			Autodesk.Revit.DB.Line surfLine = Autodesk.Revit.DB.Line.CreateBound(point1, point2);

			// The visibility passed in is that of the symbol import, so these lines appear at the
			// same detail levels.
			ModelCurve curSurfCurve = factory.NewModelCurve(surfLine, sketchPlane);
			curSurfCurve.SetVisibility(visibility);
		}

		/// <summary>
		/// Verlängert die LUFTTERMINAL-Anschlüsse bis zum BoundingBox der Geometrie
		/// </summary>
		/// <param name="familyDocument"></param>
		/// <param name="model"></param>
		/// <param name="symbolInstance"></param>
		/// <param name="visibility"></param>
		private void extendConnectorConnection(Document familyDocument, ModelEntity model, ImportInstance symbolInstance, FamilyElementVisibility visibility)
		{
			//1.) Break conditions

			if (familyDocument == null || symbolInstance == null)
				return;

			//Get Bounding Box
			Autodesk.Revit.Creation.Application app = uiApp.Application.Create;
			// The bounding box is taken in the reference view found by getView. All tests below
			// compare the connector origin, converted from millimetres to feet, with the faces of
			// this box.
			View curView = getView(familyDocument);
			BoundingBoxXYZ bb = symbolInstance.get_BoundingBox(curView);
			XYZ loc = (bb.Max + bb.Min) * .5;

			// epsilon rejects normals nearly parallel to a box face, which would make faktor huge;
			// marginForBoarder (in feet) ignores connectors lying on or just outside a face.
			double epsilon = 0.001;
			double marginForBoarder = 0.01;

			//Iterate over all Anschlüsse
			foreach (AnschlussEntity anschluss in model.anschluesse)
			{
				// Fastening connections get no extension line.
				if (anschluss.rohrKanalElektro == AnschlussEntity.ERohrKanalElektro.eBefestigung)
					continue;

				XYZ anschlussUrsprung = new XYZ(
					Utils.MMtoFT(anschluss.ursprung.X),
					Utils.MMtoFT(anschluss.ursprung.Y),
					Utils.MMtoFT(anschluss.ursprung.Z)
				);

				// For each axis in turn, a connector outside the box is traced back along its
				// normal (xAchse × yAchse) to the box face, and a line is drawn from that hit
				// point to the connector. Example: origin (10,0,0) ft, bb.Max.X 8, normal (1,0,0):
				// faktor = 2/1 = 2, the hit point is (8,0,0), and the line runs from (8,0,0) to
				// (10,0,0). X, Y and Z are checked independently, so one connector can get up to
				// three lines.
				if (anschlussUrsprung.X > bb.Max.X + marginForBoarder)
				{
					XYZ dif = anschluss.xAchse.CrossProduct(anschluss.yAchse).Normalize();

					if (Math.Abs(dif.X) > epsilon)
					{
						//get factor for Dif
						double faktor = Math.Abs((anschlussUrsprung.X - bb.Max.X) / dif.X);

						//egt point
						double nullYConnector = anschlussUrsprung.Y - dif.Y * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullYConnector > bb.Max.Y + marginForBoarder || nullYConnector < bb.Min.Y - marginForBoarder)
						{
							// continue leaves this connector entirely, so when the traced point
							// misses the box on this axis, the Y and Z checks below are not made
							// for it.
							continue;
						}

						XYZ hilf = app.NewXYZ(bb.Max.X, nullYConnector,
							anschlussUrsprung.Z - dif.Z * faktor);

						createModelLine(familyDocument, hilf, anschlussUrsprung, visibility);
					}
				}
				else if (anschlussUrsprung.X < bb.Min.X - marginForBoarder)
				{
					XYZ dif = anschluss.xAchse.CrossProduct(anschluss.yAchse).Normalize();

					if (Math.Abs(dif.X) > epsilon)
					{
						//get factor for Dif
						double faktor = Math.Abs((anschlussUrsprung.X - bb.Min.X) / dif.X);

						//egt point
						double nullYConnector = anschlussUrsprung.Y - dif.Y * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullYConnector > bb.Max.Y + marginForBoarder || nullYConnector < bb.Min.Y - marginForBoarder)
						{
							continue;
						}

						// Same as the Max side, with the hit point on the Min X face. faktor uses
						// the absolute distance, so the trace is always the origin minus the
						// normal times faktor.
						XYZ hilf = app.NewXYZ(bb.Min.X, nullYConnector,
							anschlussUrsprung.Z - dif.Z * faktor);

						createModelLine(familyDocument, hilf, anschlussUrsprung, visibility);
					}

				}


				// The Y checks mirror the X checks with X and Y exchanged; only the X coordinate
				// of the traced point is tested against the box.
				if (anschlussUrsprung.Y > bb.Max.Y + marginForBoarder)
				{
					XYZ dif = anschluss.xAchse.CrossProduct(anschluss.yAchse).Normalize();

					if (Math.Abs(dif.Y) > epsilon)
					{
						//get factor for Dif
						double faktor = Math.Abs((anschlussUrsprung.Y - bb.Max.Y) / dif.Y);

						//egt point
						double nullXConnector = anschlussUrsprung.X - dif.X * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullXConnector > bb.Max.X + marginForBoarder || nullXConnector < bb.Min.X - marginForBoarder)
						{
							continue;
						}

						XYZ hilf = app.NewXYZ(nullXConnector, bb.Max.Y,
							anschlussUrsprung.Z - dif.Z * faktor);

						createModelLine(familyDocument, hilf, anschlussUrsprung, visibility);
					}
				}
				else if (anschlussUrsprung.Y < bb.Min.Y - marginForBoarder)
				{
					XYZ dif = anschluss.xAchse.CrossProduct(anschluss.yAchse).Normalize();

					if (Math.Abs(dif.Y) > epsilon)
					{
						//get factor for Dif
						double faktor = Math.Abs((anschlussUrsprung.Y - bb.Min.Y) / dif.Y);

						//egt point
						double nullXConnector = anschlussUrsprung.X - dif.X * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullXConnector > bb.Max.X + marginForBoarder || nullXConnector < bb.Min.X - marginForBoarder)
						{
							continue;
						}

						XYZ hilf = app.NewXYZ(nullXConnector, bb.Min.Y,
							anschlussUrsprung.Z - dif.Z * faktor);

						createModelLine(familyDocument, hilf, anschlussUrsprung, visibility);
					}

				}

				// A hit on a Z face must lie inside the box in both X and Y, within the margin,
				// before a line is drawn.
				if (anschlussUrsprung.Z > bb.Max.Z + marginForBoarder)
				{
					XYZ dif = anschluss.xAchse.CrossProduct(anschluss.yAchse).Normalize();

					if (Math.Abs(dif.Z) > epsilon)
					{
						//get factor for Dif
						double faktor = Math.Abs((anschlussUrsprung.Z - bb.Max.Z) / dif.Z);

						//egt point
						double nullXConnector = anschlussUrsprung.X - dif.X * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullXConnector > bb.Max.X + marginForBoarder || nullXConnector < bb.Min.X - marginForBoarder)
						{
							continue;
						}

						double nullYConnector = anschlussUrsprung.Y - dif.Y * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullYConnector > bb.Max.Y + marginForBoarder || nullYConnector < bb.Min.Y - marginForBoarder)
						{
							continue;
						}

						XYZ hilf = app.NewXYZ(nullXConnector, nullYConnector, bb.Max.Z);

						createModelLine(familyDocument, hilf, anschlussUrsprung, visibility);
					}
				}
				else if (anschlussUrsprung.Z < bb.Min.Z - marginForBoarder)
				{
					XYZ dif = anschluss.xAchse.CrossProduct(anschluss.yAchse).Normalize();

					if (Math.Abs(dif.Z) > epsilon)
					{
						//get factor for Dif
						double faktor = Math.Abs((anschlussUrsprung.Z - bb.Min.Z) / dif.Z);

						//egt point
						double nullXConnector = anschlussUrsprung.X - dif.X * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullXConnector > bb.Max.X + marginForBoarder || nullXConnector < bb.Min.X - marginForBoarder)
						{
							continue;
						}

						double nullYConnector = anschlussUrsprung.Y - dif.Y * faktor;

						//Falls der "YConnector am Boxen vorbeigeht"
						if (nullYConnector > bb.Max.Y + marginForBoarder || nullYConnector < bb.Min.Y - marginForBoarder)
						{
							continue;
						}

						XYZ hilf = app.NewXYZ(nullXConnector, nullYConnector, bb.Min.Z);

						createModelLine(familyDocument, hilf, anschlussUrsprung, visibility);
					}
				}
			}
		}

		/// <summary>
		/// not yet used - here was a template identification missing
		/// </summary>
		/// <param name="mechanicalTemplates"></param>
		/// <returns></returns>
		private Document createFamilyDocumentViaTemplateFromRevitDir(List<string> mechanicalTemplates)
		{
			// Returns a document for the first name in mechanicalTemplates whose file exists in
			// Revit's family template folder; null when none exists or the list is empty.
			Document familyDocument = null;

			string familyFolder = uiApp.Application.FamilyTemplatePath;

			foreach (string curMechTemplate in mechanicalTemplates)
			{
				string sRequestedFile = Path.Combine(familyFolder, curMechTemplate);

				if (File.Exists(sRequestedFile))
				{
					familyDocument = uiApp.Application.NewFamilyDocument(sRequestedFile);
					break;
				}
			}

			return familyDocument;
		}

		/// <summary>
		/// Gets the view "Ref. Level" - Attention naming could be different in different language versions
		/// </summary>
		/// <param name="familyDocument"></param>
		/// <returns></returns>
		private View getView(Document familyDocument)
		{
			// Scans every view and returns the first whose name is one of the three reference
			// level names. Templates and views other than floor plans are skipped unless named
			// "Ref.-Ebene", and the result is null when no view matches. Each call rescans all
			// views, and createAnschluss calls it once per connector.
			View view = null;

			var views = new List<Element>();
			var collector = new FilteredElementCollector(familyDocument);
			views.AddRange(collector.OfClass(typeof(View)).ToElements());

			foreach (var curView in views)
			{
				//Avoid templates or not applicable views, a view named "Ref.-Ebene" is always accepted
				View curLocalView = curView as View;
				if ((curLocalView.IsTemplate || curLocalView.ViewType != ViewType.FloorPlan) && curView.Name != "Ref.-Ebene")
					continue;

				//Filter for a specific floor plan
				if (curView.Name == "Ref. Level" || curView.Name == "Referenzebene" || curView.Name == "Ref.-Ebene")
				{
					view = curView as View;
					break;
				}
			}

			return view;
		}

		/// <summary>
		/// Runs during failure processing of the commit it is attached around in getFamily. It
		/// deletes only LostAcisObjectsOnImport warnings and leaves every other failure to Revit's
		/// normal handling.
		/// </summary>
		private void handleWarningEvents(Object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
		{
			FailuresAccessor fa = e.GetFailuresAccessor();

			IList<FailureMessageAccessor> failures = fa.GetFailureMessages();
			foreach (FailureMessageAccessor f in failures)
			{
				FailureDefinitionId id = f.GetFailureDefinitionId();
				if (id == BuiltInFailures.ImportFailures.LostAcisObjectsOnImport)
					fa.DeleteWarning(f);
			}
		}

		/// <summary>
		/// Creates one connector in its own transaction. The origin and axes are converted from
		/// millimetres to feet, and a cylinder of 1 mm radius and 1 mm depth is extruded on the
		/// connector plane. The connector is placed on the planar cap facing along the connector
		/// normal, then turned to match the connector axes. Returns the connector or null;
		/// normalVector, connectorOrigin and iConnectorId are set only when the method reaches its
		/// end.
		/// </summary>
		private ConnectorElement createAnschluss(AnschlussEntity curAnschluss, Document familyDocument, FamilyItemFactory factory, Autodesk.Revit.Creation.Application app, ref int iErrorCounter, ref XYZ normalVector, ref XYZ connectorOrigin, ref int iConnectorId,
			ModelEntity model, bool bOnlyConnector)
		{
			ConnectorElement cE = null;

			using (var t = TransactionManager.getTransaction(familyDocument, "Anschluss einfuegen", true))
			{
				//Convert to feed
				XYZ punkt = new XYZ(
					Utils.MMtoFT(curAnschluss.ursprung.X),
					Utils.MMtoFT(curAnschluss.ursprung.Y),
					Utils.MMtoFT(curAnschluss.ursprung.Z)
				);

				// Converting the axes to feet only rescales them; they are normalized below, so
				// only their directions matter.
				XYZ xAchse = new XYZ(
					Utils.MMtoFT(curAnschluss.xAchse.X),
					Utils.MMtoFT(curAnschluss.xAchse.Y),
					Utils.MMtoFT(curAnschluss.xAchse.Z)
				);

				XYZ yAchse = new XYZ(
					Utils.MMtoFT(curAnschluss.yAchse.X),
					Utils.MMtoFT(curAnschluss.yAchse.Y),
					Utils.MMtoFT(curAnschluss.yAchse.Z)
				);

				// The normal is taken before normalizing, since scaling does not change its
				// direction. Plane.CreateByOriginAndBasis expects unit basis vectors, so all three
				// are normalized.
				XYZ zAchse = xAchse.CrossProduct(yAchse);
				xAchse = xAchse.Normalize();
				yAchse = yAchse.Normalize();
				zAchse = zAchse.Normalize();

				//Create plane object
				Plane plane = Plane.CreateByOriginAndBasis(punkt, xAchse, yAchse);
				SketchPlane sketchPlane = SketchPlane.Create(familyDocument, plane);

				//create anschluss ellipsoid
				Autodesk.Revit.DB.Arc c = Arc.Create(plane, Utils.MMtoFT(1), 0, 2 * Math.PI);

				CurveArray loop = app.NewCurveArray();
				loop.Append(c);
				CurveArrArray curveArrArray = app.NewCurveArrArray();
				curveArrArray.Append(loop);

				Extrusion extrusion = factory.NewExtrusion(true, curveArrArray, sketchPlane, Utils.MMtoFT(1));

				// The same two turns as the imported geometry in getFamily, so the extrusion stays
				// with it.
				if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
				{
					//rotate around x axis
					extrusion?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI / 2);
					//rotate around z axis
					extrusion?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2);
				}

				// ComputeReferences is set so the face references taken below can be used to host
				// the connector.
				Autodesk.Revit.DB.Options options = familyDocument.Application.Create.NewGeometryOptions();
				options.View = getView(familyDocument);
				options.ComputeReferences = true;

				PlanarFace face = null;
				GeometryElement geo = extrusion?.get_Geometry(options);
				foreach (GeometryObject curObject in geo)
				{
					Solid solid = curObject as Solid;
					if (solid == null)
					{
						continue;
					}

					foreach (Face curFace in solid.Faces)
					{
						if (!(curFace is PlanarFace))
						{
							continue;
						}

						//Check for the orientation
						PlanarFace curPlanarFace = curFace as PlanarFace;
						// Of the extrusion's faces, only the two end caps are planar. A face whose
						// normal is more than 90° from zAchse is skipped, so before any turn the
						// cap facing along the connector normal is chosen.
						if (curPlanarFace.FaceNormal.AngleTo(zAchse) > Math.PI / 2)
						{
							continue;
						}

						face = curPlanarFace;
						break;
					}

				}

				if (face != null)
				{
					cE = AnschlussFactory.createAnschluss(curAnschluss, familyDocument, face.Reference);

					// A failed factory call counts as an error unless the connector is a
					// fastening. The method then returns before the commit and before setting the
					// out values, so the caller keeps its nulls and a connector number of 0.
					if (cE == null)
					{
						//Zähle nur hoch, wenn der Anschluss nicht vom Typ Befestiguzng ist
						if (curAnschluss.rohrKanalElektro != AnschlussEntity.ERohrKanalElektro.eBefestigung)
							iErrorCounter++;

						return null;
					}

					// The connector's current orientation is compared with the axes of the
					// connector data. It is turned by the difference of the two absolute rotations
					// about global X, then Y, then Z through the origin, each turn made only when
					// non-zero. Example: rotationOverZAxis values of 1.5 and 0.5 give one turn of
					// 1.0 radian about Z.
					Transform systemTransform = cE.CoordinateSystem;

					//Jetzt noch drehen basierend auf den Achsen des Anschlusses
					Transform anschlussTransform = Transform.Identity;
					anschlussTransform.BasisX = curAnschluss.xAchse;
					anschlussTransform.BasisY = curAnschluss.yAchse;
					anschlussTransform.BasisZ = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse);

					anschlussTransform.BasisX = anschlussTransform.BasisX.Normalize();
					anschlussTransform.BasisY = anschlussTransform.BasisY.Normalize();
					anschlussTransform.BasisZ = anschlussTransform.BasisZ.Normalize();
					pelriVio.UtilsMirror.Revit.Transformations.Rotation anschlussRotation =
						pelriVio.UtilsMirror.Revit.Transformations.getAbsoluteRotation(anschlussTransform);
					pelriVio.UtilsMirror.Revit.Transformations.Rotation systemRotation =
						pelriVio.UtilsMirror.Revit.Transformations.getAbsoluteRotation(systemTransform);
					pelriVio.UtilsMirror.Revit.Transformations.Rotation finalRotation =
						new pelriVio.UtilsMirror.Revit.Transformations.Rotation();
					finalRotation.rotationOverXAxis =
						anschlussRotation.rotationOverXAxis - systemRotation.rotationOverXAxis;
					finalRotation.rotationOverYAxis =
						anschlussRotation.rotationOverYAxis - systemRotation.rotationOverYAxis;
					finalRotation.rotationOverZAxis =
						anschlussRotation.rotationOverZAxis - systemRotation.rotationOverZAxis;

					//rotate around x axis
					if (finalRotation.rotationOverXAxis != 0)
						cE?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), finalRotation.rotationOverXAxis);
					//rotate around y axis
					if (finalRotation.rotationOverYAxis != 0)
						cE?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisY), finalRotation.rotationOverYAxis);
					//rotate around z axis
					if (finalRotation.rotationOverZAxis != 0)
						cE?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), finalRotation.rotationOverZAxis);

					XYZ dif = cE.CoordinateSystem.BasisZ;

					//bildet die Norm das Passende Pendant
					dif = dif.Normalize();

					// wenn der Typ Luft Terminal ist - dann konfigureire die Felder "Anschlussart" "Strömungsrichtung" und "PartType Calculation"
					// Der Anschluss muss konfiguriert sein!
					if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL && bOnlyConnector)
					{
						Parameter paraConnectionType = cE.get_Parameter(BuiltInParameter.RBS_PIPE_CONNECTOR_TYPE_PARAM);
						Parameter paraFlowDirection = cE.get_Parameter(BuiltInParameter.RBS_FLOW_DIRECTION_PARAM);
						Parameter paraAirTerminalMepCal = cE.get_Parameter(BuiltInParameter.RBS_AD_CALCULATION_PARAM);
						paraAirTerminalMepCal.Set(1);

						if (model.sSupplyAirExtractAir == "supplyAir")
						{
							paraConnectionType?.Set((int)DuctSystemType.SupplyAir);
							paraFlowDirection?.Set((int)FlowDirectionType.In);
						}
						else if (model.sSupplyAirExtractAir == "extractAir")
						{ 
							paraConnectionType?.Set((int)DuctSystemType.ReturnAir);
							paraFlowDirection?.Set((int)FlowDirectionType.Out);
						}
						else
						{
							paraConnectionType?.Set((int)DuctSystemType.UndefinedSystemType);
							paraFlowDirection?.Set((int)FlowDirectionType.Bidirectional);
						}


					}

					// Committed only on this success path; the failing paths leave the transaction
					// uncommitted.
					t.commit(false);
				}
				else
				{
					// No planar cap was found: the failure is counted and no connector exists, but
					// the out values are still set below.
					iErrorCounter++;
				}

				// face is still null when no planar face was found: the normal stays null then; the
				// error counter has already been raised in the else branch above.
				normalVector = face?.FaceNormal;
				// The origin handed back is in feet, matching the face normal; the caller pairs
				// the two for connectors 1 and 2.
				connectorOrigin = punkt;
				iConnectorId = curAnschluss.switchPunktNummer; //nur um zu schauen, welcher anschluss ist es.
			}

			return cE;
		}

		/// <summary>
		/// Sets the visibility in the dependency of the Revit grid levels
		/// </summary>
		/// <param name="elementIdHighLevel"></param>
		/// <param name="elementIdMediumLevel"></param>
		/// <param name="elementIdLowLevel"></param>
		/// <param name="visibilityFineObject"></param>
		/// <param name="visibilityMediumObject"></param>
		/// <param name="visibilityCoarseObject"></param>
		/// <returns></returns>
		private bool getVisibility(
			ElementId elementIdHighLevel,
			ElementId elementIdMediumLevel,
			ElementId elementIdLowLevel,
			ref FamilyElementVisibility visibilityFineObject,
			ref FamilyElementVisibility visibilityMediumObject,
			ref FamilyElementVisibility visibilityCoarseObject
		)
		{
			// Decides, for each detail level, which of the present imports is shown. For every
			// combination of present imports, each of coarse, medium and fine shows exactly one of
			// them. With all three, low shows in coarse, medium in medium and high in fine. With
			// high and low, low shows in coarse and medium and high in fine. A single import shows
			// at all levels.
			bool bIsHighObject = elementIdHighLevel != null;
			bool bIsMediumObject = elementIdMediumLevel != null;
			bool bIsLowObject = elementIdLowLevel != null;

			bool bVisibleInCoarseHighLevel = true;
			bool bVisibleInMediumHighLevel = true;
			bool bVisibleInFineHighLevel = true;

			bool bVisibleInCoarseMediumLevel = true;
			bool bVisibleInMediumMediumLevel = true;
			bool bVisibleInFineMediumLevel = true;

			bool bVisibleInCoarseLowLevel = true;
			bool bVisibleInMediumLowLevel = true;
			bool bVisibleInFineLowLevel = true;

			// Nothing was imported, so the caller abandons the family.
			if (!bIsHighObject && !bIsMediumObject && !bIsLowObject)
			{
				return false;
			}

			if (!bIsHighObject && !bIsMediumObject && bIsLowObject)
			{
				//Hiermit können wir dann auch ein nur symbol haben
				bVisibleInCoarseLowLevel = true;
				bVisibleInMediumLowLevel = true;
				bVisibleInFineLowLevel = true;
			}
			else if (!bIsHighObject && bIsMediumObject && !bIsLowObject)
			{
				bVisibleInCoarseMediumLevel = true;
				bVisibleInMediumMediumLevel = true;
				bVisibleInFineMediumLevel = true;
				bVisibleInCoarseLowLevel = false;
				bVisibleInMediumLowLevel = false;
				bVisibleInFineLowLevel = false;
			}
			else if (!bIsHighObject && bIsMediumObject && bIsLowObject)
			{
				bVisibleInCoarseMediumLevel = false;
				bVisibleInMediumMediumLevel = true;
				bVisibleInFineMediumLevel = true;
				bVisibleInCoarseLowLevel = true;
				bVisibleInMediumLowLevel = false;
				bVisibleInFineLowLevel = false;
			}
			else if (bIsHighObject && !bIsMediumObject && !bIsLowObject)
			{
				bVisibleInCoarseHighLevel = true;
				bVisibleInMediumHighLevel = true;
				bVisibleInFineHighLevel = true;
			}

			else if (bIsHighObject && !bIsMediumObject && bIsLowObject)
			{
				bVisibleInCoarseHighLevel = false;
				bVisibleInMediumHighLevel = false;
				bVisibleInFineHighLevel = true;
				bVisibleInCoarseLowLevel = true;
				bVisibleInMediumLowLevel = true;
				bVisibleInFineLowLevel = false;
			}
			else if (bIsHighObject && bIsMediumObject && !bIsLowObject)
			{
				bVisibleInCoarseHighLevel = false;
				bVisibleInMediumHighLevel = false;
				bVisibleInFineHighLevel = true;
				bVisibleInCoarseMediumLevel = true;
				bVisibleInMediumMediumLevel = true;
				bVisibleInFineMediumLevel = false;
			}
			else if (bIsHighObject && bIsMediumObject && bIsLowObject)
			{
				bVisibleInCoarseHighLevel = false;
				bVisibleInMediumHighLevel = false;
				bVisibleInFineHighLevel = true;
				bVisibleInCoarseMediumLevel = false;
				bVisibleInMediumMediumLevel = true;
				bVisibleInFineMediumLevel = false;
				bVisibleInCoarseLowLevel = true;
				bVisibleInMediumLowLevel = false;
				bVisibleInFineLowLevel = false;
			}

			// Flags are written only to objects whose import exists; the objects for absent levels
			// are left as constructed and are never applied by the caller.
			if (bIsHighObject)
			{
				visibilityFineObject.IsShownInCoarse = bVisibleInCoarseHighLevel;
				visibilityFineObject.IsShownInMedium = bVisibleInMediumHighLevel;
				visibilityFineObject.IsShownInFine = bVisibleInFineHighLevel;
			}

			if (bIsMediumObject)
			{
				visibilityMediumObject.IsShownInCoarse = bVisibleInCoarseMediumLevel;
				visibilityMediumObject.IsShownInMedium = bVisibleInMediumMediumLevel;
				visibilityMediumObject.IsShownInFine = bVisibleInFineMediumLevel;
			}

			if (bIsLowObject)
			{
				visibilityCoarseObject.IsShownInCoarse = bVisibleInCoarseLowLevel;
				visibilityCoarseObject.IsShownInMedium = bVisibleInMediumLowLevel;
				visibilityCoarseObject.IsShownInFine = bVisibleInFineLowLevel;
			}

			return true;
		}

		/// <summary>
		/// Imports one DWG at the origin in millimetres, oriented to the given view, into the
		/// family document within the caller's transaction. elementId is null when the path is
		/// empty, when Import reports failure or when it throws. A bad file therefore leaves that
		/// detail level absent rather than stopping the other imports.
		/// </summary>
		private void tryToImport(out ElementId elementId, string sDwgPath, Document familyDocument, View view)
		{
			elementId = null;

			DWGImportOptions options = new DWGImportOptions
			{
				Placement = ImportPlacement.Origin,
				OrientToView = true,
				Unit = ImportUnit.Millimeter
			};

			try
			{
				if (!string.IsNullOrEmpty(sDwgPath))
				{
					if (!familyDocument.Import(sDwgPath, options, view, out elementId))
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
		/// Relevant bis der ur Templatzugriff fehlt, da der Zugriff via ProductID zu ungenau ist
		/// </summary>
		/// <param name="revitFamilyCategory"></param>
		/// <returns></returns>
		private string getTemplateFilePrefixByRevitFamilyCategory(ModelEntity.RevitFamilyCategories revitFamilyCategory)
		{
			//figure out which mech geometry template we need
			if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
				return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.AIR_TERMINAL);
			
			else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY)
				return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.DUCT_ACCESSORY);
			
			else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE)
				return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.DUCT_ACCESSORY_KLAPPE);
			
			else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.PIPE_ACCESSORY)
				return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.PIPE_ACCESSORY);
			
			else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.PLUMBING_FIXTURE)
				return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.PLUMBING_FIXTURE);
			
			else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT)
				return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT);
			
			else if (revitFamilyCategory ==
					 ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
				return FamilyTemplateLoader.getFileNamePrefix(
					FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED);
			
			else if (revitFamilyCategory ==
					 ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM)
				return FamilyTemplateLoader.getFileNamePrefix(
					FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED);
			
			else return ""; //Standard Template
		}

	}
}
