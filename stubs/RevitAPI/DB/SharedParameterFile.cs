// Stand-in for Revit (the host): the shared parameter file, as Application.OpenSharedParameterFile
// gives it. It reads the file's text form (tab-separated lines: "GROUP id name" and "PARAM guid
// name datatype datacategory group visible description usermodifiable"; "#" and "*" lines are
// comments and headers) each time it is opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class DefinitionFile
	{
		public string Filename { get; internal set; }

		public DefinitionGroups Groups { get; } = new DefinitionGroups();

		/// <summary>The data types whose file token is not the type's name in capitals without underscores.</summary>
		private static readonly Dictionary<string, ParameterType> s_tokens = new Dictionary<string, ParameterType>
		{
			{ "AREA_SPRING_COEFFICIENT", ParameterType.AreaForcePerLength }, { "CABLETRAY_SIZE", ParameterType.ElectricalCableTraySize },
			{ "CONDUIT_SIZE", ParameterType.ElectricalConduitSize }, { "ROTATIONAL_POINT_SPRING_COEFFICIENT", ParameterType.ForceLengthPerAngle },
			{ "POINT_SPRING_COEFFICIENT", ParameterType.ForcePerLength }, { "ROTATIONAL_LINEAR_SPRING_COEFFICIENT", ParameterType.LinearForceLengthPerAngle },
			{ "LINEAR_SPRING_COEFFICIENT", ParameterType.LinearForcePerLength }, { "NOOFPOLES", ParameterType.NumberOfPoles },
			{ "VELOCITY", ParameterType.StructuralVelocity },
		};

		internal static DefinitionFile Read(string filename)
		{
			var file = new DefinitionFile { Filename = filename };
			string[][] lines = File.ReadAllLines(filename).Select(l => l.Split('\t')).ToArray();
			var groupsById = new Dictionary<string, DefinitionGroup>();
			foreach (string[] f in lines.Where(f => f[0] == "GROUP" && f.Length >= 3))
				file.Groups.groups.Add(groupsById[f[1]] = new DefinitionGroup(f[2]));
			foreach (string[] f in lines.Where(f => f[0] == "PARAM" && f.Length >= 6))
			{
				DefinitionGroup group;
				if (!groupsById.TryGetValue(f[5], out group))
					throw new Autodesk.Revit.Exceptions.InvalidOperationException("The shared parameter file names a group it does not have: " + f[5]);
				group.Definitions.definitions.Add(new ExternalDefinition(f[2], TypeOf(f[3]), new Guid(f[1]), group, f.Length > 7 ? f[7] : "", f.Length <= 6 || f[6] != "0"));
			}
			return file;
		}

		private static ParameterType TypeOf(string token)
		{
			ParameterType type;
			if (s_tokens.TryGetValue(token, out type))
				return type;
			string name = token.Replace("_", "").Replace("/", "");
			return Enum.GetValues(typeof(ParameterType)).Cast<ParameterType>().FirstOrDefault(t => string.Equals(t.ToString(), name, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// Only lookup and enumeration are offered here. Revit's DefinitionGroups, like its
	/// Definitions, also has Create, which writes a new entry to the shared parameter file.
	/// </summary>
	public class DefinitionGroups : IEnumerable<DefinitionGroup>
	{
		internal readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

		public DefinitionGroup this[string name] => groups.FirstOrDefault(g => g.Name == name);

		public int Size => groups.Count;

		public IEnumerator<DefinitionGroup> GetEnumerator() => groups.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DefinitionGroup
	{
		internal DefinitionGroup(string name) { Name = name; }

		public string Name { get; }

		public Definitions Definitions { get; } = new Definitions();
	}

	public class Definitions : IEnumerable<Definition>
	{
		internal readonly List<Definition> definitions = new List<Definition>();

		public Definition this[string name] => definitions.FirstOrDefault(d => d.Name == name);

		public int Size => definitions.Count;

		public IEnumerator<Definition> GetEnumerator() => definitions.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	using Autodesk.Revit.DB;

	public partial class Application
	{
		/// <summary>Null while no shared parameter file is set or the file is missing.</summary>
		public DefinitionFile OpenSharedParameterFile() =>
			string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename) ? null : DefinitionFile.Read(SharedParametersFilename);
	}
}
