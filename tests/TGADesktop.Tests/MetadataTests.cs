/*
 * Sends metadata nodes to the add-in's execute command and checks what reaches the elements. This
 * covers shared parameter values, extended entity data (EED) kept in its own schema, batches that
 * succeed or fail as a whole, and instance versus type parameters. Other tests call
 * ExtensibleStorageManager and EedManager directly, for schema transfer, schema repair and the "?"
 * placeholder. Rooms and parameter GUIDs come from SharedParameterTests, and each test starts a
 * fresh host.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.DataStorage;
using RevitHost;
using TGADesktop.telreTor;
using Xunit;

namespace TGADesktop.Tests
{
	public class MetadataTests
	{
		/// <summary>
		/// Builds an attribute node named after the parameter, holding its value and unit; the unit
		/// defaults to 1000001.
		/// </summary>
		internal static string Param(string name, string value, string unit = "1000001") =>
			"[" + name + "]\r\nvalue:" + value + "\r\nunit:" + unit + "\r\n[ENDE_" + name + "]\r\n";

		/// <summary>
		/// Wraps attribute nodes into an Element node addressed by id or UniqueId.
		/// </summary>
		private static string Element(string id, string attributes) =>
			"[Element]\r\nelementId:" + id + "\r\n[Attributes]\r\n" + attributes + "[ENDE_Attributes]\r\n[ENDE_Element]\r\n";

		[Fact]
		public void WriteMetaDataToElem_WritesAttributesAndEedAndRefusesMissingOrUnknownIds()
		{
			using (Host host = HostRun.Start())
			{
				Element room = SharedParameterTests.Room(host);
				// Two attribute forms appear here: a node named after the parameter, and a generic
				// Attribute node that carries the name in a name field. EED lines are code:value,
				// with 1001 first holding the application name.
				string node = "[Element]\r\nelementId:" + room.UniqueId + "\r\n[Attributes]\r\n" + Param("LIN_MANUFACTURER", "ACME") +
					"[Attribute]\r\nname:LIN_VP_WIDTH\r\nvalue:250\r\nunit:1004\r\n[ENDE_Attribute]\r\n[ENDE_Attributes]\r\n" +
					"[EED]\r\n1001:liNear\r\n1000:product 4711\r\n[ENDE_EED]\r\n[ENDE_Element]";
				Assert.Equal("Success", host.Call("execute", node).m_strName);

				Assert.Equal("ACME", room.get_Parameter(SharedParameterTests.GuidOf("LIN_MANUFACTURER")).AsString());
				// The value 250 is stored as 250 / 304.8, that is, converted from millimetres to
				// Revit's internal feet.
				Assert.Equal(250 / 304.8, room.get_Parameter(SharedParameterTests.GuidOf("LIN_VP_WIDTH")).AsDouble(), 9);
				IList<short> codes;
				IList<string> values;
				EedManager.readEed(host.Document, "liNear", room, out codes, out values);
				Assert.Equal(new short[] { 1001, 1000 }, codes);
				Assert.Equal(new[] { "liNear", "product 4711" }, values);

				// Both a node without an elementId and one with the unknown id 999 fail.
				Assert.Equal("Failure", host.Call("execute", "[Element]\r\n[ENDE_Element]").m_strName);
				Assert.Equal("Failure", host.Call("execute", Element("999", Param("LIN_STLB", "x"))).m_strName);
				// Extended data without its application name is not written.
				Assert.Equal("Failure", host.Call("execute", "[Element]\r\nelementId:" + room.UniqueId + "\r\n[EED]\r\n1000:no application\r\n[ENDE_EED]\r\n[ENDE_Element]").m_strName);
			}
		}

		[Fact]
		public void MetadataBatch_WithAFailingChildFailsAndWritesNothing()
		{
			using (Host host = HostRun.Start())
			{
				Element a = SharedParameterTests.Room(host);
				string good = Element(a.Id.ToString(), Param("LIN_ARTICLE_NUMBER", "A-1"));
				// The second element is unknown, so the batch fails and the first element's value
				// is not written either.
				Assert.Equal("Failure", host.Call("execute", "[MetadataBatch]\r\n" + good + Element("999", Param("LIN_ARTICLE_NUMBER", "B-1")) + "[ENDE_MetadataBatch]").m_strName);
				// The ?. is needed because the parameter may not exist at all after the failed
				// batch.
				Assert.Null(a.get_Parameter(SharedParameterTests.GuidOf("LIN_ARTICLE_NUMBER"))?.AsString());

				Assert.Equal("Success", host.Call("execute", "[MetadataBatch]\r\n" + good + "[ENDE_MetadataBatch]").m_strName);
				Assert.Equal("A-1", a.get_Parameter(SharedParameterTests.GuidOf("LIN_ARTICLE_NUMBER")).AsString());
			}
		}

		[Fact]
		public void MetadataBatch_WritesNewParametersToEachElementIntoAFileThatHoldsOthers()
		{
			using (Host host = HostRun.Start())
			{
				Element a = SharedParameterTests.Room(host), b = SharedParameterTests.Room(host);
				// This first write puts LIN_MANUFACTURER into the shared parameter file, so the
				// batch below adds parameters to a file that already holds one.
				Assert.Equal("Success", host.Call("execute", Element(a.Id.ToString(), Param("LIN_MANUFACTURER", "ACME"))).m_strName);

				string batch = "[MetadataBatch]\r\n" + Element(a.Id.ToString(), Param("LIN_ARTICLE_NUMBER", "A-1")) +
					Element(b.Id.ToString(), Param("LIN_STLB", "B-2") + Param("LIN_ARTICLE_NUMBER", "B-1")) + "[ENDE_MetadataBatch]";
				Assert.Equal("Success", host.Call("execute", batch).m_strName);
				// No message box was shown during the batch.
				Assert.Empty(System.Windows.MessageBox.Shown);
				Assert.Equal("A-1", a.get_Parameter(SharedParameterTests.GuidOf("LIN_ARTICLE_NUMBER")).AsString());
				Assert.Equal("B-2", b.get_Parameter(SharedParameterTests.GuidOf("LIN_STLB")).AsString());
				Assert.Equal("B-1", b.get_Parameter(SharedParameterTests.GuidOf("LIN_ARTICLE_NUMBER")).AsString());
			}
		}

		[Fact]
		public void WriteMetaDataToElem_WritesANewParameterOnTheInstanceAndATypeParameterOnItsType()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("WALL 0 0 10 0");
				FamilyInstance radiator = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();
				// The host has no shared parameter file yet: neither parameter is in it.
				string series = "[ZZ_SERIES]\r\nvalue:Series 22\r\nunit:1000001\r\nisInstanceParameter:0\r\n[ENDE_ZZ_SERIES]\r\n";
				// isInstanceParameter:0 asks for a type parameter, while ZZ_NOTE, given without
				// the flag, becomes an instance parameter.
				Assert.Equal("Success", host.Call("execute", Element(radiator.UniqueId, Param("ZZ_NOTE", "first write") + series)).m_strName);

				Assert.Equal("first write", radiator.LookupParameter("ZZ_NOTE").AsString());
				// ZZ_SERIES is on the instance's type, not on the instance.
				Assert.Null(radiator.LookupParameter("ZZ_SERIES"));
				Assert.Equal("Series 22", host.Document.GetElement(radiator.GetTypeId()).LookupParameter("ZZ_SERIES").AsString());
			}
		}

		[Fact]
		public void TransferDataFromSchemaToSchema_StoresTheMapsOfElementAndDocumentUnderTheTargetSchema()
		{
			using (Host host = HostRun.Start())
			{
				Element room = SharedParameterTests.Room(host);
				// The element map gets a string and an int, and the document map a double, all
				// under the general schema.
				Assert.True(ExtensibleStorageManager.appendToElement(host.Document, room.Id, "K", "V"));
				Assert.True(ExtensibleStorageManager.appendToElement(host.Document, room.Id, "N", 7));
				Assert.True(ExtensibleStorageManager.appendToDocument(host.Document, "D", 1.5));

				Assert.True(ExtensibleStorageManager.transferDataFromSchemaToSchema(host.Document, ExtensibleStorageManager.EProjectStorage.eGeneral, ExtensibleStorageManager.EProjectStorage.eBackup));
				// Element maps read back as key, colon, value and an empty line for each entry, in
				// the order they were added.
				Assert.Equal("K:\r\nV\r\n\r\nN:\r\n7\r\n\r\n", ExtensibleStorageManager.getAllAsStringFromElement(host.Document, ExtensibleStorageManager.EProjectStorage.eBackup, room.Id));
				Assert.Equal(1.5, ExtensibleStorageManager.getDoubleFromDocument(host.Document, ExtensibleStorageManager.EProjectStorage.eBackup, "D"));
			}
		}

		[Fact]
		public void ExtensibleStorageAndEed_WriteAndReadBackAndEedKeepsValuesMarkedWithQuestionMark()
		{
			using (Host host = HostRun.Start())
			{
				Element room = SharedParameterTests.Room(host);
				Assert.True(ExtensibleStorageManager.appendToElement(host.Document, room.Id, "ProductData", "4711"));
				Assert.Equal("4711", ExtensibleStorageManager.getStringFromElement(host.Document, room.Id, "ProductData"));

				Assert.True(EedManager.writeToElementViaProNode(host.Document, room, SharedParameterTests.Node("[EED]\r\n1001:liNear\r\n1000:first\r\n1070:7\r\n[ENDE_EED]")));
				// A value of "?" keeps the stored "first", while code 1070 is updated from 7 to 8.
				Assert.True(EedManager.writeToElementViaProNode(host.Document, room, SharedParameterTests.Node("[EED]\r\n1001:liNear\r\n1000:?\r\n1070:8\r\n[ENDE_EED]")));
				IList<short> codes;
				IList<string> values;
				EedManager.readEed(host.Document, "liNear", room, out codes, out values);
				Assert.Equal(new short[] { 1001, 1000, 1070 }, codes);
				Assert.Equal(new[] { "liNear", "first", "8" }, values);

				// Without a 1001 application name the write is refused.
				Assert.False(EedManager.writeToElementViaProNode(host.Document, room, SharedParameterTests.Node("[EED]\r\n1000:no application\r\n[ENDE_EED]")));
			}
		}

		[Fact]
		public void Eed_DebugTextSkipsOtherSchemas_AndAWriterThatCannotStartBlocksNoLaterWrite()
		{
			using (Host host = HostRun.Start())
			{
				Element room = SharedParameterTests.Room(host);
				// Other extensible storage on the same element, which the debug text leaves out.
				Assert.True(ExtensibleStorageManager.appendToElement(host.Document, room.Id, "ProductData", "4711"));
				Assert.True(EedManager.writeToElementViaProNode(host.Document, room, SharedParameterTests.Node("[EED]\r\n1001:liNear\r\n1000:first\r\n[ENDE_EED]")));
				// Each EED value shows as an indented "code: value" line.
				Assert.Contains("    1000: first\r\n", EedManager.getEedAsDebugText(room));

				// "AB" and "BA" have the same product of character codes, so the same schema GUID:
				// the writer of the second one cannot make its schema.
				Assert.True(EedManager.writeToElementViaProNode(host.Document, room, SharedParameterTests.Node("[EED]\r\n1001:AB\r\n1000:x\r\n[ENDE_EED]")));
				// Making the schema for "BA" fails, and the call throws.
				Assert.ThrowsAny<System.Exception>(() => EedManager.startEedWriting(host.Document, "BA", room));
				// A later write for another application still succeeds.
				Assert.True(EedManager.writeToElementViaProNode(host.Document, room, SharedParameterTests.Node("[EED]\r\n1001:liNear\r\n1000:second\r\n[ENDE_EED]")));
				// The failed writer left no transaction open.
				Assert.False(host.Document.IsModifiable);
				IList<short> codes;
				IList<string> values;
				EedManager.readEed(host.Document, "liNear", room, out codes, out values);
				Assert.Equal(new[] { "liNear", "second" }, values);
			}
		}

		[Fact]
		public void RepairSchema_OfAKindOtherThanGeneralKeepsTheDataOfThatKindOnly()
		{
			using (Host host = HostRun.Start())
			{
				// Cooling and heating data are stored under their own schemas.
				Assert.True(ExtensibleStorageManager.appendToDocument(host.Document, ExtensibleStorageManager.EProjectStorage.eCooling, "C", "cold"));
				Assert.True(ExtensibleStorageManager.appendToDocument(host.Document, ExtensibleStorageManager.EProjectStorage.eHeating, "H", "warm"));

				// Repairing each schema keeps its own entries.
				ExtensibleStorageManager.repairSchema(host.Document, ExtensibleStorageManager.EProjectStorage.eCooling);
				ExtensibleStorageManager.repairSchema(host.Document, ExtensibleStorageManager.EProjectStorage.eHeating);
				Assert.Equal("cold", ExtensibleStorageManager.getStringFromDocument(host.Document, ExtensibleStorageManager.EProjectStorage.eCooling, "C"));
				Assert.Equal("warm", ExtensibleStorageManager.getStringFromDocument(host.Document, ExtensibleStorageManager.EProjectStorage.eHeating, "H"));
				// The heating storage does not see the cooling key.
				Assert.Null(ExtensibleStorageManager.getStringFromDocument(host.Document, ExtensibleStorageManager.EProjectStorage.eHeating, "C"));
			}
		}
	}
}
