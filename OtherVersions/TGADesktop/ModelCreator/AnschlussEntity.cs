/*
 * Holds one connection point: its size, profile shape, local origin and axes, calculation-type
 * code, usage label, switch-point number, flow direction and medium. readInViaProNode fills these
 * fields from a ProNode's named attributes. AnschlussFactory.createAnschluss then reads them to
 * choose the kind of Revit connector, its system type, and the size and direction parameters it
 * writes. Clone gives an independent copy with fresh XYZ vectors, so the copy can change without
 * touching the original.
 */
using System;
using System.Linq;

namespace TGADesktop.ModelCreator
{
    class AnschlussEntity : ICloneable
    {
        /// <summary>
        /// An enum field defaults to its first member, so form is eRechteckig until a Form
        /// attribute is read. An unrecognised Form string, by contrast, yields eRund.
        /// </summary>
        public enum EForm { eRechteckig, eOval, eRund };
        /// <summary>
        /// AnschlussFactory writes these numeric values as integers into two connector parameters,
        /// so changing them changes what Revit receives.
        /// </summary>
        public enum EEingangAusgang { eUndefiniert = 0, eEingang = 1, eAusgang = 2 }
        /// <summary>
        /// eBefestigung makes AnschlussFactory.createAnschluss return null without creating a
        /// connector. An unknown RohrKanal string falls back to eRohr, which is also the field's
        /// default.
        /// </summary>
        public enum ERohrKanalElektro { eRohr = 0, eKanal = 1, eElektro = 2, eBefestigung = 3 }

        /// <summary>
        /// The factory raises each size to at least 1 and passes it through Utils.MMtoFT. It uses
        /// nenndurchmesser for round profiles and breite and hoehe for oval and rectangular ones.
        /// </summary>
        public double nenndurchmesser = 0;
        public double durchmesser = 0;
        public double breite = 0;
        public double hoehe = 0;
        public EForm form;
        /// <summary>
        /// Stays null until the matching XYZ attribute is read, and Clone keeps null as null.
        /// </summary>
        public Autodesk.Revit.DB.XYZ ursprung;
        public Autodesk.Revit.DB.XYZ xAchse;
        public Autodesk.Revit.DB.XYZ yAchse;

        public string berechnungstyp;
        public string verwendungsBezeichnung;
        /// <summary>
        /// Stays 0 when the attribute is missing. Convert.ToInt32 also yields 0 for a null string,
        /// for example when the stored value is not a string.
        /// </summary>
        public int switchPunktNummer;
        public EEingangAusgang eingangAusgang = EEingangAusgang.eUndefiniert;
        public ERohrKanalElektro rohrKanalElektro = ERohrKanalElektro.eRohr;

        /// <summary>
        /// Numbers, enums and string references are copied as they are. Each non-null vector is
        /// rebuilt as the zero vector plus the original, which gives a new XYZ with the same
        /// coordinates instead of a shared instance.
        /// </summary>
        public object Clone()
        {
            return new AnschlussEntity
            {
                nenndurchmesser = this.nenndurchmesser,
                durchmesser = this.durchmesser,
                breite = this.breite,
                hoehe = this.hoehe,
                form = this.form,
                ursprung = this.ursprung == null ? null : new Autodesk.Revit.DB.XYZ() + this.ursprung,
                xAchse = this.xAchse == null ? null : new Autodesk.Revit.DB.XYZ() + this.xAchse,
                yAchse = this.yAchse == null ? null : new Autodesk.Revit.DB.XYZ() + this.yAchse,
                berechnungstyp = this.berechnungstyp,
                verwendungsBezeichnung = this.verwendungsBezeichnung,
                switchPunktNummer = this.switchPunktNummer,
                eingangAusgang = this.eingangAusgang,
                rohrKanalElektro = this.rohrKanalElektro,
            };
        }

