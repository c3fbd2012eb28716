/*
 * String, byte and object conversion helpers written as extension methods. The byte-level helpers
 * work on text encoded with Encoding.Default, so their results depend on the runtime's default
 * encoding. Conversion helpers come in pairs: the one-argument form lets Convert exceptions
 * propagate, and the overload taking def returns def on any failure.
 */
using System;
using System.Text;

namespace LorneMex
{
    public static class ExtensionMethod
    {
        public static string SubStringChinese(this string source, int length)
        {
            if (string.IsNullOrEmpty(source)) return source;

            byte[] bys = Encoding.Default.GetBytes(source);

            if (bys.Length > length)
            {
                // Counts lead bytes backwards from the cut point so a double-byte character is not
                // split: with length 5, a lead byte at index 4 and a non-lead byte at index 3, the
                // difference is 2, which is even, so 4 bytes are kept; a non-lead byte at index 4
                // gives 1, which is odd, and all 5 bytes are kept.
                int index = length - 1;
                while (index >= 0 && bys[index--].IsLeadBytes()) ;
                if ((length - 1 - index) % 2 == 1)
                    return Encoding.Default.GetString(bys, 0, length);
                return Encoding.Default.GetString(bys, 0, length - 1);

            }
            else return source;
        }
        public static bool IsNumberic(this string source)
        {
            // Any parse failure, and a null source failing at Trim, returns false; parsing follows
            // the current culture.
            try
            {
                Convert.ToDecimal(source.Trim());
                return true;
            }
            catch
            {
                return false;
            }

        }
        public static string TrimEnd(this string source, string endstring)
        {
            // Strips every trailing repetition, so "a.b.." with "." becomes "a.b".
            while (source.Length >= endstring.Length && source.Substring(source.Length - endstring.Length, endstring.Length) == endstring)
            {
                source = source.Substring(0, source.Length - endstring.Length);
                if (source.Length < endstring.Length) break;
            }
            return source;
        }
        public static Int32 ToInt32(this string source)
        {
            return Convert.ToInt32(source.Trim());
        }
        public static Int32 ToInt32(this string source, Int32 def)
        {
            try
            {
                return Convert.ToInt32(source.Trim());
            }
            catch
            {
                return def;
            }
        }
        public static decimal ToDecimal(this string source)
        {
            return Convert.ToDecimal(source.Trim());
        }
        public static decimal ToDecimal(this string source, decimal def)
        {
            try
            {
                return Convert.ToDecimal(source.Trim());
            }
            catch
            {
                return def;
            }
        }
        public static bool IsLeadBytes(this byte source)
        {
            // Lead bytes are 129 to 254 here.
            return source > 128 && source < 255;
        }
        public static bool IsInvalidChar(this byte source)
        {
            return source < 32 || source == 127;
        }
        public static bool IsNumberChar(this byte source)
        {
            return source >= 48 && source <= 57;
        }
        public static int ToInt32(this object source, int def)
        {
            if (source == null) return def;
            try
            {
                // Convert rounds fractional numbers to the nearest even integer, so 2.5 gives 2,
                // unlike ToInt32(double), which floors.
                return Convert.ToInt32(source);
            }
            catch
            {
                return def;
            }
        }
        public static int ToInt32(this object source)
        {
            return Convert.ToInt32(source);
        }
        public static bool ToBoolean(this object source, bool def)
        {
            if (source == null) return def;
            try
            {
                // Strings must read True or False in any case; numbers convert as true when
                // non-zero.
                return Convert.ToBoolean(source);
            }
            catch
            {
                return def;
            }
        }
        public static string RemoveInvalidChar(this string source)
        {
            if (string.IsNullOrEmpty(source)) return source;

            byte[] bysSrc = Encoding.Default.GetBytes(source);
            byte[] bysDe = new byte[bysSrc.Length];
            source = "";
            int ilen = 0;
            for (int j = 0; j < bysSrc.Length; j++)
            {

                // Drops control bytes 0 to 31 and 127, keeping all other bytes in their order.
                if (!bysSrc[j].IsInvalidChar())
                {
                    bysDe[ilen] = bysSrc[j];
                    ilen++;
                }
            }
            return Encoding.Default.GetString(bysDe, 0, ilen);
        }
        public static int ToInt32(this double source)
        {
            // Floors rather than truncates, so -1.5 gives -2.
            return (int)Math.Floor(source);
        }
        public static string ToDoubleQuotes(this string source)
        {
            // Doubles each single quote, so it's becomes it''s.
            return source.Replace("'", "''");
        }
    }
}
