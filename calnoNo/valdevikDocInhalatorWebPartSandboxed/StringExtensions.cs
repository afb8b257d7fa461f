using Microsoft.SharePoint;
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace calnoNo.valdevikDocInhalatorWebPartSandboxed
{
    /// <summary>
    /// https://msdn.microsoft.com/en-IN/library/ff798355(v=office.15).aspx
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// if String is Numeric
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNumeric(this string s)
        {
            //initialize a string to verify that the string is numeric
            string pattern = @"^[0-9]+$";

            //check if string matches with the initialized pattern
            if (System.Text.RegularExpressions.Regex.IsMatch(s, pattern))
            {
                // Only ASCII digits 0-9 count: "123" is numeric, while "", "-5", "1.5" and " 12"
                // are not; a null string makes Regex.IsMatch throw.
                return true;
            }
            return false;
        }
    }

}
