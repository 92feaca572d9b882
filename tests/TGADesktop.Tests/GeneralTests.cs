/*
 * Checks utility classes that run without Revit: number parsing and formatting, MD5 hashing and
 * its base-32 form, family id building, file logging, a cleanup run on dispose, and a named
 * keep-alive timer. Each test calls the static or constructed API directly and asserts on the
 * strings, counters or file it produces.
 */
using System;
using System.IO;
using System.Threading;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Cryptography;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using Xunit;

namespace TGADesktop.Tests
{
	public class GeneralTests
	{
		[Fact]
		public void LinConvert_ReadsDotAndCommaAndRefusesMixedSeparators()
		{
			// Formatting uses a dot as the decimal separator, and with 2 digits 1234.5678 rounds
			// to 1234.57.
			Assert.Equal("-1234.5", LinConvert.doubleToString(-1234.5));
			Assert.Equal("1234.57", LinConvert.doubleToString(1234.5678, 2));
			// A comma is read as a decimal separator too, and a blank string reads as 0.
			Assert.Equal(-1.2, LinConvert.stringToDouble("-1,2"));
			Assert.Equal(0.0, LinConvert.stringToDouble(" "));
			// A number holding both a dot and a comma is not convertible.
			Assert.False(LinConvert.isConvertableToDouble("100.000,00"));
			// Runs the class's own built-in checks.
			Assert.True(LinConvert.executeUnitTests());
		}

		[Fact]
		public void Hashing_Md5AndBase32()
		{
			// The standard MD5 hex digest of "abc".
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hashing.md5("abc"));
			string h = Hashing.md5Base32("abc", 7);
			Assert.Equal(7, h.Length);
			// The base-32 form uses the 32 characters 0-9 and a-v and is cut to the requested 7.
			Assert.Matches("^[0-9a-v]{7}$", h);
			// A requested length of 22 yields an empty string.
			Assert.Equal("", Hashing.md5Base32("abc", 22));
		}

		[Fact]
		public void LinFamilyId_SortsAccessoriesAppliesManufacturerRuleAndLowDetail()
		{
			// The accessories "b; a;;a" are trimmed, empty and duplicate entries are dropped and
			// the rest sorted, giving the same id as "a;b".
			string a = LinFamilyId.createId("Kermi", "A1", "Heizkörper", "b; a;;a", "f.dwg", "", "", "h", false);
			string b = LinFamilyId.createId("Kermi", "A1", "Heizkörper", "a;b", "f.dwg", "", "", "h", false);
			Assert.Equal(a, b);
			// The id starts with the short description, then the manufacturer, then '#'.
			Assert.StartsWith("Heizkörper - Kermi #", a);
			// The short description already names the manufacturer: it is not added again.
			Assert.StartsWith("Kermi Heizkörper #", LinFamilyId.createId("Kermi", "A1", "Kermi Heizkörper", "", "f.dwg", "", "", "h", false));
			// The low-detail flag appends " (LowDetail)" to an otherwise identical id.
			string low = LinFamilyId.createId("Kermi", "A1", "Heizkörper", "a;b", "f.dwg", "", "", "h", true);
			Assert.EndsWith("# (LowDetail)", low);
			Assert.Equal(a + " (LowDetail)", low);
			// A blank short description leaves only the manufacturer before '#'.
			Assert.StartsWith("Kermi #", LinFamilyId.createId("Kermi", "A1", " ", "", "f.dwg", "", "", "h", false));
		}

		[Fact]
		public void LinFamilyId_TheManufacturerIdIsCleanedLikeTheOthers()
		{
			// Without a short text, or with one too long for the other ids, the id is the manufacturer's: a family and file name.
			Assert.StartsWith("Danfoss A S #", LinFamilyId.createId("Danfoss A/S", "A1", "", "", "f.dwg", "", "", "h", false));
			// A 150-character short text also falls back to the manufacturer, and in both cases
			// the slash in the manufacturer name becomes a space.
			Assert.StartsWith("Danfoss A S #", LinFamilyId.createId("Danfoss A/S", "A1", new string('x', 150), "", "f.dwg", "", "", "h", false));
		}

		[Fact]
		public void Logger_WritesItsFile()
		{
			string path = Path.GetTempPath() + @"pelriVio\log_modelCreatorWeb.txt";
			// A fresh GUID makes the line unique, so text left in the file by an earlier run
			// cannot pass the check.
			string line = "test line " + Guid.NewGuid();
			Logger.getByEnum(Logger.ELogFile.eCsModelCreatorWeb).log(line);
			Assert.Contains(line, File.ReadAllText(path));
		}

		[Fact]
		public void ScopeCleaner_RunsCleanupOnDispose()
		{
			int runs = 0;
			// The cleanup has not run inside the block; leaving the block disposes the cleaner and
			// runs it exactly once.
			using (new ScopeCleaner(() => runs++))
				Assert.Equal(0, runs);
			Assert.Equal(1, runs);
		}

		[Fact]
		public void KeepAliveTimer_FiresOnceAndDisposeCancels()
		{
			int inits = 0, cleanups = 0;
			using (var fired = new ManualResetEventSlim())
			{
				// The first timer named t1 uses a 50 ms interval, runs its init, and sets the
				// event in its cleanup.
				new KeepAliveTimer("t1", 50, () => inits++, () => { cleanups++; fired.Set(); });
				// A second timer of the same name only changes the interval.
				new KeepAliveTimer("t1", 60, () => inits++, () => cleanups += 10);
				// Waits up to 5 s for the cleanup; afterwards inits and cleanups are each 1, so
				// the second timer's callbacks, whose cleanup would add 10, never ran.
				Assert.True(fired.Wait(5000));
			}
			Assert.Equal(1, inits);
			Assert.Equal(1, cleanups);

			int cancelled = 0;
			// Disposed at once, and 300 ms (three intervals) later its cleanup still has not run.
			new KeepAliveTimer("t2", 100, () => { }, () => cancelled++).Dispose();
			Thread.Sleep(300);
			Assert.Equal(0, cancelled);
		}
	}
}
