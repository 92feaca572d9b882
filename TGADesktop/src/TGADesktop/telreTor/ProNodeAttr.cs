using System;
using System.Collections.Generic;

namespace TGADesktop.telreTor
{
    /// <summary>
    /// Attribute of a ProNode: a name and a list of values, written as "name:value:value".
    /// Values are strings after parsing and may be ints when built in code.
    /// </summary>
    public class ProNodeAttr
    {
        public string m_strName;
        public List<object> m_values = new List<object>();

        /// <summary>
        /// Read cursor of getSubString.
        /// </summary>
        private int m_subStringIndex;

        public ProNodeAttr(string strName)
        {
            m_strName = strName;
        }

        public ProNodeAttr(string strName, object value)
        {
            m_strName = strName;
            m_values.Add(value);
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        public List<object> values
        {
            get
            {
                return m_values;
            }
        }

        /// <summary>
        /// Appends a value.
        /// </summary>
        public void setValue(object value)
        {
            m_values.Add(value);
        }

        /// <summary>
        /// Appends the values of a value text in the node's text form: "v1:v2" gives two values,
        /// each unescaped as the node's parser does (line breaks, '®' for ':'); no text is one empty value.
        /// </summary>
        public void setValueRaw(string value)
        {
            foreach (string val in (value ?? "").Split(':'))
                m_values.Add(val.Replace("&r&n", "\r\n").Replace("®", ":"));
        }

        public void getSubStringReset()
        {
            m_subStringIndex = 0;
        }

        /// <summary>
        /// Gives the next value as text and moves on; leaves s as it is when no value is left.
        /// </summary>
        public void getSubString(ref string s)
        {
            if (m_subStringIndex < m_values.Count)
            {
                s = Convert.ToString(m_values[m_subStringIndex++]);
            }
        }
    }
}
