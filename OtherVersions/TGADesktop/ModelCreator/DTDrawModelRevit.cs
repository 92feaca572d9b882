/*
 * Places a product family in the active Revit model from a request node, and also builds that node
 * from data fetched from a web portal. drawModel parses the node into a ModelEntity and obtains a
 * family symbol: it creates one, finds an already loaded family, or loads an .rfa file. It then
 * lets the user place the symbol, or replace a picked accessory with it. Its local PostFunction
 * writes parameters and storage data and places attached parts, either at the end of the call or
 * later as a placement callback. linWebCmd_export downloads the JSON and the drawing files, builds
 * the node and hands it to drawModel. The static addedInstances list is cleared by drawModel and
 * filled by OnDocumentChanged during placement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using TGADesktop.telreTor;
using Application = System.Windows.Application;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.Piping;
using Transform = Autodesk.Revit.DB.Transform;
using Autodesk.Revit.Creation;
using Autodesk.Revit.Exceptions;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using MessageBox = System.Windows.MessageBox;

namespace TGADesktop.ModelCreator
{
	/// <summary>
	/// Holds only static members; each call shares the static addedInstances list and the logger.
	/// </summary>
	class DTDrawModelRevit
	{
		/// <summary>
		/// This holds the specific Element IDs of the placed model.
		/// </summary>
		private static List<ElementId> addedInstances = new List<ElementId>();

		private static Logger LOGGER = Logger.getByEnum(Logger.ELogFile.eCsModelCreator);

		/// <summary>
		/// drawModel
		/// </summary>
		public static ProNode drawModel(UIApplication uiApp, ProNode proNode)
		{
			// Stays "Success" unless PostFunction replaces it or the asynchronous path sets
			// "AsyncStarted"; early exits return a fresh "Failure" node instead.
			var returnNode = new ProNode("Success");

			Autodesk.Revit.DB.Document revitDoc = uiApp.ActiveUIDocument.Document;

			ModelEntity model = new ModelEntity();
		
			// Set only when placement runs through CreateSimilarInterface; then PostFunction runs
			// later as a callback instead of at the end of this method.
			bool bCreateSimilarCalled = false;
			// The list is static and OnDocumentChanged appends to it, so ids left over from an
			// earlier call must be dropped first.
			addedInstances.Clear();

			// PostFunction's filter reads this symbol, so it must be assigned before any placement
			// can trigger the callback.
			FamilySymbol familySymbol = null;
			var insertedFamilyInstances = new List<FamilyInstance>();

			LOGGER.log(proNode.ToString(true));
			try
			{
				// Any parse error is shown to the user and ends the call with "Failure" before any
				// transaction is opened.
				model.readInViaProNode(proNode);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Corrupt data: " + ex.Message, "liNear - Error");
				return new ProNode("Failure");
			}

			ModelCreator modelCreator = new ModelCreator(uiApp);

			// An empty fullRfaPath means the symbol is produced by ModelCreator.getFamily;
			// otherwise it is looked up or loaded from file.
			bool bCreateNewFamilyInstance = string.IsNullOrEmpty(model.fullRfaPath);
			bool bCreateSharedParamsViaProNode = model.sharedParametersProNode != null;
			// Product data goes into extensible storage only when an article number is present.
			bool bCreateExtensibleStorageData = !string.IsNullOrEmpty(model.artikelnummer);

			using (TransactionGroup transGroup = new TransactionGroup(revitDoc, "Create Model"))
			{
				transGroup.Start();

				// World transforms of the main instances, captured in PostFunction and used as the
				// parent frame for attached parts.
				var mainObjectWorldTransforms = new Dictionary<FamilyInstance, Transform>();

				// Runs either synchronously below or as the placement callback; it receives the
				// candidate ids and builds the result node from them.
				void PostFunction(List<ElementId> cbElementIds)
				{
					returnNode = new ProNode("Success");

					using (var swsh = new ScopeWorker_SignalCmdHandler(uiApp, bCreateSimilarCalled, returnNode))
					{
						using (TransactionGroup transGroupPostprocessing = new TransactionGroup(uiApp.ActiveUIDocument.Document, "Create Model Postprocessing"))
						{
							transGroupPostprocessing.Start();

							// Keeps only family instances of the placed family, looked up also in
							// linked documents; any other added element, such as one of a
							// different family, is dropped.
							cbElementIds.RemoveAll(x =>
							{
								var fi = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(x) as FamilyInstance;
								if (fi == null)
								{
									return true;
								}

								return fi.Symbol.FamilyName != familySymbol.FamilyName;
							});

							// A replaced instance is among the ids already.
							insertedFamilyInstances.Clear();
							// Ids are resolved in the active document only; an instance without a
							// location aborts the step before the postprocessing group is
							// assimilated.
							foreach (var elId in cbElementIds)
							{
								var famInst = uiApp.ActiveUIDocument.Document.GetElement(elId) as FamilyInstance;
								if (famInst != null)
								{
									if (famInst.Location == null)
									{
										MessageBox.Show("Failure inserting the object.", "liNear - Error");
										return;
									}

									var totalTransform = famInst.GetTotalTransform();
									insertedFamilyInstances.Add(famInst);
									mainObjectWorldTransforms[famInst] = totalTransform;
								}
							}

							// When no matching instance remains there is nothing to write, and the
							// result stays a plain "Success" without element ids.
							if (cbElementIds.Count < 1)
							{
								return;
							}

							// One transaction covers the data writes for every inserted instance
							// and the creation of all their attached parts.
							using (var trans = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Create Model Postprocessing", true))
							{
								foreach (var famInst in insertedFamilyInstances)
								{
									// Identity is the fallback when no transform was recorded for
									// this instance.
									var trafoF = Autodesk.Revit.DB.Transform.Identity;
									if (mainObjectWorldTransforms.ContainsKey(famInst))
									{
										trafoF = mainObjectWorldTransforms[famInst];
									}

									// dontWriteLinParameters suppresses the four manufacturer,
									// article and description parameters.
									if (!model.dontWriteLinParameters)
									{
										addSharedParameters(uiApp, famInst, model);
									}
									if (bCreateSharedParamsViaProNode)
									{
										// For air terminals, the airflow parameter is written
										// alone and associated first; a blank custom name falls
										// back to LIN_VE_AIRFLOWRATE. The full write follows.
										if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
										{
											var AirFlowParameterName = model.customAirFlowParameterName;
											if (string.IsNullOrWhiteSpace(AirFlowParameterName))
											{
												AirFlowParameterName = "LIN_VE_AIRFLOWRATE";
											}
											SharedParametersManager.getInstance(uiApp)
												.writeParamsViaProNode(model.sharedParametersProNode, famInst, model.dontWriteLinParameters, new List<string> { AirFlowParameterName });
											Utils.associateAirFlowParam(uiApp, famInst, AirFlowParameterName);
										}
										SharedParametersManager.getInstance(uiApp)
											.writeParamsViaProNode(model.sharedParametersProNode, famInst, model.dontWriteLinParameters);
									}
									if (bCreateExtensibleStorageData)
									{
										// Passing proNode lets the request's Accessories child be
										// stored with the main instance.
										addExtensibleStorageData(uiApp.ActiveUIDocument.Document, famInst, model, proNode);
									}

									// Every extra key/value pair from the model is appended to the
									// instance's extensible storage.
									foreach (var pair in model.extendedData)
									{
										ExtensibleStorageManager.appendToElement(uiApp.ActiveUIDocument.Document, famInst.Id, pair.Key, pair.Value);
									}
									if (model.proNodeEed != null)
									{
										EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, famInst, model.proNodeEed);
									}

									// Each attached part is placed at the origin and then moved.
									// Its translation is applied in the parent's local frame via
									// trafoF.Multiply(trafoR); with the parent rotated 90 degrees
									// about Z, an offset along local X ends up along world Y.
									foreach (var curModel in model.anbauteile)
									{
										var curFamily = modelCreator.getFamily(curModel, uiApp.ActiveUIDocument.Document);
										if (curFamily != null)
										{
											// attachTranslation is given in millimetres and
											// converted per axis to feet, the internal unit of the
											// document.
											var trafoR = Autodesk.Revit.DB.Transform.CreateTranslation(new XYZ(Utils.MMtoFT(curModel.attachTranslation.X),
												Utils.MMtoFT(curModel.attachTranslation.Y), Utils.MMtoFT(curModel.attachTranslation.Z)));
											var total = trafoF.Multiply(trafoR);

											FamilyInstance childInstance = null;
											try
											{
												// An inactive symbol must be activated before
												// NewFamilyInstance can use it, and regenerating
												// gives the setters an up-to-date instance.
												curFamily.Activate();
												childInstance = uiApp.ActiveUIDocument.Document.Create.NewFamilyInstance(new XYZ(0, 0, 0), curFamily, StructuralType.NonStructural);
												uiApp.ActiveUIDocument.Document.Regenerate();

												var curAbsPos = total.getAbsolutePosition();
												var curAbsRot = total.getAbsoluteRotation();

												childInstance.setAbsolutePosition(curAbsPos, uiApp.ActiveUIDocument.Document);
												childInstance.setAbsoluteRotation(curAbsRot, uiApp.ActiveUIDocument.Document);
												
											}
											catch (Exception e)
											{
											}

											// A failed placement leaves childInstance null, so no
											// data is written for that part and the loop continues
											// with the next one.
											if (childInstance != null)
											{
												if (!model.dontWriteLinParameters)
												{
													addSharedParameters(uiApp, childInstance, curModel);
												}
												if (!string.IsNullOrEmpty(curModel.artikelnummer))
												{
													// Attached parts get storage data without the
													// request node, so no Accessories child is copied
													// onto them.
													addExtensibleStorageData(uiApp.ActiveUIDocument.Document, childInstance, curModel);
												}
												if (curModel.proNodeEed != null)
												{
													EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, childInstance, curModel.proNodeEed);
												}
											}
										}
									}

									// Each main instance adds one elementId attribute holding its
									// UniqueId; the ?. leaves the value null when the element
									// cannot be found.
									var newId = new ProNodeAttr("elementId");
									newId.setValue(uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(famInst.Id)?.UniqueId);
									returnNode.addAttr(newId);
								}

								trans.commit(false);
							}

							// Air terminals get the airflow parameter written once more in a
							// separate transaction, after the main postprocessing transaction has
							// committed.
							if (model.sharedParametersProNode != null && model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
							{
								using (var trans = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Write parameters", true))
								{
									var AirFlowParameterName = model.customAirFlowParameterName;
									if (string.IsNullOrWhiteSpace(AirFlowParameterName))
									{
										AirFlowParameterName = "LIN_VE_AIRFLOWRATE";
									}
									foreach (var famInst in insertedFamilyInstances)
									{
										SharedParametersManager.getInstance(uiApp).writeParamsViaProNode(model.sharedParametersProNode, famInst, model.dontWriteLinParameters, new List<string> { AirFlowParameterName });
									}

									trans.commit(false);
								}
							}

							// Merges all postprocessing transactions into one undo step.
							transGroupPostprocessing.Assimilate();
						}
					}
				}

				// This transaction covers symbol loading, family registration and either placement
				// or replacement.
				using (var trans = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Create Model", true))
				{
				
					if (bCreateNewFamilyInstance)
					{
						familySymbol = modelCreator.getFamily(model, revitDoc);
						if (familySymbol == null)
						{
							return new ProNode("Failure");
						}
					}
					else
					{
						// A family already loaded under rfaName is reused when it has a type named
						// rfaType, which avoids reloading the file.
						if (!string.IsNullOrEmpty(model.rfaName))
						{
							var collector = new FilteredElementCollector(revitDoc);
							var existingFamily = collector.OfClass(typeof(Family)).OfType<Family>().Where(f => f.Name == model.rfaName).FirstOrDefault();
							if (existingFamily != null)
							{
								familySymbol = existingFamily.GetFamilySymbolIds().Select(id => revitDoc.GetElement(id)).OfType<FamilySymbol>()
									.Where(fs => fs.Name == model.rfaType).FirstOrDefault();
							}
						}

						if (familySymbol == null && !string.IsNullOrWhiteSpace(model.fullRfaPath) )
						{
							// Tries up to two paths: pass 0 runs only when
							// rfaFindFamilyForRunningInstance is set and uses a subfolder named
							// after the running version number. For example, Fam\Valve.rfa becomes
							// Fam\<VersionNumber>\Valve.rfa. Pass 1 uses the path as given.
							for (int loadIns = 0; loadIns < 2; loadIns++)
							{
								if (loadIns != 0 || model.rfaFindFamilyForRunningInstance)
								{
									string rfaFullPath = null;
									switch (loadIns)
									{
										case 0:
										{
											var currentRevitVersion = uiApp.Application.VersionNumber;
											var familiesFolder = Path.GetDirectoryName(model.fullRfaPath);
											var familyFileName = Path.GetFileName(model.fullRfaPath);
											rfaFullPath = Path.Combine(familiesFolder, currentRevitVersion, familyFileName);
											break;
										}
										case 1:
											rfaFullPath = model.fullRfaPath;
											break;
									}

									if (File.Exists(rfaFullPath))
									{
										try
										{
											var famLoadOptions = new FamilyLoadOptions(true, false);
											// A load error is logged and the loop moves on to the
											// next path.
											uiApp.ActiveUIDocument.Document.LoadFamilySymbol(rfaFullPath, model.rfaType, famLoadOptions, out familySymbol);

											uiApp.ActiveUIDocument.Document.Regenerate();
											if (familySymbol != null)
											{
												// Stops at the first path that yields a symbol.
												break; // else the next path is tried
											}
										}
										catch (Exception e)
										{
											LOGGER.log($"ERROR: Cannot load family \"{rfaFullPath}\" with type \"{model.rfaType}\"");
											LOGGER.log(e.Message);
											LOGGER.log(e.StackTrace);
										}
									}
									else
									{
										LOGGER.log($"WARNING: Cannot load family \"{rfaFullPath}\" with type \"{model.rfaType}\". File does not exist.");
									}
								}
							}
						}

						// Both lookup and file loading failed, so the user is told and nothing is
						// placed.
						if (familySymbol == null)
						{
							MessageBox.Show("Family Symbol could not be loaded.", "liNear - Error");
							return new ProNode("Failure");
						}
					}


					// Registers the family name under each of the five block name maps with the
					// model's matching name; these five calls can be reordered independently.
					RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_HZ, familySymbol.FamilyName, model.tecInsNameHz);
					RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_TW, familySymbol.FamilyName, model.tecInsNameTw);
					RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_AW, familySymbol.FamilyName, model.tecInsNameAw);
					RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_LU, familySymbol.FamilyName, model.tecInsNameLu);
					RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_GS, familySymbol.FamilyName, model.tecInsNameGs);


					// Without replace the user places the symbol interactively; with replace, an
					// existing accessory is swapped.
					if (!model.replace)
					{
						using (var stopper = new LinTransactionInterruptor(uiApp.ActiveUIDocument.Document))
						{
							// With this interface, placement is asynchronous and PostFunction runs
							// as its completion callback.
							if (CreateSimilarInterface.Exists_PlaceInstance())
							{
								bCreateSimilarCalled = true;
								CreateSimilarInterface.PlaceInstance(uiApp, familySymbol, true, x => { }, PostFunction);
							}
							else
							{
								// Otherwise the handler collects ids of added elements into
								// addedInstances while the user places instances.
								EventHandler<DocumentChangedEventArgs> handler = OnDocumentChanged;
								uiApp.Application.DocumentChanged += handler;

								int count = 0;
								bool success = false;
								try
								{
									// Retries up to 25 times with 200 ms pauses on
									// InvalidOperationException, so it gives up after about 5
									// seconds. A user cancel counts as success because ending
									// placement is the normal way out of the prompt.
									while (!success && count < 25)
									{
										try
										{
											uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(familySymbol);
											success = true;
										}
										catch (Autodesk.Revit.Exceptions.OperationCanceledException)
										{
											success = true;
										}
										catch (Autodesk.Revit.Exceptions.InvalidOperationException)
										{
											Thread.Sleep(200);
											count++;
										}
									}
								}
								finally
								{
									// Always unsubscribed, so later document changes cannot add
									// ids to the shared list.
									uiApp.Application.DocumentChanged -= handler;
								}
								if (!success)
								{
									MessageBox.Show("Failure inserting the object.", "liNear - Error");
									return new ProNode("Failure");
								}
							}
						}
					}
				else
				{
					// Only an empty replaceIds triggers picking; otherwise nothing is inserted
					// here and PostFunction gets an empty list.
					if (model.replaceIds.Count == 0)
					{
						Reference pickedRef = null;
						try
						{
							pickedRef = uiApp.ActiveUIDocument.Selection.PickObject(ObjectType.Element);
						}
						catch (Autodesk.Revit.Exceptions.OperationCanceledException)
						{
						}
						// A cancelled pick leaves pickedRef null and ends the call with "Failure".
						if (pickedRef == null)
						{
							return new ProNode("Failure");
						}

						FamilyInstance selectedFamilyInstance = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(pickedRef.ElementId) as FamilyInstance;
						if (selectedFamilyInstance == null)
						{
							MessageBox.Show("Selected element is invalid.", "liNear - Error");
							return new ProNode("Failure");
						}

						FamilyInstance newFamilyInstance = null;
						try
						{
							// rollbackOnFailure is attached only around the replacement. The
							// commit happens inside that scope so its failures are processed while
							// the handler is active, and ScopeCleaner detaches it even when an
							// exception is thrown.
							using (new ScopeCleaner(() =>
							{
								ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -= rollbackOnFailure;
							}))
							{
								ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing += rollbackOnFailure;
								newFamilyInstance = PipingUtils.replacePipeOrDuctAccessory(selectedFamilyInstance, familySymbol, uiApp.ActiveUIDocument);
								trans.forceCommitAndRestart();
							}
						}
						catch (PipingUtils.NoOpposingConnectorsException noOppEx)
						{
							MessageBox.Show(noOppEx.Message, "liNear");
							// Marks the whole group to be rolled back so nothing from this call
							// remains.
							trans.rollbackGroupWhenFinished();
							return new ProNode("Failure");
						}
						catch(Exception ex)
						{
							trans.rollbackGroupWhenFinished();
							return new ProNode("Failure");
						}

						// A null result only shows a message; the call still continues to
						// PostFunction with no replacement id.
						if (newFamilyInstance != null)
						{
							insertedFamilyInstances.Add(newFamilyInstance);
						}
						else
						{
							MessageBox.Show("Error replacing selected element.", "liNear - Error");
						}	
					}
				}

				trans.commit(false);
				}

				// Synchronous case: the replacement instance's id is added to the ids collected by
				// OnDocumentChanged before postprocessing.
				if (!bCreateSimilarCalled)
				{
					foreach (var insertedInstance in insertedFamilyInstances)
					{
						if (insertedInstance != null)
						{
							addedInstances.Add(insertedInstance.Id);
						}
					}
					PostFunction(addedInstances);
				}
				else
				{
					// The caller gets "AsyncStarted" because the result is produced later by the
					// callback.
					returnNode = new ProNode("AsyncStarted");
				}

				// Merges the main transaction and any synchronous postprocessing into one undo
				// step.
				transGroup.Assimilate();
			}


			return returnNode;
		}

		/// <summary>
		/// Turns a portal configuration into a request node: the first dwg entry fills the root
		/// node and each later one becomes a DtAnbauteilData child. The other fields are added to
		/// whichever node is current. Any exception ends in an empty ProNode.
		/// </summary>
		public static ProNode linWebCmd_export(UIApplication uiApp, ProNode proNode)
		{
			var jsonReader = getJsonData(proNode);

			try
			{
				jsonReader.Read();
				// Positions the reader inside the configuration element before the scan starts.
				jsonReader.ReadToDescendant("configuration");

				var rootNode = new ProNode("root");
				int itemCount = 0;
				string dwgPath = "";
				string x = "";
				string y = "";
				string z = "";
				string hstName = null;
				string artikelnummer = null;
				string kurztext = null;
				string langtext = null;

				var currentNode = rootNode;

				while (jsonReader.Read())
				{
					// End elements carry no data at this level.
					if (jsonReader.NodeType == XmlNodeType.EndElement)
					{
						continue;
					}

					if (jsonReader.Name == "dwg")
					{
						itemCount++;

						// Which node receives the following fields depends on how many dwg entries
						// have been seen so far.
						if (itemCount > 1)
						{
							currentNode = new ProNode("DtAnbauteilData");
							rootNode.addChild(currentNode);
						}
						else
						{
							currentNode = rootNode;
						}

						jsonReader.Read();

						//Download the file first:
						dwgPath = jsonReader.Value;
						// The last three URL segments form the local path, e.g. ".../a/b/file.dwg"
						// becomes <temp>\linWebCmd\a\b\file.dwg.
						var split = dwgPath.Split('/');
						var baseDirectory = Path.GetTempPath() + @"linWebCmd\";
						var localDirectory = baseDirectory + split[split.Length - 3] + @"\" + split[split.Length - 2] + @"\";
						var localFileName = localDirectory + split[split.Length - 1];
						// Rejects segments that would resolve outside the base folder, such as
						// "..". The exception lands in the outer catch and yields an empty node.
						if (!isInsideFolder(localDirectory, baseDirectory) || !isInsideFolder(localFileName, baseDirectory))
						{
							throw new InvalidDataException("Invalid download path: " + dwgPath);
						}
						Directory.CreateDirectory(localDirectory);
						// An already downloaded file is reused rather than downloaded again.
						if (!File.Exists(localFileName))
						{
							var client = new WebClient();
							client.DownloadFile(dwgPath, localFileName);
						}

						var addAttr = new ProNodeAttr("FullDwgPath");
						addAttr.m_values.Add(localFileName);
						currentNode.addAttr(addAttr);
						addAttr = new ProNodeAttr("DwgBaseName");
						addAttr.m_values.Add(split[split.Length - 1]);
						currentNode.addAttr(addAttr);



					}
					else if (jsonReader.Name == "position")
					{
						// The fixed number of Read calls expects x, y and z in this order, each
						// inside its own element.
						jsonReader.Read();
						jsonReader.Read();
						x = jsonReader.Value;
						jsonReader.Read();
						jsonReader.Read();
						jsonReader.Read();
						y = jsonReader.Value;
						jsonReader.Read();
						jsonReader.Read();
						jsonReader.Read();
						z = jsonReader.Value;

						var addAttr = new ProNodeAttr("AttachTranslation");
						addAttr.m_values.Add(x);
						addAttr.m_values.Add(y);
						addAttr.m_values.Add(z);
						currentNode.addAttr(addAttr);


					}
					else if (jsonReader.Name == "vendor")
					{
						jsonReader.Read();
						var value = jsonReader.Value;
					}
					else if (jsonReader.Name == "vendorName")
					{
						jsonReader.Read();
						hstName = jsonReader.Value;
						var addAttr = new ProNodeAttr("HstName");
						addAttr.m_values.Add(hstName);
						currentNode.addAttr(addAttr);
					}
					else if (jsonReader.Name == "artNr")
					{
						jsonReader.Read();
						artikelnummer = jsonReader.Value;

						var addAttr = new ProNodeAttr("Artikelnummer");
						addAttr.m_values.Add(artikelnummer);
						currentNode.addAttr(addAttr);
					}
					else if (jsonReader.Name == "shortText")
					{
						jsonReader.Read();
						kurztext = jsonReader.Value;

						// "&r&n" is the marker getJsonData puts in place of escaped newlines; it
						// is turned into CRLF here, and escaped quotes are unescaped.
						kurztext = kurztext.Replace("&r&n", "\r\n");
						kurztext = kurztext.Replace("\\\"", "\"");

						var addAttr = new ProNodeAttr("Kurztext");
						addAttr.m_values.Add(kurztext);
						currentNode.addAttr(addAttr);
					}
					else if (jsonReader.Name == "longText")
					{
						jsonReader.Read();
						langtext = jsonReader.Value;

						langtext = langtext.Replace("&r&n", "\r\n");
						langtext = langtext.Replace("\\\"", "\"");

						var addAttr = new ProNodeAttr("Langtext");
						addAttr.m_values.Add(langtext);
						currentNode.addAttr(addAttr);
					}
					else if (jsonReader.Name == "connectors")
					{
						// Each item becomes an "Anschluss" child; inside it, element names become
						// attribute names and their text becomes the attribute value.
						ProNode proNodeConnector = null;
						string currentTag = null;
						string currentValue = "";

						while (jsonReader.Read())
						{
							if (jsonReader.NodeType == XmlNodeType.EndElement && jsonReader.Name == "connectors")
							{
								break;
							}

							else if (jsonReader.NodeType == XmlNodeType.Element && jsonReader.Name == "item")
							{
								proNodeConnector = new ProNode("Anschluss");
							}
							else if (jsonReader.NodeType == XmlNodeType.EndElement && jsonReader.Name == "item")
							{
								currentNode.addChild(proNodeConnector);
								proNodeConnector = null;
							}
							else if (jsonReader.NodeType == XmlNodeType.Element)
							{
								currentTag = jsonReader.Name;
							}
							else if (jsonReader.NodeType == XmlNodeType.Text)
							{
								currentValue += jsonReader.Value.Replace("\\\"", "\"");
							}
							else if (jsonReader.NodeType == XmlNodeType.EndElement)
							{
								// Only pairs with a non-empty name and value are stored, and both
								// are reset after every end element.
								if (!string.IsNullOrEmpty(currentTag) && !string.IsNullOrEmpty(currentValue))
								{
									var addAttr = new ProNodeAttr(currentTag);
									addAttr.setValueRaw(currentValue);
									proNodeConnector.addAttr(addAttr);
								}
								currentTag = null;
								currentValue = null;
							}
						}
					}
				}
				// The assembled tree is processed exactly like a normal request.
				return drawModel(uiApp, rootNode);
			}
			catch (Exception ex)
			{
			}

			return new ProNode("");
		}

		/// <summary>
		/// Adding the trailing separator keeps a sibling such as "linWebCmdX" from matching
		/// "linWebCmd". The comparison ignores case.
		/// </summary>
		private static bool isInsideFolder(string path, string folder)
		{
			var fullFolder = Path.GetFullPath(folder);
			if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullFolder += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns an empty node without touching the model.
		/// </summary>
		public static ProNode linWebCmd_annotate(UIApplication uiApp, ProNode proNode)
		{
			return new ProNode("");
		}

		/// <summary>
		/// Returns an empty node without touching the model.
		/// </summary>
		public static ProNode linWebCmd_collect(UIApplication uiApp, ProNode proNode)
		{
			return new ProNode("");
		}

		/// <summary>
		/// Appends the ids of added elements to addedInstances. Once at least one id is present, it
		/// posts the same message twice to the main application window when a handle exists.
		/// </summary>
		private static void OnDocumentChanged(Object sender, DocumentChangedEventArgs e)
		{
			addedInstances.AddRange(e.GetAddedElementIds());

			if (addedInstances.Count >= 1)
			{
				var windowHandle = Autodesk.Windows.ComponentManager.ApplicationWindow;
				if (windowHandle != IntPtr.Zero)
				{
					WindowsMessaging.PostWindowsMessage(windowHandle.ToInt32(), 256, 27, 0);
					WindowsMessaging.PostWindowsMessage(windowHandle.ToInt32(), 256, 27, 0);
				}

			}
		}

		/// <summary>
		/// Fetches the configuration from cadPortalUrl + "/autocad/fetch/" + uuid and wraps it in a
		/// JSON reader. A missing attribute or any other exception returns null, which makes
		/// linWebCmd_export fail inside its try and return an empty node.
		/// </summary>
		private static XmlDictionaryReader getJsonData(ProNode proNode)
		{
			try
			{
				string uuid = proNode.getAttrByName("uuid").m_values[0] as string;
				string cadPortalUrl = proNode.getAttrByName("cadPortalUrl").m_values[0] as string;
				string url = cadPortalUrl + "/autocad/fetch/" + uuid;
				byte[] bytes = null;
				try
				{
						
					var client = new WebClient();
					bytes = client.DownloadData(url);

					string download = Encoding.Default.GetString(bytes);
					// Replaces the two-character escape \n with "&r&n" before parsing, so line
					// breaks reach linWebCmd_export as a marker it turns back into CRLF.
					download = download.Replace(@"\n", "&r&n");
					bytes = Encoding.Default.GetBytes(download);
					Logger.getByEnum(Logger.ELogFile.eCsModelCreatorWeb).log(Encoding.Default.GetString(bytes));
				}
				catch
				{
				}
				var quotas = new XmlDictionaryReaderQuotas();
				return JsonReaderWriterFactory.CreateJsonReader(bytes, quotas);
			}
			catch (Exception ex)
			{
				return null;
			}

		}

		/// <summary>
		/// addExtensibleStorageData
		/// </summary>
		private static void addExtensibleStorageData(Autodesk.Revit.DB.Document doc, FamilyInstance familyInstance,
			ModelEntity curModel, ProNode proNode = null)
		{
			// Serializes product fields, plus any Accessories child of the request, into one
			// ProductData node appended under the key "ProductData".
			var prodData = new ProNode("ProductData");
			prodData.addAttr(new ProNodeAttr("Artikelnummer", curModel.artikelnummer));
			prodData.addAttr(new ProNodeAttr("Kurztext", curModel.kurztextOneLineDashSeparated));
			prodData.addAttr(new ProNodeAttr("Langtext", curModel.langtext));
			prodData.addAttr(new ProNodeAttr("HstName", curModel.hstName));
			prodData.addAttr(new ProNodeAttr("Gewerk", curModel.gewerk));
			prodData.addAttr(new ProNodeAttr("Titel", curModel.titel));
			prodData.addAttr(new ProNodeAttr("KatalogKzl", curModel.katalogKzl));
			prodData.addAttr(new ProNodeAttr("MmdKzl", curModel.mmdKzl));

			if (proNode != null)
			{
				ProNode accessoriesNode = proNode.findChild("Accessories");
				if (accessoriesNode != null)
				{
					prodData.addChild(accessoriesNode);
				}
			}

			var prodDataString = prodData.ToString(false);
			
			ExtensibleStorageManager.appendToElement(doc, familyInstance.Id, "ProductData", prodDataString);
		}

		/// <summary>
		/// Entry for family documents; it writes the same four parameters as for instances.
		/// </summary>
		internal static void addSharedParameterInternalDefinitions(UIApplication uiApp, Autodesk.Revit.DB.Document familyDocument, ModelEntity model)
		{
			addSharedParametersInternal(uiApp, familyDocument, model);
		}

		private static void addSharedParameters(UIApplication uiApp, FamilyInstance familyInstance, ModelEntity model)
		{
			addSharedParametersInternal(uiApp, familyInstance, model);
		}

		/// <summary>
		/// Accepts a family instance or a family document. Anything else, including a project
		/// document, is ignored without writing.
		/// </summary>
		private static void addSharedParametersInternal(UIApplication uiApp, Object familyInstanceOrDocument, ModelEntity model)
		{
			WritingParamTransaction wpt = null;

			if (familyInstanceOrDocument is FamilyInstance)
			{
				wpt = SharedParametersManager.getInstance(uiApp).writeParameters(familyInstanceOrDocument as FamilyInstance);
			}
			else if (familyInstanceOrDocument is Autodesk.Revit.DB.Document && (familyInstanceOrDocument as Autodesk.Revit.DB.Document).IsFamilyDocument)
			{
				wpt = SharedParametersManager.getInstance(uiApp).writeParameters(familyInstanceOrDocument as Autodesk.Revit.DB.Document);
			}
			else
			{
				return;
			}

			// Writes the four product parameters as text and submits them together.
			wpt
				.addParamByEnum(SharedParamDefs.EParams.LIN_MANUFACTURER, model.hstName, EUnit.eUnitText)
				.addParamByEnum(SharedParamDefs.EParams.LIN_ARTICLE_NUMBER, model.artikelnummer, EUnit.eUnitText)
				.addParamByEnum(SharedParamDefs.EParams.LIN_SHORT_DESCRIPTION, model.kurztextOneLineDashSeparated, EUnit.eUnitText)
				.addParamByEnum(SharedParamDefs.EParams.LIN_LONG_DESCRIPTION, model.langtext, EUnit.eUnitText)
				.submit();
		}
		/// <summary>
		/// Deletes all warnings and then the failing elements of every failure. If any failure
		/// exists, it resolves them and asks for a rollback that is cleared afterwards; with no
		/// failures, processing continues normally.
		/// </summary>
		private static void rollbackOnFailure(object sender, FailuresProcessingEventArgs e)
		{
			var failuresAccessor = e.GetFailuresAccessor();
			failuresAccessor.DeleteAllWarnings();
			var failures = failuresAccessor.GetFailureMessages();

			bool removed = false;
			foreach (var f in failures)
			{
                failuresAccessor.DeleteElements(f.GetFailingElementIds().ToList());
				removed = true;
			}

			if (removed)
			{
				var options = failuresAccessor.GetFailureHandlingOptions();
				options.SetClearAfterRollback(true);
				failuresAccessor.SetFailureHandlingOptions(options);
				failuresAccessor.ResolveFailures(failures);
				e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
			}
			else
			{
				e.SetProcessingResult(FailureProcessingResult.Continue);
			}
		}
	}
}