        /// <summary>
        /// Walks the attributes in order and updates only fields whose attribute name matches.
        /// Unknown names are ignored, and a repeated name overwrites the earlier value. Fields with
        /// no attribute keep whatever they held before, so the starting entity decides what carries
        /// over.
        /// </summary>
        public void readInViaProNode(telreTor.ProNode proNode)
        {
            foreach (telreTor.ProNodeAttr attr in proNode.m_attrs)
            {
                // Attributes with no values are skipped, so every case below can safely read index
                // 0.
                if (attr.m_values.Count < 1)
                    continue;
                switch (attr.m_strName)
                {
                    case "Nenndurchmesser":
                        {
                            // Only the first value is used. "as string" turns a non-string value
                            // into null before it reaches stringToDouble.
                            nenndurchmesser = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string);
                            break;
                        }
                    case "Durchmesser":
                        {
                            durchmesser = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string);
                            break;
                        }
                    case "Breite":
                        {
                            breite = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string); 
                            break;
                        }
                    case "Hoehe":
                        {
                            hoehe = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string); 
                            break;
                        }
                    case "Form":
                        // Matching is exact and case-sensitive. For example, "rund" or an empty
                        // string falls to the default and becomes eRund.
                        switch (attr.m_values[0] as string)
                        {
                            case "Rechteckig": form = EForm.eRechteckig; break;
                            case "Oval": form = EForm.eOval; break;
                            case "Rund": form = EForm.eRund; break;
                            default: form = EForm.eRund; break;
                        }
                        break;
                    case "UrsprungXYZ":
                        {
                            // Expects at least three values, read as X, Y and Z in that order.
                            double dX = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string);
                            double dY = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[1] as string);
                            double dZ = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[2] as string);
                            ursprung = new Autodesk.Revit.DB.XYZ(dX, dY, dZ);
                            break;
                        }
                    case "XAchseXYZ":
                        {
                            double dX = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string);
                            double dY = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[1] as string);
                            double dZ = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[2] as string);
                            xAchse = new Autodesk.Revit.DB.XYZ(dX, dY, dZ);
                            break;
                        }
                    case "YAchseXYZ":
                        {
                            double dX = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[0] as string);
                            double dY = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[1] as string);
                            double dZ = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(attr.m_values[2] as string);
                            yAchse = new Autodesk.Revit.DB.XYZ(dX, dY, dZ);
                            break;
                        }
                    case "Berechnungstyp":
                        {
                            berechnungstyp = attr.m_values[0] as string;
                            break;
                        }
                    case "Switch-Punkt-Nr":
                        {
                            // Convert.ToInt32 throws FormatException for text that is not an
                            // integer, such as "12a". That ends the attribute loop and leaves
                            // later attributes unread.
                            switchPunktNummer = Convert.ToInt32(attr.m_values[0] as string);
                            break;
                        }
                    case "VerwendungsBezeichnung":
                        {
                            verwendungsBezeichnung = attr.m_values[0] as string;
                            break;
                        }
                    case "EingangAusgang":
                        // "E" maps to input and "A" to output. "U" and any other text, including a
                        // lower-case "e", leave the direction undefined (0).
                        switch (attr.m_values[0] as string)
                        {
                            case "E": eingangAusgang = EEingangAusgang.eEingang; break;
                            case "A": eingangAusgang = EEingangAusgang.eAusgang; break;
                            case "U": eingangAusgang = EEingangAusgang.eUndefiniert; break;
                            default: eingangAusgang = EEingangAusgang.eUndefiniert; break;
                        }
                        break;
                    case "RohrKanal":
                        // Only these four exact words are recognised. Anything else becomes eRohr,
                        // so a misspelt "Befestigung" produces a pipe connector instead of being
                        // skipped.
                        switch (attr.m_values[0] as string)
                        {
                            case "Rohr": rohrKanalElektro = ERohrKanalElektro.eRohr; break;
                            case "Kanal": rohrKanalElektro = ERohrKanalElektro.eKanal; break;
                            case "Elektro": rohrKanalElektro = ERohrKanalElektro.eElektro; break;
                            case "Befestigung": rohrKanalElektro = ERohrKanalElektro.eBefestigung; break;
                            default: rohrKanalElektro = ERohrKanalElektro.eRohr; break;
                        }
                        break;
                }
            }
        }
    }
}
