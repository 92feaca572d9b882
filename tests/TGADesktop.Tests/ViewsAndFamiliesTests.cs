/*
 * Checks library helpers against a Revit project document: loading families from a support folder,
 * the filter and instances used as visual helpers, a temporary 3D view, how transactions are
 * handed out, interrupted and cleaned up, failure suppression, worksharing edit checks, and a
 * reflector that finds descriptions in another assembly. Each test starts from a fresh project
 * made by NewProject. Most elements are added through Add, which wraps the addition in a
 * transaction. Many tests end by asserting that doc.IsModifiable is false, which shows that no
 * transaction was left open.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.GUI;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using pelriVio.UtilsMirror.Revit.Views;
using Xunit;

namespace TGADesktop.Tests
{
	public class ViewsAndFamiliesTests
	{
		/// <summary>
		/// Each call builds a separate metric project, so no test sees another test's elements. The
		/// version string matters to the family loader, as the 2022 and 2023 cases below show.
		/// </summary>
		private static Document NewProject(string version = "2021") => new Application(version).NewProjectDocument(UnitSystem.Metric);

		/// <summary>Adds an element as the host would (Revit's projects come with views and view types).</summary>
		private static T Add<T>(Document doc, T element) where T : Element => GeometryTests.InTransaction(doc, () => doc.AddElement(element));

		[Fact]
		public void FamilyLoader_LoadsSymbolFromSupportFolderOnce()
		{
			Document doc = NewProject();
			FamilySymbol tag = FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Warning Tag", "Standard", doc);
			Assert.Equal("pelriVio Warning Tag", tag.Family.Name);
			// The loader opened and closed its own transaction, so the document is not left
			// modifiable.
			Assert.False(doc.IsModifiable);
			// A second call returns the same symbol and loads no second family, so exactly one
			// Family exists afterwards.
			Assert.Same(tag, FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Warning Tag", "Standard", doc));
			Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Family)));
		}

		[Fact]
		public void FamilyLoader_MissingFileOrTypeGivesNullAndPreviousVersionFolderIsTried()
		{
			Document doc = NewProject();
			Assert.Null(FamilyLoader.loadRevitFamilySymbolFromSupportFolder("No Such Family", "Standard", doc));
			Assert.Null(FamilyLoader.loadRevitFamilyFromSupportFolder("No Such Family", doc));
			// The file is there but has no such type: the family is loaded, no symbol comes back.
			Assert.Null(FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Warning Tag", "Gross", doc));
			// The lookups of a missing file added nothing, so the one family comes from the file
			// that lacks the type.
			Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Family)));
			// The family name is matched regardless of case.
			Assert.NotNull(FamilyLoader.loadRevitFamilyFromSupportFolder("PELRIVIO warning tag", doc));
			// The same family and type resolve for a 2022 project but not for a 2023 one, so the
			// lookup depends on the document's version.
			Assert.NotNull(FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Connection Line", "Standard", NewProject("2022")));
			Assert.Null(FamilyLoader.loadRevitFamilySymbolFromSupportFolder("pelriVio Connection Line", "Standard", NewProject("2023")));
		}

		[Fact]
		public void VisualHelpers_FilterOnceLinesAndTagsInsertedAndDeleted()
		{
			Document doc = NewProject();
			// The helpers draw into the active view, so a floor plan is made active first.
			doc.ActiveView = Add(doc, new View(ViewType.FloorPlan, "Plan"));
			// A line from (1,1,0) to (4,5,0) has length sqrt(9+16) = 5 feet and direction (3,4)/5
			// = (0.6,0.8), which the checks on the first instance expect.
			Assert.True(VisualHelpers.insertConnectionLine(doc, new XYZ(1, 1, 0), new XYZ(4, 5, 0)));
			Assert.True(VisualHelpers.insertWarningTag(doc, new XYZ(2, 2, 1)));
			// A second tag within 10 mm of the first is not placed.
			Assert.True(VisualHelpers.insertWarningTag(doc, new XYZ(2, 2, 1 + 5 / 304.8)));
			// Both kinds of helper share one filter, which is added to the view only once.
			ParameterFilterElement filter = FilterUtils.getFilterInProject(doc, VisualHelpers.FILTERNAME_VISUALHELPER);
			Assert.Equal(new[] { filter.Id }, doc.ActiveView.GetFilters());
			// The filter overrides the projection line colour with a green component of 0.
			Assert.Equal(0, doc.ActiveView.GetFilterOverrides(filter.Id).ProjectionLineColor.Green);
			// The collector returns the line first and then a single tag, because the second tag
			// was skipped.
			FamilyInstance[] placed = Instances(doc);
			Assert.Equal(new[] { "pelriVio Connection Line", "pelriVio Warning Tag" }, placed.Select(i => i.Symbol.FamilyName));
			Assert.Equal(5, placed[0].LookupParameter("Length").AsDouble(), 9);
			// The instance's Y axis runs along the line, and its origin sits at the line's start
			// point.
			Assert.True(placed[0].GetTotalTransform().BasisY.IsAlmostEqualTo(new XYZ(0.6, 0.8, 0)));
			Assert.True(placed[0].GetTotalTransform().Origin.IsAlmostEqualTo(new XYZ(1, 1, 0)));

			// Deleting the connection lines leaves the tag. deleteAll then removes the tag and the
			// families too, and leaves no transaction open.
			VisualHelpers.deleteConnectionLines(doc);
			Assert.Equal(new[] { placed[1] }, Instances(doc));
			VisualHelpers.deleteAll(doc);
			Assert.Empty(Instances(doc));
			Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Family)));
			Assert.False(doc.IsModifiable);
		}

		/// <summary>
		/// Collects every family instance in the document, in the collector's order.
		/// </summary>
		private static FamilyInstance[] Instances(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();

		[Fact]
		public void FilterUtils_FindsFilterInProjectAndInView()
		{
			Document doc = NewProject();
			View view = Add(doc, new View(ViewType.FloorPlan, "Plan"));
			Assert.False(FilterUtils.isFilterExistingInProject(doc, "F"));
			ParameterFilterElement filter, other;
			// Creating filters and adding one to a view need an open transaction. F is created but
			// never added to the view, while G is added.
			using (var t = new Transaction(doc, "filters"))
			{
				t.Start();
				filter = ParameterFilterElement.Create(doc, "F", new[] { new ElementId(BuiltInCategory.OST_MechanicalEquipment) }, new FilterRule[0]);
				other = ParameterFilterElement.Create(doc, "G", new ElementId[0], new FilterRule[0]);
				view.AddFilter(other.Id);
				t.Commit();
			}
			Assert.True(FilterUtils.isFilterExistingInProject(doc, "F"));
			Assert.Same(filter, FilterUtils.getFilterInProject(doc, "F"));
			// Lookup by name is case-sensitive, so "f" does not find "F".
			Assert.Null(FilterUtils.getFilterInProject(doc, "f"));
			// A filter that exists in the project but not on the view counts as inactive and has
			// no id in that view.
			Assert.False(FilterUtils.isFilterActiveInView(doc, view, filter.Id));
			Assert.Null(FilterUtils.getFilterIdFromView(doc, view, filter));
			Assert.True(FilterUtils.isFilterActiveInView(doc, view, other.Id));
			Assert.Same(other, FilterUtils.getFilterFromView(doc, view, other.Id));
			Assert.Equal(other.Id, FilterUtils.getFilterIdFromView(doc, view, other));
		}

		[Fact]
		public void TemporaryView3D_IsMadeAndRemovedAgain()
		{
			Document doc = NewProject();
			// The temporary view is created from a 3D view family type, and a floor plan type is
			// added alongside it.
			Add(doc, new ViewFamilyType(ViewFamily.FloorPlan, "Floor Plan"));
			Add(doc, new ViewFamilyType(ViewFamily.ThreeDimensional, "3D View"));
			View3D view;
			// Disposing the wrapper deletes the view it made and leaves no transaction open, as
			// the checks after the block show.
			using (var temporary = new TemporaryView3D(doc))
			{
				view = temporary.getView3D();
				Assert.Same(view, doc.GetElement(view.Id));
				Assert.Equal(ViewType.ThreeD, view.ViewType);
			}
			Assert.Null(doc.GetElement(view.Id));
			Assert.False(doc.IsModifiable);
		}

		[Fact]
		public void LinTransactionInterruptor_CommitsRunsOutsideAndReopens()
		{
			Document doc = NewProject();
			// getTransaction opens the outer transaction, so the element below can be added
			// without the Add wrapper.
			LinTransaction outer = TransactionManager.getTransaction(doc, "Outer");
			View view = doc.AddElement(new View(ViewType.FloorPlan, "Plan"));
			// The interruptor commits and closes the outer transaction, so the document is not
			// modifiable inside and a separate transaction can run. On dispose it reopens a
			// transaction under the same name.
			using (new LinTransactionInterruptor(doc))
			{
				Assert.False(doc.IsModifiable);
				Add(doc, new View(ViewType.FloorPlan, "Outside"));
			}
			Assert.Equal("Outer", outer.getRevitTransaction().GetName());
			Assert.True(doc.IsModifiable);
			// The rollback undoes only work done after the reopening, which is none, so the view
			// made earlier survives.
			outer.rollback();
			outer.Dispose();
			// What was done before the interruption was committed by it.
			Assert.Same(view, doc.GetElement(view.Id));

			// With no transaction open, the interruptor has nothing to close or reopen, and the
			// document stays unmodifiable afterwards.
			using (new LinTransactionInterruptor(doc))
				Assert.False(doc.IsModifiable);
			Assert.False(doc.IsModifiable);
		}

		[Fact]
		public void LinTransactionInterruptor_OfAReusedTransactionKeepsItsWorkAndNestsWithoutLosingIt()
		{
			Document doc = NewProject();
			LinTransaction outer = TransactionManager.getTransaction(doc, "Outer");
			// A nested step reuses the open transaction.
			Assert.Same(outer, TransactionManager.getTransaction(doc, "Nested"));
			View view = doc.AddElement(new View(ViewType.FloorPlan, "Plan"));
			using (new LinTransactionInterruptor(doc))
			{
				// Nothing is open: none is made when creation is not allowed, and none is interrupted again.
				Assert.Null(TransactionManager.getTransaction(doc, "Peek", false));
				// An interruptor nested inside another finds nothing open and so reopens nothing.
				using (new LinTransactionInterruptor(doc))
					Assert.False(doc.IsModifiable);
				// A transaction requested during the interruption is a new one, committed on its
				// own and not part of the outer transaction.
				using (LinTransaction inside = TransactionManager.getTransaction(doc, "Inside"))
				{
					Assert.NotSame(outer, inside);
					doc.AddElement(new View(ViewType.FloorPlan, "Inside"));
					inside.commit();
				}
				Assert.False(doc.IsModifiable);
			}
			// After the interruption the outer transaction is handed out again.
			Assert.Same(outer, TransactionManager.getTransaction(doc, "Later"));
			// Disposing more than once, with a rollback in between, throws nothing and ends with
			// no open transaction.
			outer.Dispose();
			outer.Dispose();
			outer.rollback();
			outer.Dispose();
			Assert.False(doc.IsModifiable);
			// The interruption committed what was done before it.
			Assert.Same(view, doc.GetElement(view.Id));
		}

		[Fact]
		public void TransactionManager_CleanupRollsBackTheOpenTransactionsOfEveryDocument()
		{
			// Each document gets its own open transaction. The first document's transaction is
			// also requested a second time and never closed.
			Document first = NewProject(), second = NewProject();
			TransactionManager.getTransaction(first, "First");
			// A step reused the first document's transaction and never closed it.
			TransactionManager.getTransaction(first, "Reused");
			View view = first.AddElement(new View(ViewType.FloorPlan, "Plan"));
			TransactionManager.getTransaction(second, "Second");
			View other = second.AddElement(new View(ViewType.FloorPlan, "Plan"));
			// Cleanup rolls back the open transaction of every document, which removes both
			// uncommitted views and leaves no transaction group on either document.
			TransactionManager.cleanAllOpenTransactions();
			Assert.Null(first.GetElement(view.Id));
			Assert.Null(second.GetElement(other.Id));
			Assert.False(first.IsModifiable || second.IsModifiable);
			Assert.False(TransactionManager.isTransactionGroupExisting(first) || TransactionManager.isTransactionGroupExisting(second));
		}

		[Fact]
		public void SwallowAllFailures_DeletesWarningsAndContinues()
		{
			Document doc = NewProject();
			int processed = 0;
			// Counts every message that reaches Revit's failure processing. Suppressed warnings
			// never arrive there.
			doc.Application.FailuresProcessing += (s, e) => processed += e.GetFailuresAccessor().GetFailureMessages().Count;
			LinTransaction t = TransactionManager.getTransaction(doc, "Failing");
			// Warnings posted after this are deleted at commit, so the transaction still commits
			// and the count stays 0.
			t.suppressAllFailures();
			doc.PostFailure(new FailureMessage("w1"));
			doc.PostFailure(new FailureMessage("w2"));
			t.commit();
			t.Dispose();
			Assert.Equal(TransactionStatus.Committed, t.getRevitTransaction().GetStatus());
			Assert.Equal(0, processed);

			// An error is no warning: it is left for Revit's failure processing.
			t = TransactionManager.getTransaction(doc, "Failing");
			t.suppressAllFailures();
			doc.PostFailure(new FailureMessage("w"));
			// Only the error reaches failure processing, which raises the count to 1.
			doc.PostFailure(new FailureMessage("e", FailureSeverity.Error));
			t.commit();
			t.Dispose();
			Assert.Equal(1, processed);
		}

		[Fact]
		public void Worksharing_CanEditElementAndLockedMessage()
		{
			Document doc = NewProject();
			View view = Add(doc, new View(ViewType.FloorPlan, "Plan"));
			// Ownership by another user has no effect until the document is workshared.
			WorksharingUtils.SetOwner(doc, view.Id, "other");
			Assert.True(doc.CanEditElement(view.Id));
			doc.IsWorkshared = true;
			Assert.False(doc.CanEditElement(view.Id));
			WorksharingUtils.SetOwner(doc, view.Id, doc.Application.Username);
			Assert.True(doc.CanEditElement(view.Id));
			// The project information element has no owner set and stays editable.
			Assert.True(doc.CanEditElement(doc.ProjectInformation.Id));
			// A null id and an invalid id throw different argument exceptions.
			Assert.Throws<ArgumentNullException>(() => doc.CanEditElement(null));
			Assert.Throws<ArgumentException>(() => doc.CanEditElement(ElementId.InvalidElementId));

			// The exception type is not public, so it is looked up by name and built by reflection
			// from the element. The element's name and id go into the message.
			Type locked = typeof(WorksharingExtensions).Assembly.GetType("pelriVio.UtilsMirror.Revit.Exceptions.ElementLockedException");
			var ex = (Exception)Activator.CreateInstance(locked, view);
			Assert.Equal("Element 'Plan' (" + view.Id + ") could not be modified. It is locked by another user.", ex.Message);
		}

		[Fact]
		public void SharedParamDescriptionReflector_DescribesOnlyWhereItsAssemblyIsLoaded()
		{
			// Each case in a fresh application domain: the reflector looks once per domain.
			Assert.Equal("|", InDomain(false));
			Assert.Equal("|about LIN_X", InDomain(true));
		}

		private static string InDomain(bool loadFirst)
		{
			// The new domain reuses the current setup, so it can load the test and library
			// assemblies.
			AppDomain domain = AppDomain.CreateDomain("reflector", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.SetData("loadFirst", loadFirst);
				// DoCallBack runs the static method inside the new domain. Values cross the
				// boundary only through SetData and GetData, because the domains share no statics.
				domain.DoCallBack(DescribeBeforeAndAfterLoading);
				return (string)domain.GetData("result");
			}
			finally
			{
				// Unloading drops the domain together with everything it loaded, including the
				// compiled assembly, so the next case starts from nothing.
				AppDomain.Unload(domain);
			}
		}

		private static void DescribeBeforeAndAfterLoading()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			// The reflector's getDescription is static and non-public, so it is reached by
			// reflection.
			MethodInfo describe = typeof(WorksharingExtensions).Assembly.GetType("pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamDescriptionReflector")
				.GetMethod("getDescription", BindingFlags.Static | BindingFlags.NonPublic);
			// With loadFirst false, the reflector is asked before the wrapper class exists and
			// returns an empty description. With loadFirst true, nothing is asked before loading.
			string before = (bool)domain.GetData("loadFirst") ? "" : (string)describe.Invoke(null, new object[] { "LIN_X" });
			// Compiles in memory a class named SharedParamDescriptionsWrapper with a static
			// getDescription. A GUID in the output name keeps each run's file apart.
			var options = new CompilerParameters { GenerateInMemory = true, OutputAssembly = Path.Combine(Path.GetTempPath(), "pelriVioCommonCpp" + Guid.NewGuid().ToString("N") + ".dll") };
			CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
				"public class SharedParamDescriptionsWrapper { public static string getDescription(string n) { return \"about \" + n; } }");
			Assert.NotNull(compiled.CompiledAssembly);
			// Only the file on disk is removed, and the compiled assembly stays loaded in the
			// domain.
			File.Delete(options.OutputAssembly);
			// The result is "before|after". Asking first yields "|", because the reflector does
			// not look again in the same domain. Asking only after loading yields "|about LIN_X".
			domain.SetData("result", before + "|" + (string)describe.Invoke(null, new object[] { "LIN_X" }));
		}
	}
}
