// Stand-in for Revit (the host): the shared parameter file, as Application.OpenSharedParameterFile
// gives it.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class DefinitionFile
	{
		public string Filename { get; internal set; }

		public DefinitionGroups Groups { get; } = new DefinitionGroups();
	}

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
		public DefinitionFile OpenSharedParameterFile() => null;
	}
}
