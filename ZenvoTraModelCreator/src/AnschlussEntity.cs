/*
 * Holds one connection point of a product: its size, cross-section shape, position and axes, flow
 * direction, medium type and flange flag. readInViaProNode fills the fields from a ProNode's
 * attributes, matching each attribute name to one field and turning text values into numbers,
 * vectors or enum members. Attributes with unknown names are ignored, and fields with no matching
 * attribute keep their current values. Clone returns an independent copy with every field carried
 * over.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using ZenvoTra.telreTor;
using pelriVio.UtilsMirror.General.PrimitiveUtils;

namespace ZenvoTra.ModelCreator
{
    class AnschlussEntity : ICloneable
    {
        public double nenndurchmesser;
        public double durchmesser;
        public double breite;
        public double hoehe;

        /// <summary>
        /// A fresh instance has form eRechteckig, because that member is 0. Unrecognised Form text
        /// in readInViaProNode gives eRund instead.
        /// </summary>
        public enum EForm { eRechteckig, eOval, eRund }
        public EForm form;

        public XYZ ursprung; // Position
        public XYZ xAchse;
        public XYZ yAchse;

        public string berechnungstyp;
        public string verwendungsBezeichnung;
        public int switchPunktNummer;

        public bool isFlansch = false;

        /// <summary>
        /// eUndefiniert is 0, so a fresh instance counts as undefined; eAusgang follows eEingang
        /// and is 2.
        /// </summary>
        public enum EEingangAusgang { eEingang = 1, eAusgang, eUndefiniert = 0 };
        public EEingangAusgang eingangAusgang;

        /// <summary>
        /// A fresh instance holds eRohr, the same value that unknown RohrKanal text maps to.
        /// </summary>
        public enum ERohrKanalElektro { eRohr, eKanal, eElektro, eBefestigung};
        public ERohrKanalElektro rohrKanalElektro;

        /// <summary>
        /// Numbers, enums, strings and the flag are assigned directly. Each of the three XYZ fields
        /// is rebuilt as the sum of a zero vector and the source value, so the copy holds the XYZ
        /// objects that addition produces rather than this instance's references.
        /// </summary>
        public object Clone()
        {
            AnschlussEntity copy = new AnschlussEntity();

            copy.nenndurchmesser = this.nenndurchmesser;
            copy.durchmesser = this.durchmesser;
            copy.breite = this.breite;
            copy.hoehe = this.hoehe;
            copy.form = this.form;
            copy.ursprung = new XYZ() + this.ursprung;
            copy.xAchse = new XYZ() + this.xAchse;
            copy.yAchse = new XYZ() + this.yAchse;
            copy.berechnungstyp = this.berechnungstyp;
            copy.verwendungsBezeichnung = this.verwendungsBezeichnung;
            copy.switchPunktNummer = this.switchPunktNummer;
            copy.eingangAusgang = this.eingangAusgang;
            copy.rohrKanalElektro = this.rohrKanalElektro;
            copy.isFlansch = this.isFlansch;

            return copy;
        }

        /// <summary>
        /// Each attribute name selects a single field, and a name that appears twice leaves the
        /// later value in place. The continue statements move on to the next attribute. The break
        /// statements in the inner switches only leave those inner switches.
        /// </summary>
        public void readInViaProNode(ProNode proNode)
        {
            foreach (ProNodeAttr attr in proNode.m_attrs)
            {
                if (attr.m_values.Count < 1) continue; // Attribute are always strings --> Check that at least one value was found

                switch (attr.m_strName)
                {
                    case "Nenndurchmesser":
                        nenndurchmesser = LinConvert.stringToDouble(attr.m_values[0] as string);
                        continue;

                    case "Durchmesser":
                        durchmesser = LinConvert.stringToDouble(attr.m_values[0] as string);
                        continue;

                    case "Breite":
                        breite = LinConvert.stringToDouble(attr.m_values[0] as string);
                        continue;

                    case "Hoehe":
                        hoehe = LinConvert.stringToDouble(attr.m_values[0] as string);
                        continue;

                    case "Form":
                        // The match is exact and case-sensitive, so "rund" falls to the default
                        // branch and still yields eRund.
                        switch (attr.m_values[0] as string)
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
                                form = EForm.eRund; // Default is flanschenform eRund (alt)
                                break;
                        }
                        continue;

                    // The three values are read as x, y and z in that order, using the same number
                    // conversion as the size fields.
                    case "UrsprungXYZ":
                        double x_ursprung = LinConvert.stringToDouble(attr.m_values[0] as string);
                        double y_ursprung = LinConvert.stringToDouble(attr.m_values[1] as string);
                        double z_ursprung = LinConvert.stringToDouble(attr.m_values[2] as string);
                        ursprung = new XYZ(x_ursprung, y_ursprung, z_ursprung);
                        continue;

                    case "XAchseXYZ":
                        double x_xAchse = LinConvert.stringToDouble(attr.m_values[0] as string);
                        double y_xAchse = LinConvert.stringToDouble(attr.m_values[1] as string);
                        double z_xAchse = LinConvert.stringToDouble(attr.m_values[2] as string);
                        xAchse = new XYZ(x_xAchse, y_xAchse, z_xAchse);
                        continue;

                    case "YAchseXYZ":
                        double x_yAchse = LinConvert.stringToDouble(attr.m_values[0] as string);
                        double y_yAchse = LinConvert.stringToDouble(attr.m_values[1] as string);
                        double z_yAchse = LinConvert.stringToDouble(attr.m_values[2] as string);
                        yAchse = new XYZ(x_yAchse, y_yAchse, z_yAchse);
                        continue;

                    case "Berechnungstyp":
                        berechnungstyp = attr.m_values[0] as string;
                        continue;

                    // Convert.ToInt32 throws on non-numeric text, and that ends the whole read
                    // with the exception.
                    case "Switch-Punkt-Nr":
                        switchPunktNummer = Convert.ToInt32(attr.m_values[0] as string);
                        continue;

                    case "VerwendungsBezeichnung":
                        verwendungsBezeichnung = attr.m_values[0] as string;
                        continue;

                    case "EingangAusgang":
                        // Only the single letters "E", "A" and "U" are recognised. Any other text,
                        // including lowercase letters, gives eUndefiniert, the same result as "U".
                        switch (attr.m_values[0] as string)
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
                        continue;

                    case "RohrKanal":
                        switch (attr.m_values[0] as string)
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
                        continue;

					// Only the exact texts "true" or "1" set the flag; "True", "yes" or an empty
					// value clear it.
					case "IstFlansch":
						string istFlansch = attr.m_values[0] as string;
						if (istFlansch == "true" || istFlansch == "1")
							isFlansch = true;
						else
							isFlansch = false;
						continue;
                }
            }
        }
    }
    }
