/*
 * Holds one shared parameter's specification and connects it to the shared parameter file. It
 * renders itself as a PARAM line whose group column comes from the GroupEntity registered under
 * sGroupName, derives its Guid through GuidGenerator from group, name and type, and lazily
 * resolves and caches the matching ExternalDefinition from the application's open shared parameter
 * file. Both the group lookup and the file lookup go through the SharedParametersManager
 * singleton, so the group must be registered with GroupEntity.create before lines are written or
 * definitions are resolved.
 */
using Autodesk.Revit.DB;
using System;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	public class ParamEntity
	{
		/// <summary>
		/// Compared against ExternalDefinition.GUID when resolving the definition; fillGuid
		/// overwrites it with the derived value.
		/// </summary>
		public Guid guid;
		public String sParamName;
		/// <summary>
		/// Used both for the Guid derivation and for the data type keyword, so changing it without
		/// calling fillGuid leaves a Guid derived from the old type.
		/// </summary>
		public ParameterType dataType;
		/// <summary>
		/// Resolved to a GroupEntity by name on every use rather than held as a reference, so it
		/// must match a registered group name exactly.
		/// </summary>
		public String sGroupName;
		public String sDescription;
		/// <summary>
		/// Defaults to false through the constructor's optional argument and has no column in the
		/// PARAM line.
		/// </summary>
		public bool bIsTypeParam;
		/// <summary>
		/// Appears in toString and equals but has no column in the PARAM line.
		/// </summary>
		public BuiltInParameterGroup builtInParameterGroup;

		/// <summary>
		/// Holds the result of getExternalDefinition or the value given to setExternalDefinition;
		/// null means not yet resolved.
		/// </summary>
		private ExternalDefinition externalDefinition;

		public String toString()
		{
			// Pads each column left-aligned to 40 or 20 characters so that consecutive lines line
			// up; longer values are not cut and push the later columns right.
			return String.Format( "Param Name: {0,-40}, Guid: {1, -40}, Data Type: {2, -20}, BuiltInParamGroup: {3, -20}, Group: {4, -20}", sParamName, guid.ToString(), dataType.ToString(), builtInParameterGroup.ToString(), sGroupName );
		}
		
		/// <summary>
		/// True once a definition was set or found; it does not trigger a lookup itself.
		/// </summary>
		public bool hasExternalDefinition()
		{
			return externalDefinition != null;
		}

		/// <summary>
		/// Setting null clears the cache, so the next getExternalDefinition searches the file
		/// again.
		/// </summary>
		public void setExternalDefinition( ExternalDefinition extDef )
		{
			externalDefinition = extDef;
		}
		
		// this will look up the external definition if not yet present
		//
		public ExternalDefinition getExternalDefinition()
		{
			// A found definition is kept, so later calls skip reopening the file; a miss leaves
			// the field null, and the whole search runs again on the next call.
			if( externalDefinition == null )
			{
				// Opens the shared parameter file the Revit application is currently set to; when
				// it gives none, null is returned at once.
				DefinitionFile dfile = SharedParametersManager.getInstance().uiApp.Application.OpenSharedParameterFile();
				if( dfile == null )
					return null;
				
				GroupEntity g = null;
				
				// An unregistered sGroupName gives null, as a missing file does.
				SharedParametersManager.getInstance().groupsByName.TryGetValue( sGroupName, out g );
				if( g == null )
					return null;

				// Finds the group in the file by the registered group's name. The match within
				// that group is then made by Guid, not by parameter name, so an entry with a
				// different name but the same Guid is still found.
				DefinitionGroup dfileGroup = dfile.Groups[ g.sGroupName ];
				if( dfileGroup == null )
					return null;
				
				foreach( ExternalDefinition extDef in dfileGroup.Definitions )
				{
					if( extDef.GUID == guid )
					{
						externalDefinition = extDef;
						break;
					}
				}
			}

			return externalDefinition;
		}

		/// <summary>
		/// Stores the guid argument as given and leaves externalDefinition unresolved; fillGuid
		/// replaces the guid with the derived value.
		/// </summary>
		internal ParamEntity( String sGroupName, String sParamName, Guid guid, ParameterType dataType, BuiltInParameterGroup builtInParameterGroup, String sDescription, bool bIsTypeParam = false )
		{
			this.sGroupName = sGroupName;
			this.sParamName = sParamName;
			this.guid = guid;
			this.dataType = dataType;
			this.sDescription = sDescription;
			this.bIsTypeParam = bIsTypeParam;
			this.builtInParameterGroup = builtInParameterGroup;
		}
		
		public GroupEntity getGroup()
		{
			// Returns null when no group was registered under sGroupName.
			return GroupEntity.getByName( sGroupName );
		}

		public String getAsSharedParameterFileLine()
		{
			// The group must be registered, because its id fills a column; an unregistered name
			// makes g null, and reading g.id then throws a NullReferenceException.
			GroupEntity g = GroupEntity.getByName( sGroupName );

			// Columns in order: the Guid in hyphenated form, the parameter name, the data type
			// keyword, an empty column, the group id, "1", an empty column and "1". E.g. name
			// Width, type Length and group id 2 give PARAM, the Guid, Width, LENGTH, empty, 2, 1,
			// empty and 1, separated by tabs.
			String[] arr = {

					guid.ToString(),
					sParamName,
					getStringForEnum( dataType ),
					"",
					g.id + "",
					"1",
					"",
					"1"
					};

			// The string array binds to the params object[] of String.Format, so each element
			// fills one placeholder in order.
			return String.Format( "PARAM\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", arr );
		}

		/// <summary>
		/// Compares group name, parameter name, Guid, data type, description and built-in group.
		/// bIsTypeParam and the cached definition are not compared, so a type parameter and an
		/// instance parameter with otherwise equal fields count as equal.
		/// </summary>
		public bool equals( ParamEntity paramEntity )
		{
			if( paramEntity == null )
				return false;

			if( this == paramEntity )
				return true;

			if( sGroupName != paramEntity.sGroupName )
				return false;

			if( sParamName != paramEntity.sParamName )
				return false;

			if( guid != paramEntity.guid )
				return false;

			if( dataType != paramEntity.dataType )
				return false;

			if( sDescription != paramEntity.sDescription )
				return false;
			
			if( builtInParameterGroup != paramEntity.builtInParameterGroup )
				return false;

			return true;
		}

		/// <summary>
		/// Maps a Revit ParameterType to the keyword written in a PARAM line's data type column.
		/// Most keywords are the upper-case, underscore-separated enum name, but some differ; e.g.
		/// StructuralVelocity gives VELOCITY and ForcePerLength gives POINT_SPRING_COEFFICIENT. The
		/// checks run in order, and the first match returns.
		/// </summary>
		private static String getStringForEnum( ParameterType paramType )
		{
			if( ParameterType.Acceleration == paramType ) { return "ACCELERATION"; }
			if( ParameterType.Angle == paramType ) { return "ANGLE"; }
			if( ParameterType.Area == paramType ) { return "AREA"; }
			if( ParameterType.AreaForce == paramType ) { return "AREA_FORCE"; }
			if( ParameterType.AreaForcePerLength == paramType ) { return "AREA_SPRING_COEFFICIENT"; }
			if( ParameterType.BarDiameter == paramType ) { return "BAR_DIAMETER"; }
			if( ParameterType.ColorTemperature == paramType ) { return "COLOR_TEMPERATURE"; }
			if( ParameterType.CrackWidth == paramType ) { return "CRACK_WIDTH"; }
			if( ParameterType.Currency == paramType ) { return "CURRENCY"; }
			if( ParameterType.DisplacementDeflection == paramType ) { return "DISPLACEMENT/DEFLECTION"; }
			if( ParameterType.ElectricalApparentPower == paramType ) { return "ELECTRICAL_APPARENT_POWER"; }
			if( ParameterType.ElectricalCableTraySize == paramType ) { return "CABLETRAY_SIZE"; }
			if( ParameterType.ElectricalConduitSize == paramType ) { return "CONDUIT_SIZE"; }
			if( ParameterType.ElectricalCurrent == paramType ) { return "ELECTRICAL_CURRENT"; }
			if( ParameterType.ElectricalDemandFactor == paramType ) { return "ELECTRICAL_DEMAND_FACTOR"; }
			if( ParameterType.ElectricalEfficacy == paramType ) { return "ELECTRICAL_EFFICACY"; }
			if( ParameterType.ElectricalFrequency == paramType ) { return "ELECTRICAL_FREQUENCY"; }
			if( ParameterType.ElectricalIlluminance == paramType ) { return "ELECTRICAL_ILLUMINANCE"; }
			if( ParameterType.ElectricalLuminance == paramType ) { return "ELECTRICAL_LUMINANCE"; }
			if( ParameterType.ElectricalLuminousFlux == paramType ) { return "ELECTRICAL_LUMINOUS_FLUX"; }
			if( ParameterType.ElectricalLuminousIntensity == paramType ) { return "ELECTRICAL_LUMINOUS_INTENSITY"; }
			if( ParameterType.ElectricalPotential == paramType ) { return "ELECTRICAL_POTENTIAL"; }
			if( ParameterType.ElectricalPower == paramType ) { return "ELECTRICAL_POWER"; }
			if( ParameterType.ElectricalPowerDensity == paramType ) { return "ELECTRICAL_POWER_DENSITY"; }
			if( ParameterType.ElectricalResistivity == paramType ) { return "ELECTRICAL_RESISTIVITY"; }
			if( ParameterType.ElectricalTemperature == paramType ) { return "ELECTRICAL_TEMPERATURE"; }
			if( ParameterType.ElectricalWattage == paramType ) { return "ELECTRICAL_WATTAGE"; }
			if( ParameterType.Energy == paramType ) { return "ENERGY"; }
			if( ParameterType.FamilyType == paramType ) { return "FAMILYTYPE"; }
			if( ParameterType.FixtureUnit == paramType ) { return "FIXTUREUNIT"; }
			if( ParameterType.Force == paramType ) { return "FORCE"; }
			if( ParameterType.ForceLengthPerAngle == paramType ) { return "ROTATIONAL_POINT_SPRING_COEFFICIENT"; }
			if( ParameterType.ForcePerLength == paramType ) { return "POINT_SPRING_COEFFICIENT"; }
			if( ParameterType.HVACAirflow == paramType ) { return "HVAC_AIR_FLOW"; }
			if( ParameterType.HVACAirflowDensity == paramType ) { return "HVAC_AIRFLOW_DENSITY"; }
			if( ParameterType.HVACAirflowDividedByCoolingLoad == paramType ) { return "HVAC_AIRFLOW_DIVIDED_BY_COOLING_LOAD"; }
			if( ParameterType.HVACAirflowDividedByVolume == paramType ) { return "HVAC_AIRFLOW_DIVIDED_BY_VOLUME"; }
			if( ParameterType.HVACAreaDividedByCoolingLoad == paramType ) { return "HVAC_AREA_DIVIDED_BY_COOLING_LOAD"; }
			if( ParameterType.HVACAreaDividedByHeatingLoad == paramType ) { return "HVAC_AREA_DIVIDED_BY_HEATING_LOAD"; }
			if( ParameterType.HVACCoefficientOfHeatTransfer == paramType ) { return "HVAC_COEFFICIENT_OF_HEAT_TRANSFER"; }
			if( ParameterType.HVACCoolingLoad == paramType ) { return "HVAC_COOLING_LOAD"; }
			if( ParameterType.HVACCoolingLoadDividedByArea == paramType ) { return "HVAC_COOLING_LOAD_DIVIDED_BY_AREA"; }
			if( ParameterType.HVACCoolingLoadDividedByVolume == paramType ) { return "HVAC_COOLING_LOAD_DIVIDED_BY_VOLUME"; }
			if( ParameterType.HVACCrossSection == paramType ) { return "HVAC_CROSS_SECTION"; }
			if( ParameterType.HVACDensity == paramType ) { return "HVAC_DENSITY"; }
			if( ParameterType.HVACDuctInsulationThickness == paramType ) { return "HVAC_DUCT_INSULATION_THICKNESS"; }
			if( ParameterType.HVACDuctLiningThickness == paramType ) { return "HVAC_DUCT_LINING_THICKNESS"; }
			if( ParameterType.HVACDuctSize == paramType ) { return "HVAC_DUCT_SIZE"; }
			if( ParameterType.HVACEnergy == paramType ) { return "HVAC_ENERGY"; }
			if( ParameterType.HVACFactor == paramType ) { return "HVAC_FACTOR"; }
			if( ParameterType.HVACFriction == paramType ) { return "HVAC_FRICTION"; }
			if( ParameterType.HVACHeatGain == paramType ) { return "HVAC_HEAT_GAIN"; }
			if( ParameterType.HVACHeatingLoad == paramType ) { return "HVAC_HEATING_LOAD"; }
			if( ParameterType.HVACHeatingLoadDividedByArea == paramType ) { return "HVAC_HEATING_LOAD_DIVIDED_BY_AREA"; }
			if( ParameterType.HVACHeatingLoadDividedByVolume == paramType ) { return "HVAC_HEATING_LOAD_DIVIDED_BY_VOLUME"; }
			if( ParameterType.HVACPermeability == paramType ) { return "HVAC_PERMEABILITY"; }
			if( ParameterType.HVACPower == paramType ) { return "HVAC_POWER"; }
			if( ParameterType.HVACPowerDensity == paramType ) { return "HVAC_POWER_DENSITY"; }
			if( ParameterType.HVACPressure == paramType ) { return "HVAC_PRESSURE"; }
			if( ParameterType.HVACRoughness == paramType ) { return "HVAC_ROUGHNESS"; }
			if( ParameterType.HVACSlope == paramType ) { return "HVAC_SLOPE"; }
			if( ParameterType.HVACSpecificHeat == paramType ) { return "HVAC_SPECIFIC_HEAT"; }
			if( ParameterType.HVACSpecificHeatOfVaporization == paramType ) { return "HVAC_SPECIFIC_HEAT_OF_VAPORIZATION"; }
			if( ParameterType.HVACTemperature == paramType ) { return "HVAC_TEMPERATURE"; }
			if( ParameterType.HVACTemperatureDifference == paramType ) { return "HVAC_TEMPERATURE_DIFFERENCE"; }
			if( ParameterType.HVACThermalConductivity == paramType ) { return "HVAC_THERMAL_CONDUCTIVITY"; }
			if( ParameterType.HVACThermalMass == paramType ) { return "HVAC_THERMAL_MASS"; }
			if( ParameterType.HVACThermalResistance == paramType ) { return "HVAC_THERMAL_RESISTANCE"; }
			if( ParameterType.HVACVelocity == paramType ) { return "HVAC_VELOCITY"; }
			if( ParameterType.HVACViscosity == paramType ) { return "HVAC_VISCOSITY"; }
			if( ParameterType.Image == paramType ) { return "IMAGE"; }
			if( ParameterType.Integer == paramType ) { return "INTEGER"; }
			if( ParameterType.Length == paramType ) { return "LENGTH"; }
			if( ParameterType.LinearForce == paramType ) { return "LINEAR_FORCE"; }
			if( ParameterType.LinearForceLengthPerAngle == paramType ) { return "ROTATIONAL_LINEAR_SPRING_COEFFICIENT"; }
			if( ParameterType.LinearForcePerLength == paramType ) { return "LINEAR_SPRING_COEFFICIENT"; }
			if( ParameterType.LinearMoment == paramType ) { return "LINEAR_MOMENT"; }
			if( ParameterType.LoadClassification == paramType ) { return "LOADCLASSIFICATION"; }
			if( ParameterType.Mass == paramType ) { return "MASS"; }
			if( ParameterType.MassDensity == paramType ) { return "MASS_DENSITY"; }
			if( ParameterType.MassPerUnitArea == paramType ) { return "MASS_PER_UNIT_AREA"; }
			if( ParameterType.MassPerUnitLength == paramType ) { return "MASS_PER_UNIT_LENGTH"; }
			if( ParameterType.Material == paramType ) { return "MATERIAL"; }
			if( ParameterType.Moment == paramType ) { return "MOMENT"; }
			if( ParameterType.MomentOfInertia == paramType ) { return "MOMENT_OF_INERTIA"; }
			if( ParameterType.Number == paramType ) { return "NUMBER"; }
			if( ParameterType.NumberOfPoles == paramType ) { return "NOOFPOLES"; }
			if( ParameterType.Period == paramType ) { return "PERIOD"; }
			if( ParameterType.PipeDimension == paramType ) { return "PIPE_DIMENSION"; }
			if( ParameterType.PipeMass == paramType ) { return "PIPE_MASS"; }
			if( ParameterType.PipeMassPerUnitLength == paramType ) { return "PIPE_MASS_PER_UNIT_LENGTH"; }
			if( ParameterType.PipeInsulationThickness == paramType ) { return "PIPE_INSUlATION_THICKNESS"; }
			if( ParameterType.PipeSize == paramType ) { return "PIPE_SIZE"; }
			if( ParameterType.PipingDensity == paramType ) { return "PIPING_DENSITY"; }
			if( ParameterType.PipingFlow == paramType ) { return "PIPING_FLOW"; }
			if( ParameterType.PipingFriction == paramType ) { return "PIPING_FRICTION"; }
			if( ParameterType.PipingPressure == paramType ) { return "PIPING_PRESSURE"; }
			if( ParameterType.PipingRoughness == paramType ) { return "PIPING_ROUGHNESS"; }
			if( ParameterType.PipingSlope == paramType ) { return "PIPING_SLOPE"; }
			if( ParameterType.PipingTemperature == paramType ) { return "PIPING_TEMPERATURE"; }
			if( ParameterType.PipingVelocity == paramType ) { return "PIPING_VELOCITY"; }
			if( ParameterType.PipingViscosity == paramType ) { return "PIPING_VISCOSITY"; }
			if( ParameterType.PipingVolume == paramType ) { return "PIPING_VOLUME"; }
			if( ParameterType.Pulsation == paramType ) { return "PULSATION"; }
			if( ParameterType.ReinforcementArea == paramType ) { return "REINFORCEMENT_AREA"; }
			if( ParameterType.ReinforcementAreaPerUnitLength == paramType ) { return "REINFORCEMENT_AREA_PER_UNIT_LENGTH"; }
			if( ParameterType.ReinforcementCover == paramType ) { return "REINFORCEMENT_COVER"; }
			if( ParameterType.ReinforcementLength == paramType ) { return "REINFORCEMENT_LENGTH"; }
			if( ParameterType.ReinforcementSpacing == paramType ) { return "REINFORCEMENT_SPACING"; }
			if( ParameterType.ReinforcementVolume == paramType ) { return "REINFORCEMENT_VOLUME"; }
			if( ParameterType.Rotation == paramType ) { return "ROTATION"; }
			if( ParameterType.SectionArea == paramType ) { return "SECTION_AREA"; }
			if( ParameterType.SectionDimension == paramType ) { return "SECTION_DIMENSION"; }
			if( ParameterType.SectionModulus == paramType ) { return "SECTION_MODULUS"; }
			if( ParameterType.SectionProperty == paramType ) { return "SECTION_PROPERTY"; }
			if( ParameterType.Slope == paramType ) { return "SLOPE"; }
			if( ParameterType.Stress == paramType ) { return "STRESS"; }
			if( ParameterType.StructuralFrequency == paramType ) { return "STRUCTURAL_FREQUENCY"; }
			if( ParameterType.StructuralVelocity == paramType ) { return "VELOCITY"; }
			if( ParameterType.SurfaceArea == paramType ) { return "SURFACE_AREA"; }
			if( ParameterType.Text == paramType ) { return "TEXT"; }
			if( ParameterType.ThermalExpansionCoefficient == paramType ) { return "THERMAL_EXPANSION_COEFFICIENT"; }
			if( ParameterType.UnitWeight == paramType ) { return "UNIT_WEIGHT"; }
			if( ParameterType.URL == paramType ) { return "URL"; }
			if( ParameterType.Volume == paramType ) { return "VOLUME"; }
			if( ParameterType.WarpingConstant == paramType ) { return "WARPING_CONSTANT"; }
			if( ParameterType.Weight == paramType ) { return "WEIGHT"; }
			if( ParameterType.WeightPerUnitLength == paramType ) { return "WEIGHT_PER_UNIT_LENGTH"; }
			if( ParameterType.WireSize == paramType ) { return "WIRE_SIZE"; }
			if( ParameterType.YesNo == paramType ) { return "YESNO"; }

			// Any type not matched above, including ParameterType.Invalid, falls through to this
			// keyword.
			return "MULTILINETEXT"; // ParameterType.MultilineText
		}

		/// <summary>
		/// Derives the Guid from this entity's own group name, parameter name and data type.
		/// </summary>
		public bool fillGuid()
		{
			return fillGuid( sGroupName, sParamName, dataType );
		}

		/// <summary>
		/// Uses the arguments, not the fields, so the stored guid may come from values other than
		/// the entity's own. Because the hash is deterministic, calling it twice with the same
		/// values gives the same guid. It returns false only when GuidGenerator yields Guid.Empty.
		/// </summary>
		public bool fillGuid( String groupName, String paramName, ParameterType dataType )
		{
			guid = GuidGenerator.getGuid( groupName, paramName, dataType );

			return guid != Guid.Empty;
		}
	}
}
