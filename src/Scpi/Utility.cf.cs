/*
 * Turns bytes or text into a printable form. Carriage returns and line feeds become the
 * two-character escapes \r and \n, and byte input is decoded as ASCII first.
 */
using System;
using System.Text;

namespace Agilent.SS.Host.Compact.Scpi
{
    public static class Utility
    {
        public static string GetString(Byte[] buffer, int index, int count)
        {
            string s = Encoding.ASCII.GetString(buffer, index, count);
            return ReplaceNonprintableChars(s);
        }

        public static String ReplaceNonprintableChars(char c)
        {
            string s = c.ToString();
            return ReplaceNonprintableChars(s);
        }

        public static String ReplaceNonprintableChars(String str)
        {
            str = str.Replace("\r", "\\r");
            str = str.Replace("\n", "\\n");
            return str;
        }
    }
}
