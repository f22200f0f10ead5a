/*
 * Cuts a string at its first NUL character, keeping everything before it.
 */
using System;

namespace PET_Viewer
{
    public class CFiString
    {
        public CFiString()
        {}

        /// <summary>
        /// Scans from the start: "AB\0C" gives "AB", a string with no NUL comes back whole, a
        /// leading NUL gives an empty string, and a null argument throws on str.Length.
        /// </summary>
        public static string FiStringTrim(string str)
        {
            int i;
            int num = str.Length;

            for (i = 0; i < str.Length; i++)
            {
                if (str[i].CompareTo('\0') == 0)
                {
                    num = i;
                    break;
                }
            }

            return str.Substring(0, num);
        }
        
    }
}
