/*
 * Holds one connection point of a model part (its size, cross-section form, placement frame and
 * classification), filled from a ProNode's named attributes by readInViaProNode and copyable
 * through Clone. ModelEntity.readInViaProNode creates one instance for each child node named
 * "Anschluss", calls readInViaProNode on it once and adds it to its anschluesse list. Fields are
 * public and keep their defaults for any attribute that is absent, so a connection read from a
 * sparse node mixes parsed and default values.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
using TGADesktop.telreTor;

namespace TGADesktop.ModelCreator
{
    internal class AnschlussEntity : ICloneable
    {
        /// <summary>
        /// Member order fixes the numeric values, so a form that was never read is eRechteckig
        /// (value 0), while an unrecognised "Form" string maps to eRund instead.
        /// </summary>
        public enum EForm {
            eRechteckig,
            eOval,
            eRund,
        };

        /// <summary>
        /// Values are explicit so that the zero default of a new instance is eUndefiniert; a
        /// connection read from a node without an "EingangAusgang" attribute is therefore neither
        /// input nor output.
        /// </summary>
        public enum EEingangAusgang {
            eEingang = 1,
            eAusgang = 2,
            eUndefiniert = 0,
        }

        /// <summary>
        /// eRohr is value 0, so the unset default and the fallback for an unrecognised "RohrKanal"
        /// string give the same result.
        /// </summary>
        public enum ERohrKanalElektro {
            eRohr,
            eKanal,
            eElektro,
            eBefestigung,
        };

        public double nenndurchmesser;
        public double durchmesser;
        public double breite;
        public double hoehe;
        public EForm form;
        /// <summary>
        /// Placement frame of the connection: origin plus two axis vectors, each null until the
        /// matching "…XYZ" attribute is read; Clone keeps a null as null.
        /// </summary>
        public XYZ ursprung;
        public XYZ xAchse;
        public XYZ yAchse;
        public String berechnungstyp;
        public String verwendungsBezeichnung;
        public int switchPunktNummer;
        public EEingangAusgang eingangAusgang;
        public ERohrKanalElektro rohrKanalElektro;

        /// <summary>
        /// Copies every field. The three vectors are rebuilt as the zero vector plus the source, so
        /// the clone does not hold the same XYZ objects; a null vector stays null.
        /// </summary>
        public object Clone()
        {
            AnschlussEntity cloned = new AnschlussEntity();
            cloned.nenndurchmesser = this.nenndurchmesser;
            cloned.durchmesser = this.durchmesser;
            cloned.breite = this.breite;
            cloned.hoehe = this.hoehe;
            cloned.form = this.form;
            cloned.ursprung = this.ursprung == null ? null : new XYZ()+this.ursprung;
            cloned.xAchse = this.xAchse == null ? null : new XYZ()+this.xAchse;
            cloned.yAchse= this.yAchse == null ? null : new XYZ()+this.yAchse;
            cloned.berechnungstyp = this.berechnungstyp;
            cloned.verwendungsBezeichnung = this.verwendungsBezeichnung;
            cloned.switchPunktNummer = this.switchPunktNummer;
            cloned.eingangAusgang = this.eingangAusgang;
            cloned.rohrKanalElektro = this.rohrKanalElektro;
            return cloned;
        }

        /// <summary>
        /// Walks the node's attributes in order and assigns the field whose name matches exactly;
        /// unlisted names are ignored, and when a name repeats the later attribute wins because
        /// each case overwrites. Decimal text goes through LinConvert.stringToDouble, while the
        /// switch point number uses Convert.ToInt32, which returns 0 for a null string and throws
        /// FormatException for non-numeric text, ending the whole read.
        /// </summary>
        public void readInViaProNode(ProNode proNode)
        {
            foreach (ProNodeAttr currentProAttr in proNode.m_attrs)
            {
                // Attributes without values are skipped, so every case below may read m_values[0];
                // such an attribute leaves the field at its previous value.
                if (currentProAttr.m_values.Count < 1)
                {
                    continue;
                }

                switch (currentProAttr.m_strName)
                {
                    case "Nenndurchmesser":
                        nenndurchmesser = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        break;
                    case "Durchmesser":
                        durchmesser = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        break;
                    case "Breite":
                        breite = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        break;
                    case "Hoehe":
                        hoehe = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        break;
                    case "Form":
                        // The match is exact and case-sensitive, so for example "rund" or "Kreis"
                        // fall to the default and become eRund.
                        switch (currentProAttr.m_values[0] as string)
                        {
                            case "Rechteckig":
                                form = EForm.eRechteckig;
                                break;
                            case "Oval":
                                form = EForm.eOval;
                                break;
                            case "Rund":
                                form = EForm.eRund;
                                break;
                            default:
                                form = EForm.eRund;
                                break;
                        }
                        break;
                    // Each vector case reads the first three values as x, y and z, so for example
                    // the values "0", "1", "0" produce XYZ(0, 1, 0) and replace any earlier
                    // vector.
                    case "UrsprungXYZ":
                        double x, y, z;
                        x = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        y = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[1] as string);
                        z = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[2] as string);
                        ursprung = new XYZ(x, y, z);
                        break;
                    case "XAchseXYZ":
                        double x2, y2, z2;
                        x2 = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        y2 = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[1] as string);
                        z2 = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[2] as string);
                        xAchse = new XYZ(x2, y2, z2);
                        break;
                    case "YAchseXYZ":
                        double x3, y3, z3;
                        x3 = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[0] as string);
                        y3 = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[1] as string);
                        z3 = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(currentProAttr.m_values[2] as string);
                        yAchse = new XYZ(x3, y3, z3);
                        break;
                    case "Berechnungstyp":
                        berechnungstyp = (currentProAttr.m_values[0] as string);
                        break;
                    case "Switch-Punkt-Nr":
                        switchPunktNummer = Convert.ToInt32(currentProAttr.m_values[0] as string);
                        break;
                    case "VerwendungsBezeichnung":
                        verwendungsBezeichnung = (currentProAttr.m_values[0] as string);
                        break;
                    case "EingangAusgang":
                        // Single-letter codes: "E" gives eEingang and "A" gives eAusgang; "U" and
                        // anything else, including lowercase letters, give eUndefiniert.
                        switch (currentProAttr.m_values[0] as string)
                        {
                            case "E":
                                eingangAusgang = EEingangAusgang.eEingang;
                                break;
                            case "A":
                                eingangAusgang = EEingangAusgang.eAusgang;
                                break;
                            case "U":
                                eingangAusgang = EEingangAusgang.eUndefiniert;
                                break;
                            default:
                                eingangAusgang = EEingangAusgang.eUndefiniert;
                                break;
                        }
                        break;
                    case "RohrKanal":
                        // Unknown or differently cased category text falls back to eRohr, the same
                        // as when the attribute is missing.
                        switch (currentProAttr.m_values[0] as string)
                        {
                            case "Rohr":
                                rohrKanalElektro = ERohrKanalElektro.eRohr;
                                break;
                            case "Kanal":
                                rohrKanalElektro = ERohrKanalElektro.eKanal;
                                break;
                            case "Elektro":
                                rohrKanalElektro = ERohrKanalElektro.eElektro;
                                break;
                            case "Befestigung":
                                rohrKanalElektro = ERohrKanalElektro.eBefestigung;
                                break;
                            default:
                                rohrKanalElektro = ERohrKanalElektro.eRohr;
                                break;
                        }
                        break;
                    default: break;

                }
            }
        }
    }
}
