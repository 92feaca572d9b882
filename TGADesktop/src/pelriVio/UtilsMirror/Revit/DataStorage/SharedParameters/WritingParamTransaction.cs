/*
 * Collects parameters with values into the inherited paramsToBeWritten list, targeting either one
 * element or a document's internal definitions depending on the constructor used. Each add method
 * returns the transaction so calls can be chained.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using System;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	public class WritingParamTransaction : WritingTransaction
	{
		public WritingParamTransaction( UIApplication uiApp, Element elementToStoreDataTo )
			: base( uiApp, elementToStoreDataTo )
		{
		}

		public WritingParamTransaction( UIApplication uiApp, Document documentToWriteInternalDefinitionsTo )
			: base( uiApp, documentToWriteInternalDefinitionsTo )
		{
		}

		public WritingParamTransaction addParamByEnum( SharedParamDefs.EParams eParam, String sValue, EUnit eUnit = EUnit.eUnitText )
		{
			// The enum member's name becomes the parameter name, so a member X is queued under the
			// name "X".
			return addParamByName( eParam.ToString(), sValue, eUnit );
		}

		public WritingParamTransaction addParamByName( String sName, String sValue, EUnit eUnit = EUnit.eUnitText )
		{
			// Forwards with Guid.Empty, an invalid type and built-in group, and instance scope;
			// the full overload places every entry in the THIRD_PARTY group.
			return addParamByName( sName, sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, false );
		}

		public WritingParamTransaction addParamByName( String sName, String sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup, EUnit eUnit = EUnit.eUnitText, bool bIsTypeParam = false )
		{
			ParamToBeWritten ptbw = new ParamToBeWritten( SharedParamDefs.ParamGroups.THIRD_PARTY, sName, sValue, guid, paramType, builtInParameterGroup, "", eUnit, bIsTypeParam );

			paramsToBeWritten.Add( ptbw );

			return this;
		}

		public WritingParamTransaction addParam( Parameter p )
		{
			// Builds the entry from an existing Revit parameter instead of from a name and a
			// value.
			ParamToBeWritten ptbw = new ParamToBeWritten( p );

			paramsToBeWritten.Add( ptbw );

			return this;
		}
	}
}
