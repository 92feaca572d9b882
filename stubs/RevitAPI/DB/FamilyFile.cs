// Stand-in for Revit (the host): the stand-in's family file (.rfa), a plain text form of a family
// document: its category, parameters, types and values, and the elements that a family carries
// into the project. An element class takes part by implementing IFamilyFileElement and having a
// static FromFamilyFile(Document, string[]) that makes it again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
	internal interface IFamilyFileElement
	{
		/// <summary>The fields of the element's ELEMENT line, after its class name.</summary>
		string[] FamilyFileFields();
	}

	internal static class FamilyFile
	{
		private const string HEADER = "REVIT FAMILY (stand-in)";

		internal static string Write(Document familyDoc)
		{
			var sb = new StringBuilder(HEADER + "\n");
			FamilyManager fm = familyDoc.FamilyManager;
			Line(sb, "CATEGORY", familyDoc.OwnerFamily.FamilyCategory == null ? "" : ((BuiltInCategory)familyDoc.OwnerFamily.FamilyCategory.Id.IntegerValue).ToString());
			foreach (FamilyParameter p in fm.parameters)
				Line(sb, "PARAM", p.Definition.Name, p.Definition.ParameterType.ToString(), p.IsInstance ? "1" : "0",
					((p.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID).ToString(),
					p.IsShared ? p.GUID.ToString() : "", p.Definition.ParameterGroup.ToString());
			foreach (FamilyType t in fm.types)
			{
				Line(sb, "TYPE", t.Name);
				foreach (var kv in t.values.Where(v => v.Value != null && fm.parameters.Contains(v.Key)))
					Line(sb, "VALUE", t.Name, kv.Key.Definition.Name, ValueText(kv.Value));
			}
			if (fm.CurrentType != null)
				Line(sb, "CURRENT", fm.CurrentType.Name);
			foreach (Element e in familyDoc.AllElements)
			{
				var fe = e as IFamilyFileElement;
				if (fe != null)
					Line(sb, new[] { "ELEMENT", e.GetType().FullName }.Concat(fe.FamilyFileFields()).ToArray());
			}
			return sb.ToString();
		}

		internal static Document Read(Application application, string text, string name)
		{
			string[] lines = text.Replace("\r", "").Split('\n');
			if (lines.Length == 0 || lines[0] != HEADER)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file is not a family file.");
			var doc = new Document(application, name, true);
			Dictionary<string, string> fields = lines.Skip(1).Select(Split).Where(f => f.Length > 1 && f[0] == "CATEGORY").ToDictionary(f => f[0], f => f[1]);
			string category;
			doc.InitFamilyDocument(fields.TryGetValue("CATEGORY", out category) && category != "" ? Category.Of((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), category)) : null);
			FamilyManager fm = doc.FamilyManager;
			foreach (string[] f in lines.Skip(1).Select(Split).Where(f => f.Length > 0))
			{
				switch (f[0])
				{
					case "PARAM":
						if (fm.get_Parameter(f[1]) != null)
							break;
						var type = (ParameterType)Enum.Parse(typeof(ParameterType), f[2]);
						var group = (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), f[6]);
						var def = new InternalDefinition(f[1], type, (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), f[4]), group);
						if (f[5] != "")
							def.sharedGuid = new Guid(f[5]);
						fm.parameters.Add(new FamilyParameter(fm, def, f[3] == "1"));
						break;
					case "TYPE":
						fm.types.Add(new FamilyType(f[1]));
						break;
					case "VALUE":
						FamilyParameter p = fm.get_Parameter(f[2]);
						fm.types.First(t => t.Name == f[1]).values[p] = ParseValue(p.StorageType, f[3]);
						break;
					case "CURRENT":
						fm.CurrentType = fm.types.First(t => t.Name == f[1]);
						break;
					case "ELEMENT":
						MethodInfo read = typeof(FamilyFile).Assembly.GetType(f[1]).GetMethod("FromFamilyFile", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
						doc.RegisterFamilyElement((Element)read.Invoke(null, new object[] { doc, f.Skip(2).ToArray() }));
						break;
				}
			}
			return doc;
		}

		internal static string ValueText(object value)
		{
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is ElementId)
				return ((ElementId)value).IntegerValue.ToString(CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		internal static object ParseValue(StorageType storageType, string text)
		{
			switch (storageType)
			{
				case StorageType.Double: return double.Parse(text, CultureInfo.InvariantCulture);
				case StorageType.Integer: return int.Parse(text, CultureInfo.InvariantCulture);
				case StorageType.ElementId: return new ElementId(int.Parse(text, CultureInfo.InvariantCulture));
				default: return text;
			}
		}

		internal static string XyzText(XYZ p) => p == null ? "" : string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));

		internal static XYZ ParseXyz(string text)
		{
			if (text == "")
				return null;
			double[] d = text.Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			return new XYZ(d[0], d[1], d[2]);
		}

		private static void Line(StringBuilder sb, params string[] fields) => sb.Append(string.Join("\t", fields.Select(Escape))).Append('\n');

		private static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

		private static string[] Split(string line) => line.Length == 0 ? new string[0] : line.Split('\t').Select(Unescape).ToArray();

		private static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	using Autodesk.Revit.DB;

	public partial class Application
	{
		/// <summary>A family document from a template (.rft): a family file of the stand-in, or any file (then a generic model).</summary>
		public Document NewFamilyDocument(string templateFileName)
		{
			if (!System.IO.File.Exists(templateFileName))
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The template file does not exist: " + templateFileName);
			string text = System.IO.File.ReadAllText(templateFileName);
			string name = "Family" + (documents.Count + 1);
			if (text.StartsWith("REVIT FAMILY"))
				return FamilyFile.Read(this, text, name);
			var doc = new Document(this, name, true);
			doc.InitFamilyDocument(Category.Of(BuiltInCategory.OST_GenericModel));
			return doc;
		}
	}
}
