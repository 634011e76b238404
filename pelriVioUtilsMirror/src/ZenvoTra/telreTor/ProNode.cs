/*
 * Carries parameter data between this add-in and raw memory. ParBuff walks a byte pointer with
 * separate read and write cursors, handling 4-byte integers, length-prefixed UTF-16 strings and
 * zero-terminated ProNode text. A ProNode is a named tree of child nodes and ProNodeAttr entries,
 * each attribute holding a list of values. ToString renders the tree as nested "[name]" …
 * "[ENDE_name]" blocks with "name:value:value" lines, and readFromString parses that text back,
 * escaping and restoring colons and CR-LF inside values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ZenvoTra.telreTor
{
    /// <summary>
    /// Nothing here checks bounds, so callers must place the pointer inside memory large enough for
    /// every read and write they make.
    /// </summary>
    internal class ParBuff
    {
        unsafe private byte* m_pRdPtr;
        unsafe private byte* m_pWrPtr;

        public unsafe ParBuff(byte* ptr)
        {
            m_pRdPtr = ptr;
            m_pWrPtr = ptr;
        }

        /// <summary>
        /// Reads four bytes in native byte order and advances the read cursor by four.
        /// </summary>
        public unsafe uint getUInt()
        {
            uint* pTmp = (uint*)m_pRdPtr;
            m_pRdPtr = m_pRdPtr + 4;
            return *pTmp;
        }

        /// <summary>
        /// The prefix is the total byte length including itself. For prefix 8, iMax is 8/2-1 = 3,
        /// so up to three chars are read, stopping at a zero. The cursor always advances by the
        /// full prefix value, whatever was read.
        /// </summary>
        public unsafe string getString()
        {
            short  sLen = *(short *)m_pRdPtr;
            

            string s = "";
            char *pch = (char *)(m_pRdPtr + 2);
            short i = 0;
            int   iMax = sLen / 2;
            iMax--;

            while (i < iMax)
            {
                if (*pch == 0)
                {
                    break;
                }

                s += pch[0];
                pch++;
                i++;
            }
            m_pRdPtr += sLen;

            return s;
        }

        public unsafe void setString(string str)
        {
            // For "ab", sTot is 2+(2+1)*2 = 8: two bytes of length, 'a', 'b' and a zero char. The
            // write cursor advances eight bytes, matching what getString consumes.
            short sTot = (short)(2 + ((str.Length + 1) * 2));
            short* pwTmp = (short*)m_pWrPtr;
            *pwTmp = sTot;
            char* pch = (char*)(m_pWrPtr + 2);

            char[] c = str.ToCharArray();
            for (int i = 0; i < str.Length; i++)
            {
                *pch++ = c[i];
            }
            *pch = (char)0;

            m_pWrPtr += sTot;
        }

        /// <summary>
        /// Skips chars until '[' and returns null if a zero char comes first. It then copies up to
        /// the terminating zero, leaves the read cursor just past that zero and parses the text
        /// into a new node.
        /// </summary>
        public unsafe ProNode getProNode()
        {
            char* pchBeg = (char*)m_pRdPtr;

            char ch;
            while ((ch = *pchBeg) != '[')
            {
                if (ch == 0)
                {
                    return null;
                }
                
                pchBeg++;
            }
            string s = "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while ((ch = *pchBeg) != 0)
            {
                sb.Append(ch);
                pchBeg++;
            }
            m_pRdPtr = (byte*)(pchBeg + 1);
            s = sb.ToString();

            ProNode pn = new ProNode("");
            pn.readFromString(s);
            return pn;
        }

        public unsafe void setProNode(ProNode pn)
        {
            // writeToMem leaves its pointer on the terminator, so stepping one char further puts
            // the write cursor just after it, which is where getProNode expects the next item.
            char* pWrPtr = (char*)m_pWrPtr;
            pn.writeToMem(ref pWrPtr);
            m_pWrPtr = (byte*)(pWrPtr + 1);
        }


        public unsafe void setUint(uint val)
        {
            // Writes four bytes in native byte order, the counterpart of getUInt.
            uint* pTmp = (uint*)m_pWrPtr;
            *pTmp = val;
            m_pWrPtr = m_pWrPtr + 4;

        }
    }

    public class ProNodeAttr
    {
        public string m_strName;
        public string Name { get { return m_strName; } }

        public List<object> m_values = new List<object>();
        public List<object> values { get { return m_values; } } 
        
        /// <summary>
        /// Read cursor for the getSubString overloads; getSubStringReset sets it back to the first
        /// value.
        /// </summary>
        public int m_index = 0;

        public ProNodeAttr(string strName)
        {
            m_strName = strName;
        }

        public ProNodeAttr(string strName, object strValue)
        {
            m_strName = strName;
            m_values.Add(strValue);
        }

        /// <summary>
        /// "a:b:c" appends three values after any already present.
        /// </summary>
        public void setValueRaw(string sColonSeparatedStrings)
        {
            string[] astr = sColonSeparatedStrings.Split(':');

            for (int i = 0; i < astr.Length; i++)
            {
                m_values.Add(astr[i]);
            }
        }

        public void setValue(object val)
        {
            m_values.Add(val);
        }

        public void getSubStringReset()
        {
            m_index = 0;
        }

        /// <summary>
        /// Each overload consumes one value. Reading past the last one throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void getSubString(ref string val)
        {
            val = m_values[m_index++].ToString();
        }

        public void getSubString(ref int val)
        {
            val = Convert.ToInt32(m_values[m_index++].ToString());
        }

        /// <summary>
        /// Parses as an integer first, so "0" gives false and "2" gives true, while "true" throws.
        /// </summary>
        public void getSubString(ref bool val)
        {
            val = (Convert.ToInt32(m_values[m_index++].ToString()) != 0);
        }

        public void getSubString(ref double val)
        {
            val = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.stringToDouble(m_values[m_index++].ToString());
        }
    }

    public class ProNode
    {
        public string m_strName;
        public List<ProNode> children { get { return m_children; } }

        const Char chTrennChar = ':';

        public int m_idPin = 0;

        public List<ProNode> m_children = new List<ProNode>();
        public ArrayList m_attrs = new ArrayList();
        /// <summary>
        /// One cursor per node shared by getFirstAttr and getNextAttr, so two loops over the same
        /// node at once disturb each other.
        /// </summary>
        int m_getAttrIndex = 0;

        public ProNode(string strName)
        {
            m_strName = strName;
        }

        public void addAttr(ProNodeAttr attr)
        {
            // A null attribute is ignored rather than stored.
            if (attr == null)   // typically string with value null
            {
                return;
            }

            m_attrs.Add(attr);
        }

        public void addChild(ProNode child)
        {
            if (child == null)  // typically string with value null
            {
                return;
            }
            m_children.Add(child);
        }


        // get mechanism
        public ProNodeAttr getFirstAttr()
        {
            m_getAttrIndex = 0;
            return m_attrs.Count > 0 ? (ProNodeAttr)m_attrs[m_getAttrIndex++] : null;
        }

        public ProNodeAttr getNextAttr()
        {
            if (m_attrs.Count > m_getAttrIndex)
                return (ProNodeAttr)m_attrs[m_getAttrIndex++];
            else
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
        /// With AfterAttr, every attribute up to and including that one is skipped. To find a
        /// second "pt", call findAttr("pt", firstPt).
        /// </summary>
        public ProNodeAttr findAttr(string sAttrName, ProNodeAttr AfterAttr = null)
        {
            foreach(ProNodeAttr attr in m_attrs)
            {
                if (AfterAttr != null)
                {
                    if(attr == AfterAttr)
                        AfterAttr = null;
                    continue;
                }
                if (attr.Name == sAttrName)
                    return attr;

            }
            return null;
        }

        public ProNode findChild(string sChildName, ProNode AfterChild = null)
        {
            foreach (ProNode child in m_children)
            {
                if (AfterChild != null)
                {
                    if (child == AfterChild)
                        AfterChild = null;
                    continue;
                }
                if (child.m_strName == sChildName)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Returns only the first value. An attribute that exists but holds no values throws
        /// instead of returning the default.
        /// </summary>
        public string getStrAttrValue(string sAttrName, string retValIfNotFound = "")
        {
            ProNodeAttr attr = findAttr(sAttrName);
            if (attr != null)
                return Convert.ToString(attr.m_values[0]);
            else
                return retValIfNotFound;
        }

        public double getDblAttrValue(string sAttrName, double retValIfNotFound = 0)
        {
            ProNodeAttr attr = findAttr(sAttrName);
            // The invariant culture makes "1.5" parse as 1.5 on any system, whereas
            // getIntAttrValue uses the current culture.
            if (attr != null)
                return Convert.ToDouble(attr.m_values[0], System.Globalization.CultureInfo.InvariantCulture);
            else
                return retValIfNotFound;
        }

        public int getIntAttrValue(string sAttrName, int retValIfNotFound = 0)
        {
            ProNodeAttr attr = findAttr(sAttrName);
            if (attr != null)
                return Convert.ToInt32(attr.m_values[0]);
            else
                return retValIfNotFound;
        }

        // Set mechanism

        public bool readFromString(string in_sProNode)
        {
            // Returns false after showing a message when the text does not start with '['; parse
            // errors further down do not change the result.
            string sTrimmdProNode = in_sProNode.Trim();
            if (!sTrimmdProNode.StartsWith("["))
            {
                MessageBox.Show("Internal ProNode-Error: No Beginning Node found");
                return false;
            }

            // Splitting on both '\n' and '\r' leaves empty entries between each pair, which the
            // loop below drops.
            string[] aStr = sTrimmdProNode.Split(new char [] {'\n', '\r'});

            ArrayList adr = new ArrayList();

            //--- Remove empty lines
            foreach (string str in aStr)
            {
                string strTrim = str.Trim();
                if (!string.IsNullOrEmpty(strTrim))
                    adr.Add(strTrim);
            }

            readFromStringList(adr);

            return true;
        }

        /// <summary>
        /// Returns the index of the node's own end line so the caller's loop resumes after it, or
        /// -1 if the lines run out first. For the lines "[A]", "x:1", "[B]", "[ENDE_B]",
        /// "[ENDE_A]", B returns 3 and A returns 4.
        /// </summary>
        int readFromStringList(ArrayList in_sLines, int iStartLine = 0)
        {
            for (int iLine = iStartLine; iLine < in_sLines.Count; iLine++)
            {
                string s = in_sLines[iLine] as string;

                //--- End
                if (s.StartsWith("[ENDE_"))
                {
                    return iLine;
                }

                //--- Opening node
                if (s.StartsWith("[") && iLine == iStartLine)
                {
                    // The header is recognised only on the start line, and the name is the text
                    // between '[' and the first ']'.
                    int iEnd = s.IndexOf(']');
                    m_strName = s.Substring(1, iEnd - 1);
                    continue;
                }


                if (s.StartsWith("["))
                {
                    ProNode pnChild = new ProNode("");
                    m_children.Add(pnChild);
                    // The child starts on its own header line, and the loop continues after the
                    // child's end line.
                    iLine = pnChild.readFromStringList(in_sLines, iLine);
                    if (iLine == -1)
                        return -1;
                }
                else
                {
                    ProNodeAttr attr = new ProNodeAttr("");
                    m_attrs.Add(attr);

                    string[] strs = s.Split(chTrennChar);
                    if (strs.Length < 1)
                        return -1;

                    attr.m_strName = strs[0];
                    for (int iExtra = 1; iExtra < strs.Length; iExtra++)
                    {
                        string strTmp = strs[iExtra];
                        strTmp = strTmp.Trim();
                        // Values are trimmed before unescaping, so spaces around a value are lost
                        // while an escaped CR-LF inside it survives.
                        strTmp = strTmp.Replace("&r&n", "\r\n");
                        strTmp = strTmp.Replace("®", ":");
                        attr.m_values.Add(strTmp);
                    }
                }
            }

            return -1;
        }

        private unsafe void copyString(string str, ref char* pWrPtr)
        {
            char[] c = str.ToCharArray();
            for (int i = 0; i < str.Length; i++)
                *pWrPtr++ = c[i];
        }

        /// <summary>
        /// Writes the compact ToString text and a zero char without bounds checks. The pointer is
        /// left on that zero, not after it.
        /// </summary>
        public unsafe void writeToMem(ref char* lpClip)
        {
            string sTmp = ToString();
            char[] c = sTmp.ToCharArray();
            foreach (char ch in c)
            {
                *lpClip++ = ch;
            }
            *lpClip = '\0';
        }

        public void debugOutput()
        {
            return;
        }

        /// <summary>
        /// A node "P" with attribute "k" holding "a:b" and "c" renders as "[P]", "k:a®b:c",
        /// "[ENDE_P]", each line ending in CR-LF. Nice format indents children two more spaces and
        /// adds a space after the colon, which parsing trims away.
        /// </summary>
        public string ToString(bool bNiceFormat = false, int indentation = 0)
        {
            string sRet = "";
            string sBeg = bNiceFormat ? new string(' ', indentation) : "";

            sRet += sBeg + "[" + m_strName + "]" + "\r\n";
            foreach (ProNodeAttr attr in m_attrs)
            {
                sRet += sBeg + (bNiceFormat ? new string(' ', indentation+2) : "") + attr.Name + ":" + (bNiceFormat ? " " : "");

                bool bFirst = true;
                foreach (object o in attr.values)
                {
                    // A null value is written as an empty string, so it reads back as "" rather
                    // than null.
                    string strOut = (o != null ? o.ToString() : null) ?? "";
                    strOut = strOut.Replace("\r\n", "&r&n");
                    strOut = strOut.Replace(":", "®");
                    sRet += (!bFirst ? ":" : "") + strOut;
                    bFirst = false;
                }
                sRet += "\r\n";
            }

            foreach (ProNode pChild in m_children)
            {
                sRet += pChild.ToString(bNiceFormat, indentation + 2);
            }
            sRet += sBeg + "[ENDE_" + m_strName + "]" + "\r\n";

            return sRet;
        }
    }
}
