/*
 * Converts a MappingFile to and from a line-based text format. The format has a [Metadata] section
 * of key=value lines and a [Mappings] section of tab-separated rows. toString writes version 1
 * with CRLF line ends and stores the last-change time as UTC milliseconds since 1970. fromString
 * reads that layout back into a given MappingFile through its setters and add. After parsing,
 * fromString assigns a new GUID when no ID was read and stores an MD5 digest of every entry as
 * MappingHash.
 */
using System;
using System.Linq;
using System.Text;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper.Versions
{
    class MappingFileSerializerV1 : MappingFileSerializer
    {
        public override string toString(MappingFile mapping)
        {
            string s = "";

            //metadata
            s += "[Metadata]\r\n";
            // The version written is always 1, whatever mapping.Version holds.
            s += "version=1\r\n";
            s += "name=" + mapping.Name + "\r\n";
            s += "id=" + mapping.ID + "\r\n";
            s += "timestampLastChange=" + pelriVio.UtilsMirror.General.DateTimeUtils.DateTimeUtils.ToUtcMsSince1970(mapping.TimestampLastChange) + "\r\n";

            //data
            s += "\r\n[Mappings]\r\n";
            // Entries whose IsDefault is set are left out, so only non-default rows reach the
            // text. Each row is five tab-separated fields, with 1 or 0 for the copy flag last.
            foreach (var map in mapping.original2mapping)
            {
                if (!map.Value.IsDefault)
                {
                    string originalGroup = map.Value.originalGroup;
                    string originalName = map.Value.originalName;
                    string mappedGroup = map.Value.mappedGroup;
                    string mappedName = map.Value.mappedName;
                    string copy = map.Value.copy ? "1" : "0";

                    s += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\r\n", originalGroup, originalName, mappedGroup, mappedName, copy);
                }
            }

            return s;
        }

        public override void fromString(MappingFile mapping, string sString)
        {
            // Splitting on LF alone accepts both LF and CRLF text, since each line's trailing CR
            // is trimmed below.
            string[] lines = sString.Split('\n');
            int mode = 0; //0=none, 1=metadata, 2=mappings

            foreach (var rawLine in lines)
            {
                var line = rawLine.Trim('\t', ' ', '\r', '\n');

                // Blank lines are skipped. Section headers match regardless of case, and lines
                // before any header are ignored while mode is 0.
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                else if (string.Equals(line, "[Metadata]", StringComparison.OrdinalIgnoreCase))
                {
                    mode = 1;
                    continue;
                }
                else if (string.Equals(line, "[Mappings]", StringComparison.OrdinalIgnoreCase))
                {
                    mode = 2;
                    continue;
                }
                else if (mode == 1)
                {
                    // Only the first '=' splits key from value, so 'name=a=b' sets Name to 'a=b'.
                    // Keys are compared case-sensitively, and unknown keys are skipped.
                    int iEqual = line.IndexOf("=");
                    if (iEqual >= 0)
                    {
                        string part1 = line.Substring(0, iEqual);
                        string part2 = line.Substring(iEqual + 1);

                        part1 = part1.Trim();
                        part2 = part2.Trim();

                        // A key with an empty value, such as 'name=', leaves the current property
                        // unchanged.
                        if (!string.IsNullOrEmpty(part1) && !string.IsNullOrEmpty(part2))
                        {
                            if (part1 == "version")
                            {
                                int version = 0;
                                // A non-numeric version leaves 0 in version, which is still
                                // assigned.
                                int.TryParse(part2, out version);
                                mapping.Version = version;
                            }
                            else if (part1 == "name")
                            {
                                mapping.Name = part2;
                            }
                            else if (part1 == "id")
                            {
                                mapping.ID = part2;
                            }
                            else if (part1 == "timestampLastChange")
                            {
                                long timestamp = 0;
                                // An unparsable timestamp is converted as 0 milliseconds.
                                long.TryParse(part2, out timestamp);
                                mapping.TimestampLastChange = pelriVio.UtilsMirror.General.DateTimeUtils.DateTimeUtils.FromUtcMsSince1970(timestamp);
                            }
                        }
                    }
                }
                else if (mode == 2)
                {
                    string[] parts = line.Split('\t');
                    // Rows without exactly five fields are dropped. The copy flag is true only
                    // when the trimmed fifth field is 1.
                    if (parts.Count() == 5)
                    {
                        bool bCopy = parts[4].Trim() == "1";
                        mapping.add(parts[0], parts[1], parts[2], parts[3], bCopy);
                    }
                }
            }


            //set ID if not existing
            if (string.IsNullOrEmpty(mapping.ID))
            {
                // An ID read from the text is kept. Otherwise a fresh GUID is generated on each
                // call, so two reads of ID-less text give different IDs.
                mapping.ID = Guid.NewGuid().ToString();
            }


            //set hash
            var magicString = "o9hiohbatfg";
            var sbData = new StringBuilder();
            // A separator follows each field, so 'ab','c' does not produce the same text as
            // 'a','bc'. Unlike toString, this loop includes default entries, and the text follows
            // the iteration order of original2mapping.
            foreach (var map in mapping.original2mapping.Values)
            {
                sbData.Append(map.originalGroup);
                sbData.Append(magicString);
                sbData.Append(map.originalName);
                sbData.Append(magicString);
                sbData.Append(map.mappedGroup);
                sbData.Append(magicString);
                sbData.Append(map.mappedName);
                sbData.Append(magicString);
                sbData.Append(map.copy ? "1" : "0");
                sbData.Append(magicString);
            }
            // The digest is recomputed on every call of fromString from the joined text.
            mapping.MappingHash = pelriVio.UtilsMirror.General.Cryptography.Hashing.md5(sbData.ToString());
        }
    }
}
