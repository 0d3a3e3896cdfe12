/*
 * Reads and writes settings in an INI-style text file, reading the whole file again on every read
 * and writing it out again on every write. The string ReadValueSaveIfMissing writes the default
 * back when a key is absent, so the file fills in with defaults as they are asked for. The int and
 * bool forms go through the string form and fall back to the default when the stored text does not
 * parse. findSection and findKey find lines by index, and a key search stops at the next section
 * header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MineRia
{
    /// <summary>
    /// A plain INI file: "[Section]" lines followed by "Key=Value" lines. Sections and keys match
    /// ignoring case, as Windows INI files do. The file is created when a value is first written.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// The file need not exist; readLines treats a missing file as empty.
        /// </summary>
        private string m_strPath;

        public IniFile(string strPath)
        {
            m_strPath = strPath;
        }

        /// <summary>
        /// A key that is present with nothing after its equals sign returns the empty string and
        /// writes nothing. Only a missing section or key writes the default.
        /// </summary>
        public string ReadValueSaveIfMissing(string strSection, string strKey, string strDefault)
        {
            string strValue = readValue(strSection, strKey);
            if (strValue == null)
            {
                WriteValue(strSection, strKey, strDefault);
                return strDefault;
            }

            return strValue;
        }

        public int ReadValueSaveIfMissing(string strSection, string strKey, int nDefault)
        {
            int nValue;
            // For example, a stored "abc" with a default of 5 fails TryParse and returns 5. The
            // file keeps "abc", since the key was present and nothing is written.
            if (!int.TryParse(ReadValueSaveIfMissing(strSection, strKey, nDefault.ToString()), out nValue))
            {
                return nDefault;
            }

            return nValue;
        }

        public bool ReadValueSaveIfMissing(string strSection, string strKey, bool bDefault)
        {
            bool bValue;
            // bool.TryParse ignores case, so "true", "TRUE" and "True" all read as true.
            if (!bool.TryParse(ReadValueSaveIfMissing(strSection, strKey, bDefault.ToString()), out bValue))
            {
                return bDefault;
            }

            return bValue;
        }

        public void WriteValue(string strSection, string strKey, int nValue)
        {
            WriteValue(strSection, strKey, nValue.ToString());
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", which the bool read path parses back.
        /// </summary>
        public void WriteValue(string strSection, string strKey, bool bValue)
        {
            WriteValue(strSection, strKey, bValue.ToString());
        }

        public void WriteValue(string strSection, string strKey, string strValue)
        {
            List<string> lstLines = readLines();
            // Key and value are written as given, with no spaces around the equals sign.
            string strLine = strKey + "=" + strValue;
            int nSection = findSection(lstLines, strSection);
            if (nSection < 0)
            {
                // A missing section is added at the end of the file together with its first key.
                lstLines.Add("[" + strSection + "]");
                lstLines.Add(strLine);
            }
            else
            {
                int nKey = findKey(lstLines, nSection, strKey);
                if (nKey >= 0)
                {
                    // The whole line is replaced in place, so the key keeps its position in the
                    // section.
                    lstLines[nKey] = strLine;
                }
                else
                {
                    // The new key goes after the last non-blank line of its section.
                    int nInsert = nSection + 1;
                    // For example, the lines "[A]", "x=1", "" and "[B]" give nSection 0. At i=1
                    // the line is not blank, so nInsert becomes 2; i=2 is blank and skipped; i=3
                    // is a header and stops the loop. The key goes in at 2, leaving the blank line
                    // before "[B]".
                    for (int i = nSection + 1; i < lstLines.Count && !isSection(lstLines[i]); i++)
                    {
                        if (lstLines[i].Trim().Length > 0)
                        {
                            nInsert = i + 1;
                        }
                    }
                    lstLines.Insert(nInsert, strLine);
                }
            }

            // WriteAllLines creates the file or overwrites it, so the first write of any value
            // creates it.
            File.WriteAllLines(m_strPath, lstLines.ToArray());
        }

        private string readValue(string strSection, string strKey)
        {
            List<string> lstLines = readLines();
            // findKey returns -1 for a section index of -1, so a missing section and a missing key
            // both give null.
            int nKey = findKey(lstLines, findSection(lstLines, strSection), strKey);
            if (nKey < 0)
            {
                return null;
            }

            string strLine = lstLines[nKey];
            // The value is everything after the first equals sign, trimmed, so "k = a=b" gives
            // "a=b".
            return strLine.Substring(strLine.IndexOf('=') + 1).Trim();
        }

        private List<string> readLines()
        {
            if (!File.Exists(m_strPath))
            {
                // With no file, every read returns null, and the first write produces just the
                // section header and the key.
                return new List<string>();
            }

            return new List<string>(File.ReadAllLines(m_strPath));
        }

        private static bool isSection(string strLine)
        {
            strLine = strLine.Trim();
            // The check is made after trimming, so " [Main] " counts as a header.
            return strLine.StartsWith("[") && strLine.EndsWith("]");
        }

        private static int findSection(List<string> lstLines, string strSection)
        {
            for (int i = 0; i < lstLines.Count; i++)
            {
                string strLine = lstLines[i].Trim();
                // The name inside the brackets is trimmed and compared ignoring case. The first
                // matching header wins, so a repeated section later in the file is never read or
                // written. "[]" matches an empty name.
                if (isSection(strLine) && string.Compare(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        private static int findKey(List<string> lstLines, int nSection, string strKey)
        {
            if (nSection < 0)
            {
                return -1;
            }

            for (int i = nSection + 1; i < lstLines.Count && !isSection(lstLines[i]); i++)
            {
                int nEquals = lstLines[i].IndexOf('=');
                // nEquals > 0 skips lines with no equals sign and lines that start with one. Key
                // text is trimmed before the case-insensitive compare, and the first match in the
                // section wins.
                if (nEquals > 0 && string.Compare(lstLines[i].Substring(0, nEquals).Trim(), strKey, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
