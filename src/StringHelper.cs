/*
 * Splitting, truncating and joining helpers. Null or empty input returns null or an empty string
 * instead of throwing. The numeric splits log each part they cannot parse and store 0 for it.
 */
using System.Collections.Generic;
using System.Text;

namespace VLabResource
{
    static class StringHelper
    {
        public static string CutString(string str, int index)
        {
            if (string.IsNullOrEmpty(str))
            {
                LogUtility.LogError("[StringHelper] CutString: input string is empty or null.");
                return string.Empty;
            }
            // A string is cut only when it exceeds index + 1 characters. With index 3, "abcdef"
            // becomes "abc...", while "abcd" stays unchanged.
            if (str.Length > index + 1)
            {
                str = str.Substring(0, index) + "...";
            }
            return str;
        }

        public static int[] SplitInts(string str, string separator)
        {
            if (string.IsNullOrEmpty(str))
            {
                LogUtility.LogError("[StringHelper] SplitInts: input string is empty or null.");
                return null;
            }
            var strs = SplitStrings(str, separator);
            if (strs == null)
            {
                return null;
            }
            var ints = new int[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                int value = 0;
                // An unparsable part is logged and stored as 0. For example, "5|x|7" gives [5, 0,
                // 7], and "1||2" gives [1, 0, 2].
                if (!int.TryParse(strs[i], out value))
                {
                    LogUtility.LogError("[StringHelper] unrecognized int string:{0}", strs[i]);
                }
                ints[i] = value;
            }
            return ints;
        }

        public static double[] SplitDoubles(string str, string separator)
        {
            if (string.IsNullOrEmpty(str))
            {
                LogUtility.LogError("[StringHelper] SplitDoubles: input string is empty or null.");
                return null;
            }
            var strs = SplitStrings(str, separator);
            if (strs == null)
            {
                return null;
            }
            var ints = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                double value = 0;
                // Parsing uses the invariant culture, so "1.5" is 1.5 on any machine, while "1,5"
                // fails and becomes 0.
                if (!double.TryParse(strs[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    LogUtility.LogError("[StringHelper] unrecognized double string:{0}", strs[i]);
                }
                ints[i] = value;
            }
            return ints;
        }

        public static string[] SplitStrings(string str, string separator)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(separator))
            {
                return null;
            }
            // Each character of separator splits on its own. Empty parts are kept, so "1||2" with
            // "|" gives three parts.
            string[] strs = str.Split(separator.ToCharArray());
            if (strs == null || strs.Length < 1)
            {
                return null;
            }
            return strs;
        }

        public static string[] SplitStrings(string str, char[] separator)
        {
            if (string.IsNullOrEmpty(str) || separator == null || separator.Length < 1)
            {
                return null;
            }
            // Same as the string overload, except the split characters are passed directly.
            string[] strs = str.Split(separator);
            if (strs == null || strs.Length < 1)
            {
                return null;
            }
            return strs;
        }

        public static string ConnectObjects<T>(ICollection<T> objects, string separator)
        {
            if (objects == null || objects.Count < 1)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            foreach (var item in objects)
            {
                sb.Append(item.ToString()).Append(separator);
            }
            // The last separator, whatever its length, is removed.
            sb.Length -= separator == null ? 0 : separator.Length;
            return sb.ToString();
        }

        public static List<string> ToStringList<T>(ICollection<T> objects)
        {
            // An empty collection gives null, not an empty list.
            if (objects == null || objects.Count < 1)
            {
                return null;
            }
            var strs = new List<string>();
            foreach (var obj in objects)
            {
                strs.Add(obj.ToString());
            }
            return strs;
        }
    }
}
