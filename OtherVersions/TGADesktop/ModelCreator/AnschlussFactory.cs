/*
 * Turns one AnschlussEntity into a Revit ConnectorElement on a planar face of a family document,
 * or returns null. The entity's medium decides between a pipe, duct or electrical connector, and
 * for ducts its form chooses the profile. The calculation-type code is mapped separately to a
 * pipe, a duct and an electrical system type, each falling back to UndefinedSystemType. Size,
 * direction and usage label are then written into built-in parameters. Two exceptions in that step
 * make the method return null, even though the connector was already created.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;


namespace TGADesktop.ModelCreator
{
    class AnschlussFactory
    {
        /// <summary>
        /// The Create calls add an element, so this must run inside an open transaction on the
        /// family document, as Revit requires. A null result means either a fastening point or a
        /// failure while setting parameters, and callers must handle both.
        /// </summary>
        static public ConnectorElement createAnschluss(AnschlussEntity anschlussEntity, 
            Document familyDocument,
            Reference planarFaceReference)
        {
            ConnectorElement anschluss = null;

            // Befestigungspunkte werden verworfen
            if (anschlussEntity.rohrKanalElektro == AnschlussEntity.ERohrKanalElektro.eBefestigung)
                return null; 

            //
            // Mapping auf Revit-Systemtyp Rohr/Leitung bzw. Kanal/Luft
            PipeSystemType? pipeAnschlusstyp = mapBerechnungstyp2PipeAnschlusstyp(anschlussEntity.berechnungstyp);
            // All three mappings run for every code, but only the one matching the medium is used
            // below. For example, "VL" gives SupplyHydronic for pipes, while the duct and
            // electrical lookups return null and become undefined.
            DuctSystemType? ductAnschlusstyp = mapBerechnungstyp2DuctAnschlusstyp(anschlussEntity.berechnungstyp);
            ElectricalSystemType? electricalAnschlusstyp = mapBerechnungstyp2ElectricalAnschlusstyp(anschlussEntity.berechnungstyp);

            if (pipeAnschlusstyp == null)
                pipeAnschlusstyp = PipeSystemType.UndefinedSystemType;
            if (ductAnschlusstyp == null)
                ductAnschlusstyp = DuctSystemType.UndefinedSystemType;
            if (electricalAnschlusstyp == null)
                electricalAnschlusstyp = ElectricalSystemType.UndefinedSystemType;

            //
            // Anschluss anlegen
            switch (anschlussEntity.rohrKanalElektro)
            {
                case AnschlussEntity.ERohrKanalElektro.eRohr:
                    anschluss = ConnectorElement.CreatePipeConnector(familyDocument, (PipeSystemType)pipeAnschlusstyp, planarFaceReference);
                    break;
                case AnschlussEntity.ERohrKanalElektro.eKanal:
                    // The profile comes from the entity's form. Pipe and electrical connectors
                    // take no profile argument here.
                    switch (anschlussEntity.form)
                    {
                        case AnschlussEntity.EForm.eRund:
                            anschluss = ConnectorElement.CreateDuctConnector(familyDocument, (DuctSystemType)ductAnschlusstyp, ConnectorProfileType.Round, planarFaceReference);
                            break;
                        case AnschlussEntity.EForm.eOval:
                            anschluss = ConnectorElement.CreateDuctConnector(familyDocument, (DuctSystemType)ductAnschlusstyp, ConnectorProfileType.Oval, planarFaceReference);
                            break;
                        case AnschlussEntity.EForm.eRechteckig:
                            anschluss = ConnectorElement.CreateDuctConnector(familyDocument, (DuctSystemType)ductAnschlusstyp, ConnectorProfileType.Rectangular, planarFaceReference);
                            break;
                        default:
                            anschluss = ConnectorElement.CreateDuctConnector(familyDocument, (DuctSystemType)ductAnschlusstyp, ConnectorProfileType.Round, planarFaceReference);
                            break;
                    }
                    break;
                case AnschlussEntity.ERohrKanalElektro.eElektro:
                    anschluss = ConnectorElement.CreateElectricalConnector(familyDocument, (ElectricalSystemType)electricalAnschlusstyp, planarFaceReference);
                    break;
                case AnschlussEntity.ERohrKanalElektro.eBefestigung:
                    break;
            }

            
            //
            // Parameter füllen - hier müssen wir die internen Revit-Displayeinheiten nehmen
            try
            {
                // The Shape read back from the created connector decides which size parameters are
                // written. Sizes are raised to at least 1 before conversion, so hoehe 0 is written
                // as MMtoFT(1) and a missing size never reaches Revit as zero.
                switch (anschluss.Shape)
                {
                    case ConnectorProfileType.Oval:
                    case ConnectorProfileType.Rectangular:
                        // The casts select built-in parameters by their numeric value: height goes
                        // to one and width to the other. The ?. operator skips a parameter the
                        // connector does not have.
                        anschluss.get_Parameter((BuiltInParameter)(-1133404))?.Set(Utils.MMtoFT(Math.Max(anschlussEntity.hoehe, 1)));
                        anschluss.get_Parameter((BuiltInParameter)(-1133403))?.Set(Utils.MMtoFT(Math.Max(anschlussEntity.breite, 1)));
                        break;
                    case ConnectorProfileType.Round:
                        // Round profiles use nenndurchmesser only, not durchmesser.
                        anschluss.get_Parameter((BuiltInParameter)(-1133415))?.Set(Utils.MMtoFT(Math.Max(anschlussEntity.nenndurchmesser, 1)));
                        break;
                    case ConnectorProfileType.Invalid:
                        break;
                }
                // The direction enum is written as its integer (0 undefined, 1 input, 2 output)
                // into two parameters, and whichever of them the connector has receives it.
                anschluss.get_Parameter((BuiltInParameter)(-1140248))?.Set((int)anschlussEntity.eingangAusgang);
                anschluss.get_Parameter((BuiltInParameter)(-1140219))?.Set((int)anschlussEntity.eingangAusgang);
                // The usage label may be null when the attribute was absent; it is passed to Set
                // unchanged.
                anschluss.get_Parameter((BuiltInParameter)(-1140000))?.Set(anschlussEntity.verwendungsBezeichnung);
            }
            catch (InvalidOperationException) // bei zu kleinen Anschlüssen wird das Parameter Shape nicht gesetzt!
            {
                return null; // hier die Sache abbrechen!
            }
            catch (NullReferenceException) // das Übergeben von Instanzparameter using familyDocument.FamilyManager verursacht bei Connectorelementen eine NullReferenceException
            {
                return null; // hier die Sache abbrechen!
            }
            return anschluss;
        }

        /// <summary>
        /// Several drainage-type codes share Sanitary. Any other code, including null, returns
        /// null, which the caller turns into UndefinedSystemType.
        /// </summary>
        static private PipeSystemType? mapBerechnungstyp2PipeAnschlusstyp(string berechnungstyp)
        {
            switch (berechnungstyp)
            {
                case "KW": return PipeSystemType.DomesticColdWater;
                case "WW": return PipeSystemType.DomesticHotWater;
                case "SW":
                case "SWL":
                case "MW":
                case "RW": return PipeSystemType.Sanitary;
                case "VL": return PipeSystemType.SupplyHydronic;
                case "RL": return PipeSystemType.ReturnHydronic;
                default: return null;
            }
        }

        /// <summary>
        /// Both "AUL" and "ZUL" map to SupplyAir, so the two codes produce the same duct system
        /// type.
        /// </summary>
        static private DuctSystemType? mapBerechnungstyp2DuctAnschlusstyp(string berechnungstyp)
        {
            switch (berechnungstyp)
            {
                case "AUL": return DuctSystemType.SupplyAir;
                case "ZUL": return DuctSystemType.SupplyAir;
                case "ABL": return DuctSystemType.ReturnAir;
                case "FOL": return DuctSystemType.ExhaustAir;
                default: return null;
            }
        }

        /// <summary>
        /// Only two codes are known for electrical connectors; any other code leaves the system
        /// type undefined.
        /// </summary>
        static private ElectricalSystemType? mapBerechnungstyp2ElectricalAnschlusstyp(string berechnungstyp)
        {
            switch (berechnungstyp)
            {
                case "AEL": return ElectricalSystemType.PowerBalanced;
                case "AGA": return ElectricalSystemType.Data;
                default: return null;
            }
        }
        
        
    }
}
