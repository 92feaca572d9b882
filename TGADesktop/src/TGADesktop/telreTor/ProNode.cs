/*
 * A named tree node holding attribute lines and child nodes, with a line-based text form. ToString
 * writes "[name]", one "name:value:value" line per attribute with line breaks and ':' escaped,
 * then each child recursively, then "[ENDE_name]". readFromString trims the text, keeps its
 * non-empty lines and hands them to readFromStringList, which rebuilds the tree from them.
 * writeToMem copies the unindented text and a terminating null char into a caller's buffer.
 * findAttr and findChild can resume after a given item to reach later items with the same name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace TGADesktop.telreTor
{
    public class ProNode
    {
        public int m_idPin;

        public string m_strName;
        public List<ProNode> children
        {
            get
            {
                return m_children;
            }
        }
        public List<ProNode> m_children = new List<ProNode>();

        public List<ProNodeAttr> m_attrs = new List<ProNodeAttr>();

        /// <summary>
        /// Cursor shared by getFirstAttr and getNextAttr. Only getFirstAttr resets it.
        /// </summary>
        private int m_getAttrIndex;

        private const char chTrennChar = ':';

        public ProNode(string strName)
        {
            m_strName = strName;
        }
        public void addAttr(ProNodeAttr attr)
        {
            if(attr == null)
            {
                return;
            }
            m_attrs.Add(attr);
        }

        public void addChild(ProNode child)
        {
            if(child == null)
            {
                return;
            }
            m_children.Add(child);
        }

        public ProNodeAttr getFirstAttr()
        {
            m_getAttrIndex = 0;
            // Throws ArgumentOutOfRangeException when the node has no attributes.
            return m_attrs[m_getAttrIndex++];
        }

        public ProNodeAttr getNextAttr()
        {
            if(m_attrs.Count > m_getAttrIndex)
            {
                return m_attrs[m_getAttrIndex++];
            }
            return null;
        }

        public ProNode getFirstChildWithName(string sChildName)
        {
            return findChild(sChildName);
        }

        public ProNodeAttr getAttrByName(string sAttrName)
        {
            return findAttr(sAttrName);
        }

        /// <summary>
        /// With AfterAttr, every item up to and including AfterAttr (matched by reference) is
        /// skipped. For attributes [A, B, A], findAttr("A", firstA) skips the first A, rejects B
        /// and returns the second A. If AfterAttr is not in the list, the result is null.
        /// </summary>
        public ProNodeAttr findAttr(string sAttrName, ProNodeAttr AfterAttr = null)
        {
            foreach (ProNodeAttr pna in m_attrs)
            {
                if (AfterAttr != null)
                {
                    if (pna == AfterAttr)
                    {
                        AfterAttr = null;
                        continue;
                    }

                }else
                {
                    if (pna.Name == sAttrName)
                    {
                        return pna;
                    }
                }

            }
            return null;
        }
        
        public ProNode findChild(string sChildName, ProNode AfterChild = null)
        {
            foreach (ProNode pn in m_children)
            {
                if (AfterChild != null)
                {
                    if (pn == AfterChild)
                    {
                        AfterChild = null;
                        continue;
                    }

                }
                else
                {
                    if (pn.m_strName == sChildName)
                    {
                        return pn;
                    }
                }

            }
            return null;
        }

        public string getStrAttrValue(string sAttrName, string retValIfNotFound = "")
        {
            ProNodeAttr pna = findAttr(sAttrName);
            if(pna != null)
            {
                // Only the first value is read. An attribute without values throws here.
                return Convert.ToString( pna.m_values[0] );
            }else
            {
                return retValIfNotFound;
            }
        }

        public double getDblAttrValue(string sAttrName, double retValIfNotFound = 0.0)
        {
            ProNodeAttr pna = findAttr(sAttrName);
            if (pna != null)
            {
                // Invariant culture, so "1.5" parses the same under any locale. Text that is not
                // numeric throws FormatException.
                return Convert.ToDouble(pna.m_values[0], CultureInfo.InvariantCulture );
            }
            else
            {
                return retValIfNotFound;
            }
        }

        public int getIntAttrValue(string sAttrName, int retValIfNotFound = 0)
        {
            ProNodeAttr pna = findAttr(sAttrName);
            if (pna != null)
            {
                // A string value is parsed as a whole number, so "1.5" throws FormatException
                // rather than rounding.
                return Convert.ToInt32( pna.m_values[0]);
            }
            else
            {
                return retValIfNotFound;
            }
        }

        public bool readFromString(string in_sProNode)
        {
            string sNode = in_sProNode.Trim();

            if (!sNode.StartsWith("["))
            {
                MessageBox.Show("Internal ProNode-Error: No Beginning Node found");
                return false;
            }

            // Splitting on both characters makes every "\r\n" yield an empty entry, which the loop
            // below drops.
            string[] sLineArr = sNode.Split('\n', '\r');
            ArrayList sNodeLines = new ArrayList();
            foreach (string s in sLineArr)
            {
                string sTr = s.Trim();
                if (string.IsNullOrEmpty(sTr))
                {
                    continue;
                }
                sNodeLines.Add(sTr);
            }

            readFromStringList(sNodeLines);

            return true;
        }

        private int readFromStringList(ArrayList in_sLines, int iStartLine = 0)
        {
            for (int i = iStartLine; i < in_sLines.Count; i++)
            {
                string sCurLine = in_sLines[i] as string;

                //Check for ending
                if (sCurLine.StartsWith("[ENDE_"))
                {
                    return i;
                }

                //Check for new Node
                else if (sCurLine.StartsWith("[") && i == iStartLine)
                {
                    //closing bracket marks the end of node name
                    int iNameEndIndex = sCurLine.IndexOf(']');

                    //CurrentLine contains at least name
                    m_strName = sCurLine.Substring(1, iNameEndIndex - 1);
                }
                else if (sCurLine.StartsWith("["))
                {
                    //It's a new child node, soo create it
                    ProNode newNode = new ProNode("");
                    m_children.Add(newNode);

                    //Read this child node from string (recursive)
                    i = newNode.readFromStringList(in_sLines, i);
                    //if i == -1:  read error
                    if (i == -1)
                    {
                        return -1;
                    }
                }
                else
                {
                    //Normal attribut line
                    ProNodeAttr newAttr = new ProNodeAttr("");
                    m_attrs.Add(newAttr);
                    // Splits on every ':', so the first part is the name and each later part is
                    // one value. For "w:1®5:2", the name is "w" and the values are "1:5" and "2".
                    string[] sAttrNameValuePair = sCurLine.Split(chTrennChar);
                    // '®' is an escape character that has been added in writeToMem() public method and represents ':' symbol   
                    if (sAttrNameValuePair.Length < 1)
                    {
                        return -1;
                    }
                    // A line without ':' becomes an attribute with no values.
                    newAttr.m_strName = sAttrNameValuePair[0];
                    for (int j = 1; j< sAttrNameValuePair.Length; j++)
                    {
                        string val = sAttrNameValuePair[j];
                        val = val.Trim();
                        // Reverses the escaping in ToString. Each value is trimmed first, so
                        // leading and trailing spaces are lost.
                        val = val.Replace("&r&n", "\r\n");
                        val = val.Replace("®", ":");
                        newAttr.m_values.Add(val);
                    }
                }
            }
            return -1; //-1 <- didn't found end marker ([END_XY) <=> read Error !
        }
        private unsafe void copyString(string str, ref char* pWrPtr)
        {
            char[] cArr = str.ToCharArray();
            for (int i = 0; i < str.Length; i++)
            {
                *pWrPtr++ = cArr[i];
            }
        }
        /// <summary>
        /// The caller's buffer must hold the text length plus one char. On return, lpClip points at
        /// the written '\0', not past it.
        /// </summary>
        public unsafe void writeToMem(ref char* lpClip)
        {
            // Always the compact form, without indentation.
            char[] cArr = ToString(false, 0).ToCharArray();
            foreach (char c in cArr)
            {
                *lpClip++ = c;
            }
            *lpClip = '\0';
        }

        #region DEBUG Methods 
        public void debugOutput()
        {
        }
        #endregion

        public string ToString(bool bNiceFormat = false, int indentation = 0)
        {
            string sRes = "";
            // Indentation appears only in nice format; each child level adds two spaces.
            string sIndentation = bNiceFormat ? new string(' ', indentation) : "";
            sRes += sIndentation;
            sRes += "[" + m_strName + "]\r\n";

            foreach (ProNodeAttr pna in m_attrs)
            {
                sRes += sIndentation + (bNiceFormat ? new string(' ', 2) : "");
                sRes += pna.Name + ":" + (bNiceFormat ? " " : "");
                bool bIsFirstValue = true;
                foreach (object pso in pna.values)
                {
                    // string.Concat turns a null value into an empty string.
                    string s = string.Concat(pso);
                    // Values are escaped so that a line break or ':' inside a value cannot split
                    // the line or the value list when it is read back (a lone '\r' or '\n' reads
                    // back as "\r\n").
                    s = s.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "&r&n");
                    s = s.Replace(":", "®");
                    // Values are joined with ':', which readFromStringList splits on.
                    sRes += bIsFirstValue ? "" : ":";
                    sRes += s;
                    bIsFirstValue = false;
                }
                sRes += "\r\n";
            }
            foreach (ProNode pn in m_children)
            {
                sRes += pn.ToString(bNiceFormat, indentation + 2);
            }
            // Every node ends with its own end marker, which lets readFromStringList return to the
            // parent.
            sRes += sIndentation + "[ENDE_" + m_strName + "]\r\n";
            return sRes;
        }
    }
}
