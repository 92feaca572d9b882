/*
 * Exception whose message names an element and its id and says that another user holds it, so it
 * cannot be modified.
 */
using Autodesk.Revit.DB;
using System;

namespace pelriVio.UtilsMirror.Revit.Exceptions
{
	internal class ElementLockedException : Exception
	{
		public ElementLockedException(Element element)
			: base($"Element '{element.Name}' ({element.Id}) could not be modified. It is locked by another user.")
		{
		}
	}
}
