using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Revit connector for PelriVio BIM Manager")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("PelriVio Solutions, Lda.")]
[assembly: AssemblyProduct("Revit connector for PelriVio BIM Manager")]
[assembly: AssemblyCopyright("© 2009-2017, PelriVio Solutions, Lda.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: Guid("5352efba-8135-4a1b-a397-d9479c08480b")]

[assembly: AssemblyVersion("1.0.*")]
