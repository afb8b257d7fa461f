using System.Text.RegularExpressions;

namespace calnoNo
{
    /// <summary>
    /// Hilfsfunktionen für Dateinamen in SharePoint-Bibliotheken.
    /// </summary>
    public class FileSystemHelpers
    {
        /// <summary>
        /// Ersetzt die Zeichen, die SharePoint in Dateinamen nicht erlaubt, durch "_"
        /// </summary>
        /// <param name="fileName">der gewünschte Dateiname</param>
        /// <returns>ein gültiger Dateiname</returns>
        public string ConvertToValidSharePointFileName(string fileName)
        {
            // not allowed: ~ " # % & * : < > ? / \ { | } and control characters
            string validName = Regex.Replace(fileName, @"[~""#%&*:<>?/\\{|}\x00-\x1f]", "_");
            // no consecutive dots, no leading or trailing dots or blanks
            validName = Regex.Replace(validName, @"\.{2,}", ".").Trim(' ', '.');
            // SharePoint 2010 allows at most 128 characters
            if (validName.Length > 128)
                validName = validName.Substring(0, 128);
            return validName.Length == 0 ? "_" : validName;
        }
    }
}
