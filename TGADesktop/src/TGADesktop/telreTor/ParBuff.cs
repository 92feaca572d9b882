namespace TGADesktop.telreTor
{
    /// <summary>
    /// Cursor over the shared buffer, from its start. A uint is 4 bytes, little-endian; a string,
    /// and a ProNode in its compact ToString(false, 0) form, is UTF-16 text ended by a 0 char.
    /// Reads and writes share the cursor, so a reply follows the request it answers.
    /// </summary>
    public unsafe class ParBuff
    {
        private byte* m_pCur;

        public ParBuff(byte* pBuffer)
        {
            m_pCur = pBuffer;
        }

        public uint getUInt()
        {
            uint value = (uint)(m_pCur[0] | m_pCur[1] << 8 | m_pCur[2] << 16 | m_pCur[3] << 24);
            m_pCur += 4;
            return value;
        }

        public void setUint(uint value)
        {
            m_pCur[0] = (byte)value;
            m_pCur[1] = (byte)(value >> 8);
            m_pCur[2] = (byte)(value >> 16);
            m_pCur[3] = (byte)(value >> 24);
            m_pCur += 4;
        }

        public string getString()
        {
            string s = new string((char*)m_pCur);
            m_pCur += (s.Length + 1) * sizeof(char);
            return s;
        }

        public void setString(string s)
        {
            char* pWr = (char*)m_pCur;
            foreach (char c in s)
            {
                *pWr++ = c;
            }
            *pWr++ = '\0';
            m_pCur = (byte*)pWr;
        }

        /// <summary>
        /// Null for empty text.
        /// </summary>
        public ProNode getProNode()
        {
            string s = getString();
            if (s.Length == 0)
            {
                return null;
            }
            ProNode node = new ProNode("");
            node.readFromString(s);
            return node;
        }

        public void setProNode(ProNode node)
        {
            char* pWr = (char*)m_pCur;
            node.writeToMem(ref pWr);
            m_pCur = (byte*)(pWr + 1);
        }
    }
}
