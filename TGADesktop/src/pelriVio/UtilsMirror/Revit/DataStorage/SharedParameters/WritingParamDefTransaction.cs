/*
 * Queues parameter definitions by name only. Each one goes into the THIRD_PARTY group with an
 * empty value, Guid.Empty, an invalid type and built-in group, an undefined unit and instance
 * scope. addParamByName returns the transaction so calls can be chained.
 */
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	public class WritingParamDefTransaction : WritingTransaction
	{
		public WritingParamDefTransaction( UIApplication uiApp )
			: base( uiApp )
		{
		}

		public WritingParamDefTransaction addParamByName( String sName )
		{
			ParamToBeWritten ptbw = new ParamToBeWritten(
				SharedParamDefs.ParamGroups.THIRD_PARTY, sName, "", Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, "", EUnit.eUnitUndefined, false );

			paramsToBeWritten.Add( ptbw );

			return this;
		}
	}
}
