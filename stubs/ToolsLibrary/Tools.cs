// Stand-in for ToolsLibrary.util.Tools of the maker's ToolsLibrary: string and object conversions
// that fall back to a default.
using System;

namespace ToolsLibrary.util
{
    public static class Tools
    {
        public static bool StrToBool(string str)
        {
            return StrToBool(str, false);
        }

        public static bool StrToBool(string str, bool defaultValue)
        {
            bool result;
            return bool.TryParse(str == null ? null : str.Trim(), out result) ? result : defaultValue;
        }

        public static int StrToInt(string str)
        {
            return StrToInt(str, 0);
        }

        public static int StrToInt(string str, int defaultValue)
        {
            int result;
            return int.TryParse(str == null ? null : str.Trim(), out result) ? result : defaultValue;
        }

        public static int ObjToInt(object obj)
        {
            return StrToInt(Convert.ToString(obj));
        }
    }
}
