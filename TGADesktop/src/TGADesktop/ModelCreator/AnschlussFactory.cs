/*
 * Turns an AnschlussEntity into a Revit connector element on a given planar face of a family
 * document. The entity's berechnungstyp code is looked up by three mapping methods, one each for
 * pipe, duct and electrical system types. Any code a method does not know falls back to that
 * kind's UndefinedSystemType. rohrKanalElektro then picks which ConnectorElement factory is
 * called, and duct connectors also take their profile from form. Size, direction and label
 * parameters are then written onto the new connector. Entities of kind eBefestigung yield no
 * connector at all.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;

namespace TGADesktop.ModelCreator
{
	internal class AnschlussFactory
	{
		public static ConnectorElement createAnschluss(AnschlussEntity anschlussEntity, Document familyDocument, Reference planarFaceReference)
		{
			ConnectorElement retVal = null;
			// Returning here happens before any lookup or change to the family document, so a
			// fastening entity leaves the document untouched.
			if (anschlussEntity.rohrKanalElektro == AnschlussEntity.ERohrKanalElektro.eBefestigung)
				return null;

			PipeSystemType? pipeSystemType = mapBerechnungstyp2PipeAnschlusstyp(anschlussEntity.berechnungstyp);
			DuctSystemType? ductSystemType = mapBerechnungstyp2DuctAnschlusstyp(anschlussEntity.berechnungstyp);
			ElectricalSystemType? electricalSystemType = mapBerechnungstyp2ElectricalAnschlusstyp(anschlussEntity.berechnungstyp);

			// All three types are looked up, though only the one matching rohrKanalElektro is
			// used. For example, berechnungstyp "VL" on an eKanal entity has no duct mapping and
			// gives an undefined-system duct connector.
			if (!pipeSystemType.HasValue)
				pipeSystemType = PipeSystemType.UndefinedSystemType;
			if (!ductSystemType.HasValue)
				ductSystemType = DuctSystemType.UndefinedSystemType;
			if (!electricalSystemType.HasValue)
				electricalSystemType = ElectricalSystemType.UndefinedSystemType;

			// Necessary Parameters for Pipe-, Duct- and Electrical-Connectors
			switch (anschlussEntity.rohrKanalElektro)
			{
				case AnschlussEntity.ERohrKanalElektro.eRohr:
					retVal = ConnectorElement.CreatePipeConnector(familyDocument, pipeSystemType.Value, planarFaceReference);
					break;

				case AnschlussEntity.ERohrKanalElektro.eKanal:
					switch (anschlussEntity.form)
					{
						case AnschlussEntity.EForm.eRund:
							retVal = ConnectorElement.CreateDuctConnector(familyDocument, ductSystemType.Value, ConnectorProfileType.Round, planarFaceReference);
							break;

						case AnschlussEntity.EForm.eOval:
							retVal = ConnectorElement.CreateDuctConnector(familyDocument, ductSystemType.Value, ConnectorProfileType.Oval, planarFaceReference);
							break;

						case AnschlussEntity.EForm.eRechteckig:
							retVal = ConnectorElement.CreateDuctConnector(familyDocument, ductSystemType.Value, ConnectorProfileType.Rectangular, planarFaceReference);
							break;

						// Any form other than round, oval or rectangular gets a round profile.
						default:
							retVal = ConnectorElement.CreateDuctConnector(familyDocument, ductSystemType.Value, ConnectorProfileType.Round, planarFaceReference);
							break;
					}
					break;

				case AnschlussEntity.ERohrKanalElektro.eElektro:
					retVal = ConnectorElement.CreateElectricalConnector(familyDocument, electricalSystemType.Value, planarFaceReference);
					break;

				case AnschlussEntity.ERohrKanalElektro.eBefestigung:
					break;

				// Kinds not listed above get a pipe connector.
				default:
					retVal = ConnectorElement.CreatePipeConnector(familyDocument, pipeSystemType.Value, planarFaceReference);
					break;
			}

			// Optional Parameters for Pipe-, Duct- and Electrical-Connectors
			try
			{
				// Rectangular and oval profiles get height and width, and round ones get the
				// diameter. Each size is clamped to at least 1 before Utils.MMtoFT, so a height of
				// 0 is set as 1. The ?. skips any parameter this connector does not have.
				switch (retVal.Shape)
				{
					case ConnectorProfileType.Rectangular:
					case ConnectorProfileType.Oval:
						// ADSK_CONNECTOR_HEIGHT
						retVal.get_Parameter(BuiltInParameter.RBS_CONNECTOR_HEIGHT)?.Set(Utils.MMtoFT(Math.Max(anschlussEntity.hoehe, 1)));
						// ADSK_CONNECTOR_WIDTH
						retVal.get_Parameter(BuiltInParameter.RBS_CONNECTOR_WIDTH)?.Set(Utils.MMtoFT(Math.Max(anschlussEntity.breite, 1)));
						break;
					case ConnectorProfileType.Round:
						// ADSK_CONNECTOR_DIAMETER
						retVal.get_Parameter(BuiltInParameter.CONNECTOR_DIAMETER)?.Set(Utils.MMtoFT(Math.Max(anschlussEntity.nenndurchmesser, 1)));
						break;
					case ConnectorProfileType.Invalid:
						break;
				}
				// ADSK_CONNECTOR_FLOWDIRECTION
				retVal.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DIRECTION)?.Set((int)anschlussEntity.eingangAusgang);
				// ADSK_CONNECTOR_DIRECTION
				retVal.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DIRECTION_PARAM)?.Set((int)anschlussEntity.eingangAusgang);
				// ADSK_CONNECTOR_TEXT (Anschlussbeschriftung)
				retVal.get_Parameter(BuiltInParameter.UNIFORMAT_CODE)?.Set(anschlussEntity.verwendungsBezeichnung);
			}
			catch (InvalidOperationException)
			{
				// An InvalidOperationException or NullReferenceException, from reading Shape or
				// from setting any size, direction or label parameter, makes the method return
				// null instead of the connector.
				return null;
			}
			catch (NullReferenceException)
			{
				return null;
			}

			return retVal;
		}

		/// <summary>
		/// The string switch is case-sensitive, so "kw" is not matched, and a null code falls to
		/// default. Four different codes all map to Sanitary.
		/// </summary>
		private static PipeSystemType? mapBerechnungstyp2PipeAnschlusstyp(string berechnungstyp)
		{
			switch (berechnungstyp)
			{
				case "KW":
					return PipeSystemType.DomesticColdWater;
				case "WW":
					return PipeSystemType.DomesticHotWater;
				case "SW":
				case "SWL":
				case "MW":
				case "RW":
					return PipeSystemType.Sanitary;
				case "VL":
					return PipeSystemType.SupplyHydronic;
				case "RL":
					return PipeSystemType.ReturnHydronic;
				default:
					return null;
			}
		}

		/// <summary>
		/// AUL and ZUL both give SupplyAir, so the two codes produce the same duct system type.
		/// </summary>
		private static DuctSystemType? mapBerechnungstyp2DuctAnschlusstyp(string berechnungstyp)
		{
			switch (berechnungstyp)
			{
				case "AUL":
					return DuctSystemType.SupplyAir;
				case "ZUL":
					return DuctSystemType.SupplyAir;
				case "ABL":
					return DuctSystemType.ReturnAir;
				case "FOL":
					return DuctSystemType.ExhaustAir;
				default:
					return null;
			}
		}

		private static ElectricalSystemType? mapBerechnungstyp2ElectricalAnschlusstyp(string berechnungstyp)
		{
			switch (berechnungstyp)
			{
				case "AEL":
					return ElectricalSystemType.SwitchingCircuit;
				case "AGA":
					return ElectricalSystemType.Data;
				default:
					return null;
			}
		}
	}
}
