/*
 * Checks that ProNode text survives a write and a read: the compact and the nice form of ToString,
 * fed to readFromString, give back the node name, escaped values, multi-valued attributes and
 * children. It also checks that a cursor over an attribute's values steps through them in order.
 */
using TGADesktop.telreTor;
using Xunit;

namespace TGADesktop.Tests
{
	public class ProNodeTests
	{
		[Fact]
		public void ToStringAndReadFromString_RoundTripValuesWithColonAndLineBreakAndChildren()
		{
			var node = new ProNode("Root");
			node.addAttr(new ProNodeAttr("Text", "a:b\r\nc"));
			var multi = new ProNodeAttr("Multi");
			multi.setValue("x");
			multi.setValue(2);
			node.addAttr(multi);
			var child = new ProNode("Child");
			child.addAttr(new ProNodeAttr("Size", "1.5"));
			node.addChild(child);

			string text = node.ToString(false, 0);
			// In the compact form a colon inside a value is written as ® and CR and LF as &r and
			// &n, so "a:b\r\nc" appears as "a®b&r&nc".
			Assert.Contains("Text:a®b&r&nc\r\n", text);

			foreach (bool nice in new[] { false, true })
			{
				var read = new ProNode("");
				Assert.True(read.readFromString(node.ToString(nice, 0)));
				Assert.Equal("Root", read.m_strName);
				Assert.Equal("a:b\r\nc", read.getStrAttrValue("Text"));
				// Values come back as strings, so the integer 2 set on Multi reads as "2".
				Assert.Equal(new object[] { "x", "2" }, read.getAttrByName("Multi").values.ToArray());
				Assert.Equal(1.5, read.findChild("Child").getDblAttrValue("Size"));
				// Whichever form was read, writing the result compactly reproduces the original
				// text exactly.
				Assert.Equal(text, read.ToString(false, 0));
			}
			// Text without a bracketed node header is refused.
			Assert.False(new ProNode("").readFromString("no node"));
		}

		[Fact]
		public void ProNodeAttr_SubStringCursorWalksValuesAndStopsAtTheEnd()
		{
			var read = new ProNode("");
			read.readFromString("[DwgHdlMap]\r\nDrawing:match:uid\r\n[ENDE_DwgHdlMap]");
			ProNodeAttr attr = read.getFirstAttr();
			string first = null, second = null, third = "kept";
			attr.getSubStringReset();
			attr.getSubString(ref first);
			attr.getSubString(ref second);
			// Past the last value the cursor leaves the ref argument as it was, so third keeps
			// "kept".
			attr.getSubString(ref third);
			Assert.Equal("match", first);
			Assert.Equal("uid", second);
			Assert.Equal("kept", third);
			// Reset puts the cursor back on the first value after the attribute name.
			attr.getSubStringReset();
			attr.getSubString(ref third);
			Assert.Equal("match", third);
			Assert.Null(read.getNextAttr());
		}
	}
}
