/*
 * Wraps one parameter value to be written to Revit, in one of two forms: a ParamEntity built from
 * group, name, GUID, data type, built-in group and description, or an existing Revit Parameter.
 * The dual-access properties read from whichever form is set, checking the ParamEntity first, and
 * return empty or invalid values when neither is set. getCopy rebuilds a wrapper of the same form
 * that keeps the creation mode and type-or-instance choice. getAsSharedParameterFileLine and
 * toString pass through to ParamEntity, building a temporary one for the Revit Parameter form.
 */
using System;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	internal class ParamToBeWritten
	{
		public bool					ParamWasMapped;
		public ParamEntity			paramEntity;
		/// <summary>
		/// Set only by the Parameter constructor, which leaves paramEntity null, so each wrapper
		/// uses one form.
		/// </summary>
		public Parameter			plainRevitParam;
		/// <summary>
		/// Holds the external definition for the Revit Parameter form only; the ParamEntity form
		/// keeps its own through setExternalDefinition.
		/// </summary>
		public ExternalDefinition	extDef;
		public string				sValue;
		/// <summary>
		/// Nullable because the Parameter constructor leaves it unset, while the entity
		/// constructors always assign it.
		/// </summary>
		public EUnit?				eUnit;
		/// <summary>
		/// The first constructor leaves this and typeOrInstanceParameter at their defaults; only
		/// the second constructor assigns them.
		/// </summary>
		public WritingTransaction_v2.ECreationMode		creationMode;
		public WritingTransaction_v2.ETypeOrInstance	typeOrInstanceParameter;
		public Parameter			targetRevitParam;

		public ParamToBeWritten(string			sGroupName,
							 string				sName,
							 string				sValue,
							 Guid				guid,
							 ParameterType		paramType,
							 BuiltInParameterGroup	builtInParameterGroup,
							 string				sDescription,
							 EUnit				eUnit = EUnit.eUnitText,
							 bool				bIsTypeParam = false)
		{
			this.paramEntity = new ParamEntity(sGroupName, sName, guid, paramType, builtInParameterGroup, sDescription, bIsTypeParam);
			this.sValue		 = sValue;
			this.eUnit		 = eUnit;
		}

		/// <summary>
		/// The predefined form with the type-or-instance choice and the creation mode of
		/// WritingTransaction_v2; a type parameter is one that eType names.
		/// </summary>
		public ParamToBeWritten(string sGroupName, string sName, string sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup, string sDescription, EUnit eUnit,
							 WritingTransaction_v2.ETypeOrInstance eTypeOrInstance, WritingTransaction_v2.ECreationMode eCreationMode)
			: this(sGroupName, sName, sValue, guid, paramType, builtInParameterGroup, sDescription, eUnit, eTypeOrInstance == WritingTransaction_v2.ETypeOrInstance.eType)
		{
			// Kept alongside the flag handed to ParamEntity so that getCopy can pass the enum
			// choice to the copy.
			this.typeOrInstanceParameter = eTypeOrInstance;
			this.creationMode = eCreationMode;
		}

		public ParamToBeWritten(Parameter p)
		{
			// sValue, eUnit and paramEntity stay null here, so every property reads from this
			// Parameter.
			this.plainRevitParam = p;
		}

		public ParamToBeWritten getCopy()
		{
			// The copy builds a new ParamEntity and reads eUnit.Value, so eUnit must be non-null
			// for this form. For either form it gets neither extDef nor targetRevitParam, and the
			// Parameter form also drops sValue.
			if (paramEntity != null)
				return new ParamToBeWritten(paramEntity.sGroupName, paramEntity.sParamName, sValue, paramEntity.guid, paramEntity.dataType, paramEntity.builtInParameterGroup, paramEntity.sDescription, eUnit.Value, paramEntity.bIsTypeParam) { creationMode = creationMode, typeOrInstanceParameter = typeOrInstanceParameter };
			if (plainRevitParam != null)
				return new ParamToBeWritten(plainRevitParam) { creationMode = creationMode, typeOrInstanceParameter = typeOrInstanceParameter };
			return null;
		}

		#region dual access
		/// <summary>
		/// A wrapped Revit Parameter has no group of its own here and reports THIRD_PARTY.
		/// </summary>
		public string	groupName	{ get { if (paramEntity != null) return paramEntity.sGroupName; return SharedParamDefs.ParamGroups.THIRD_PARTY; } }
		public string	paramName	{ get { if (paramEntity != null) return paramEntity.sParamName; if (plainRevitParam != null) return plainRevitParam.Definition.Name; return ""; } }
		/// <summary>
		/// A model parameter that is not shared has no GUID and gives Guid.Empty, as a wrapper with
		/// neither form set does.
		/// </summary>
		public Guid		guid		{ get { if (paramEntity != null) return paramEntity.guid;		if (plainRevitParam != null && plainRevitParam.IsShared) return plainRevitParam.GUID;       return Guid.Empty; } }
		public ParameterType dataType { get { if (paramEntity != null) return paramEntity.dataType; if (plainRevitParam != null) return plainRevitParam.Definition.ParameterType; return ParameterType.Invalid; } }
		public BuiltInParameterGroup builtInParameterGroup { get { if (paramEntity != null) return paramEntity.builtInParameterGroup; if (plainRevitParam != null) return plainRevitParam.Definition.ParameterGroup; return BuiltInParameterGroup.INVALID; } }
		public string	description { get { if (paramEntity != null) return paramEntity.sDescription; return ""; } }
		public ParameterType paramType { get { if (paramEntity != null) return paramEntity.dataType; if (plainRevitParam != null) return plainRevitParam.Definition.ParameterType; return ParameterType.Invalid; } }
		/// <summary>
		/// For the Revit Parameter form this only tells whether extDef has been assigned through
		/// the setter.
		/// </summary>
		public bool hasExternalDefinition { get { if (paramEntity != null) return paramEntity.hasExternalDefinition(); if (plainRevitParam != null) return (extDef != null); return false; } }
		public ExternalDefinition externalDefinition { get {
				 if (paramEntity			!= null) return				paramEntity.getExternalDefinition();
				 if (plainRevitParam		!= null) return				extDef;
			     return	null;
			} set {
				 // With neither form set, the assigned value is discarded.
				 if (paramEntity			!= null)					paramEntity.setExternalDefinition(value);
				 if (plainRevitParam		!= null)					extDef = value;
			} }
		
		public string getAsSharedParameterFileLine()
		{
			if (paramEntity != null)
				return paramEntity.getAsSharedParameterFileLine();
			if (plainRevitParam != null)
			{
				//Build dummy param entity for accessing GetAsSharedParameterFileLine()
				ParamEntity shim = new ParamEntity(groupName, paramName, guid, paramType, builtInParameterGroup, description, false);
				// The shim takes THIRD_PARTY as its group, an empty description and false for the
				// type flag, whatever the wrapped Parameter is.
				return shim.getAsSharedParameterFileLine();
			}			
			return "";
		}

		/// <summary>
		/// Lower-case name, so it does not override object.ToString and must be called directly.
		/// </summary>
		public string toString()
		{
			if (paramEntity != null)
				return paramEntity.toString();
			if (plainRevitParam != null)
			{
				//Build dummy param entity for accessing ToString()
				ParamEntity shim = new ParamEntity(groupName, paramName, guid, paramType, builtInParameterGroup, description, false);
				return shim.toString();
			}
			return "";
		}
		#endregion	//#region dual access
	}
}
