/*
 * Tests writing, mapping and purging shared parameters on the RevitHost test host. Helpers make a
 * room, a family document with one type, and a placed instance of that family.
 * SharedParametersManager writes either through a builder ended by submit or from ProNode
 * attributes. SharedParamsMapper saves mapping files and holds a project mapping that renames
 * parameters as they are written. SharedParamsPurger deletes internal definitions by name, by GUID
 * or by a per-definition flag, and the GUIDs of known parameters come from ParamNameMapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsPurger;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using RevitHost;
using TGADesktop.telreTor;
using Xunit;

namespace TGADesktop.Tests
{
	public class SharedParameterTests
	{
		/// <summary>
		/// Adds the room Office 101 by a host command and returns the last room collected.
		/// </summary>
		internal static Element Room(Host host)
		{
			host.Lines("ROOM Office 101");
			return new FilteredElementCollector(host.Document).OfClass(typeof(Autodesk.Revit.DB.Architecture.Room)).Last();
		}

		/// <summary>
		/// GUID the name mapper holds for a known parameter name, used to find the shared parameter
		/// on an element or family.
		/// </summary>
		internal static Guid GuidOf(string name) => ParamNameMapper.getInstance().getParamEntityByName(name).guid;

		/// <summary>
		/// Asserts that the text parses, so a malformed fixture fails where it is built.
		/// </summary>
		internal static ProNode Node(string text)
		{
			var node = new ProNode("");
			Assert.True(node.readFromString(text));
			return node;
		}

		/// <summary>A generic model family with one type, its document still open for editing.</summary>
		private static Document FamilyDocument(Host host)
		{
			// The path of a new empty temp file serves as the template, and the file is deleted
			// once the family document exists.
			string template = Path.GetTempFileName();
			Document familyDoc = host.Application.NewFamilyDocument(template);
			File.Delete(template);
			// Without a type the loaded family would have no symbol, and Instance places the first
			// one.
			using (var t = new Transaction(familyDoc, "Type"))
			{
				t.Start();
				familyDoc.FamilyManager.NewType("Standard");
				t.Commit();
			}
			return familyDoc;
		}

		private static FamilyInstance Instance(Host host)
		{
			Family family = FamilyDocument(host).LoadFamily(host.Document, null);
			var symbol = (FamilySymbol)host.Document.GetElement(family.GetFamilySymbolIds().First());
			using (var t = new Transaction(host.Document, "Place"))
			{
				t.Start();
				// Revit needs a symbol to be activated before an instance of it is placed, and
				// both steps run in one transaction.
				symbol.Activate();
				FamilyInstance instance = host.Document.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
				t.Commit();
				return instance;
			}
		}

		/// <summary>
		/// Reads the shared parameter file Revit currently points at.
		/// </summary>
		private static string SharedParameterFile(Host host) => File.ReadAllText(host.Application.SharedParametersFilename);

		[Fact]
		public void WriteParameters_ToAFamilyInstanceAndIntoAFamilyDocument()
		{
			using (Host host = HostRun.Start())
			{
				FamilyInstance instance = Instance(host);
				SharedParametersManager manager = SharedParametersManager.getInstance(host.UiApp);
				// The builder collects parameters and writes them on submit, which returns true
				// here. The enum entry is later found by its GUID and the named one by its name.
				Assert.True(manager.writeParameters(instance)
					.addParamByEnum(SharedParamDefs.EParams.LIN_MANUFACTURER, "ACME")
					.addParamByName("Custom_Note", "hello")
					.submit());
				Assert.Equal("ACME", instance.get_Parameter(GuidOf("LIN_MANUFACTURER")).AsString());
				Assert.Equal("hello", instance.LookupParameter("Custom_Note").AsString());
				// Revit had no shared parameter file: it is made where the shipped settings say.
				Assert.Equal(Path.Combine(Path.GetDirectoryName(SharedParametersManager.getRevitMainPath()), "Support", "liNear_SharedParameters.txt"), host.Application.SharedParametersFilename);
				// Each parameter gets a tab-separated PARAM row: GUID, name, data type TEXT and an
				// empty data category.
				Assert.Contains("PARAM\t" + GuidOf("LIN_MANUFACTURER") + "\tLIN_MANUFACTURER\tTEXT\t\t", SharedParameterFile(host));
				Assert.Contains("\tCustom_Note\tTEXT\t\t", SharedParameterFile(host));

				Document familyDoc = FamilyDocument(host);
				// In a family document the parameters become family parameters.
				Assert.True(manager.writeParameters(familyDoc).addParamByEnum(SharedParamDefs.EParams.LIN_LONG_DESCRIPTION, "long")
					.addParamByName("Custom_Series", "s", Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, pelriVio.UtilsMirror.General.Enums.EUnit.eUnitText, true)
					.addParamByEnum(SharedParamDefs.EParams.LIN_VE_AIRFLOWRATE, "100", pelriVio.UtilsMirror.General.Enums.EUnit.eUnitM3pH)
					.submit());
				// The enum-written parameter is an instance parameter, while Custom_Series,
				// written through the long overload, is a type parameter.
				Assert.True(familyDoc.FamilyManager.get_Parameter(GuidOf("LIN_LONG_DESCRIPTION")).IsInstance);
				Assert.False(familyDoc.FamilyManager.GetParameters().Single(p => p.Definition.Name == "Custom_Series").IsInstance);
				Assert.NotNull(familyDoc.FamilyManager.get_Parameter(GuidOf("LIN_VE_AIRFLOWRATE")));
			}
		}

		[Fact]
		public void WriteParameters_CopiesModelParametersOfAnotherElementAndSkipsOnesThatAreNotShared()
		{
			using (Host host = HostRun.Start())
			{
				Element room = Room(host);
				SharedParametersManager manager = SharedParametersManager.getInstance(host.UiApp);
				// The ProNode overload with an ElementId writes the node's parameter attributes
				// onto that element.
				Assert.True(manager.writeParamsViaProNode(Node("[A]\r\n" + MetadataTests.Param("LIN_MANUFACTURER", "ACME") + "[ENDE_A]"), room.Id));
				FamilyInstance instance = Instance(host);

				// Parameters taken from another element are added as well. The shared one arrives
				// with its value, while the built-in Comments is not written and submit still
				// returns true.
				Assert.True(manager.writeParameters(instance).addParam(room.LookupParameter("Comments")).addParam(room.get_Parameter(GuidOf("LIN_MANUFACTURER"))).submit());
				Assert.Equal("ACME", instance.get_Parameter(GuidOf("LIN_MANUFACTURER")).AsString());
				Assert.Null(instance.LookupParameter("Comments"));
			}
		}

		[Fact]
		public void WriteParamsViaProNode_SkipsLinParamsOrWritesOnlyTheNamedOnes_AndInternalDefinitions()
		{
			using (Host host = HostRun.Start())
			{
				FamilyInstance instance = Instance(host);
				ProNode node = Node("[Params]\r\n" + MetadataTests.Param("LIN_MANUFACTURER", "ACME") + MetadataTests.Param("Custom_Flow", "12") + MetadataTests.Param("Custom_Note", "n") + "[ENDE_Params]");
				SharedParametersManager manager = SharedParametersManager.getInstance(host.UiApp);

				// With the third argument true, LIN_ parameters are skipped and the others are
				// written.
				Assert.True(manager.writeParamsViaProNode(node, instance, true, null));
				Assert.Null(instance.get_Parameter(GuidOf("LIN_MANUFACTURER")));
				Assert.Equal("12", instance.LookupParameter("Custom_Flow").AsString());
				Assert.Equal("n", instance.LookupParameter("Custom_Note").AsString());

				// Inside a transaction of the project, as the model creator writes them.
				using (LinTransaction t = TransactionManager.getTransaction(host.Document, "Create Model Postprocessing"))
				{
					// With false and a name list, the named LIN_ parameter is written inside the
					// project's open transaction.
					Assert.True(manager.writeParamsViaProNode(node, instance, false, new List<string> { "LIN_MANUFACTURER" }));
					t.commit();
				}
				Assert.Equal("ACME", instance.get_Parameter(GuidOf("LIN_MANUFACTURER")).AsString());

				Document familyDoc = FamilyDocument(host);
				using (LinTransaction t = TransactionManager.getTransaction(familyDoc, "Family"))
				{
					// Each attribute becomes a shared family parameter, LIN_ ones included.
					Assert.True(manager.writeInternalDefinitionsViaProNode(node, familyDoc));
					t.commit();
				}
				// Ordinal order puts the names starting with uppercase C before LIN_MANUFACTURER.
				Assert.Equal(new[] { "Custom_Flow", "Custom_Note", "LIN_MANUFACTURER" },
					familyDoc.FamilyManager.GetParameters().Where(p => p.IsShared).Select(p => p.Definition.Name).OrderBy(n => n, StringComparer.Ordinal));
			}
		}

		[Fact]
		public void SharedParamsMapper_WritesAMappingFileAndReadsItBack_AndTheProjectMappingRenamesWrittenParameters()
		{
			using (Host host = HostRun.Start())
			{
				Element room = Room(host);
				SharedParamsMapper mapper = SharedParamsMapper.getInstance(host.UiApp, host.Document);
				// The single mapping renames LIN_MANUFACTURER of the LINEAR_COMMON group to
				// Hersteller in group Custom.
				var mapping = new MappingFile("", 1, MappingFile.EMappingSource.eUserStandardsFolder);
				mapping.setMappings(new List<SingleMapping> { new SingleMapping { originalGroup = SharedParamDefs.ParamGroups.LINEAR_COMMON, originalName = "LIN_MANUFACTURER", mappedGroup = "Custom", mappedName = "Hersteller" } });
				// createCopy writes the mapping as a .map file named by its ID. The file goes into
				// User-Standards/Shared Param Mappings, one level above the Revit main path, the
				// path rebuilt below.
				mapper.createCopy(mapping, "Office");
				string file = Path.Combine(SharedParametersManager.getRevitMainPath(), "..", "User-Standards", "Shared Param Mappings", mapping.ID + ".map");
				try
				{
					MappingFile read = mapper.AllMappingsForGui.Single(m => m.ID == mapping.ID);
					// The copy is listed under the name Office-1.
					Assert.Equal("Office-1", read.Name);
					Assert.Equal("Hersteller", read.getSingleMapping(SharedParamDefs.ParamGroups.LINEAR_COMMON, "LIN_MANUFACTURER").mappedName);
					// A parameter with no row in the mapping reports a default mapping.
					Assert.True(read.getSingleMapping(SharedParamDefs.ParamGroups.LINEAR_COMMON, "LIN_ARTICLE_NUMBER").IsDefault);

					// The file's text becomes the project mapping, which marks the listed mapping
					// active.
					mapper.setProjectMapping(File.ReadAllText(file));
					Assert.True(mapper.AllMappingsForGui.Single(m => m.ID == mapping.ID).IsActive);
					Assert.True(SharedParametersManager.getInstance(host.UiApp).writeParamsViaProNode(Node("[A]\r\n" + MetadataTests.Param("LIN_MANUFACTURER", "ACME") + "[ENDE_A]"), room.Id));
					// With the mapping active, a write of LIN_MANUFACTURER lands under the mapped
					// name, and the room has no parameter of the original name.
					Assert.Equal("ACME", room.LookupParameter("Hersteller").AsString());
					Assert.Null(room.LookupParameter("LIN_MANUFACTURER"));
					// The name mapper still knows the parameter under its original name.
					Assert.Equal("LIN_MANUFACTURER", ParamNameMapper.getInstance().getParamEntityByName("LIN_MANUFACTURER").sParamName);
				}
				finally
				{
					// Deleting the file keeps this mapping out of the lists of later runs.
					File.Delete(file);
				}
			}
		}

		[Fact]
		public void SharedParamsMapper_DropsAProjectMappingThatCannotBeReadWhole()
		{
			using (Host host = HostRun.Start())
			{
				Room(host);
				SharedParamsMapper mapper = SharedParamsMapper.getInstance(host.UiApp, host.Document);
				string id = Guid.NewGuid().ToString();
				// The same parameter mapped twice: the table cannot be read.
				string line = SharedParamDefs.ParamGroups.LINEAR_COMMON + "\tLIN_MANUFACTURER\tCustom\tHersteller\t0\r\n";
				// Mapping text has a [Metadata] block of key=value lines and a [Mappings] block of
				// tab-separated rows. Each row holds group, name, mapped group, mapped name and a
				// flag.
				mapper.setProjectMapping("[Metadata]\r\nversion=1\r\nname=Twice\r\nid=" + id + "\r\n\r\n[Mappings]\r\n" + line + line);

				// The mapping is neither listed nor kept as the project mapping.
				Assert.DoesNotContain(mapper.AllMappingsForGui, m => m.ID == id);
				Assert.Null(mapper.projectMapping);
			}
		}

		[Fact]
		public void SharedParamsPurger_DeletesByNameAndByGuidAndKeepsTheOthers()
		{
			using (Host host = HostRun.Start())
			{
				Element room = Room(host);
				SharedParametersManager.getInstance(host.UiApp).writeParamsViaProNode(Node("[A]\r\n" + MetadataTests.Param("LIN_MANUFACTURER", "ACME") +
					MetadataTests.Param("LIN_STLB", "s") + MetadataTests.Param("LIN_ARTICLE_NUMBER", "A-1") + "[ENDE_A]"), room.Id);
				SharedParamsPurger purger = SharedParamsPurger.getInstance();
				// The purger is a shared instance, and its uiApp is set before any call.
				purger.uiApp = host.UiApp;

				// Two shared parameters of the same name (other GUIDs): a deletion by that name takes both.
				string file = Path.GetTempFileName();
				// A shared parameter file with groups A and B, each holding a TEXT parameter named
				// Dup with its own new GUID.
				File.WriteAllText(file, "*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n*GROUP\tID\tNAME\r\nGROUP\t1\tA\r\nGROUP\t2\tB\r\n" +
					"*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\r\n" +
					"PARAM\t" + Guid.NewGuid() + "\tDup\tTEXT\t\t1\t1\t\t1\r\nPARAM\t" + Guid.NewGuid() + "\tDup\tTEXT\t\t2\t1\t\t1\r\n");
				string sharedParameterFile = host.Application.SharedParametersFilename;
				// Revit's shared parameter file points at this temp file only while the two Dup
				// definitions are bound; the original path is restored right after.
				host.Application.SharedParametersFilename = file;
				// Instance bindings for the room's category put both Dup parameters on rooms.
				CategorySet rooms = host.Application.Create.NewCategorySet();
				rooms.Insert(room.Category);
				using (var t = new Transaction(host.Document, "Bind"))
				{
					t.Start();
					// Each group holds one Dup, so the loop binds two definitions.
					foreach (DefinitionGroup group in host.Application.OpenSharedParameterFile().Groups)
						host.Document.ParameterBindings.Insert(group.Definitions["Dup"], host.Application.Create.NewInstanceBinding(rooms), BuiltInParameterGroup.PG_DATA);
					t.Commit();
				}
				host.Application.SharedParametersFilename = sharedParameterFile;
				File.Delete(file);
				Assert.Equal(2, purger.getAllInternalDefinitions().Count(d => d.Name == "Dup"));

				// The deletion builder collects names and GUIDs and deletes on submit.
				// LIN_MANUFACTURER goes by name and LIN_STLB by GUID, both with their values, and
				// both Dup definitions go by the one name.
				purger.delete().byName("LIN_MANUFACTURER").byName("Dup").byGuid(GuidOf("LIN_STLB")).submit();
				// Only LIN_ARTICLE_NUMBER's definition remains, and its value on the room is kept.
				Assert.Equal(new[] { "LIN_ARTICLE_NUMBER" }, purger.getAllInternalDefinitions().Select(d => d.Name));
				Assert.Null(room.get_Parameter(GuidOf("LIN_MANUFACTURER")));
				Assert.Null(room.get_Parameter(GuidOf("LIN_STLB")));
				Assert.Equal("A-1", room.get_Parameter(GuidOf("LIN_ARTICLE_NUMBER")).AsString());

				List<InternalDefinitionModel> definitions = purger.getAllInternalDefinitions();
				// Marking the only remaining definition and passing the list deletes by the flag,
				// which leaves no definitions.
				definitions[0].IsToBePurged = true;
				purger.deleteInternalDefinitionsByIsToBeDeletedProperty(definitions);
				Assert.Empty(purger.getAllInternalDefinitions());
			}
		}
	}
}
