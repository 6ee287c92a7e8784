using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools
{
    /// <summary>
    /// Reads "[TAG]" / value ini files and the versions of the installation's libraries.
    /// </summary>
    public static class IniAndExeTools
    {
        /// <summary>
        /// The trimmed line that follows the line "[TAG]"; "" when the file or the tag is missing.
        /// </summary>
        public static string LeerIni(string iniFile, string tag)
        {
            string[] lines = File.Exists(iniFile) ? File.ReadAllLines(iniFile) : new string[0];
            int index = Array.FindIndex(lines, line => line.Trim() == tag);
            return index >= 0 && index + 1 < lines.Length ? lines[index + 1].Trim() : "";
        }

        /// <summary>
        /// The assembly version of a library, "" when it does not exist.
        /// </summary>
        public static string GetVersionLibreria50(string libraryPath)
        {
            return File.Exists(libraryPath) ? AssemblyName.GetAssemblyName(libraryPath).Version.ToString() : "";
        }

        /// <summary>
        /// Whether a module library, beside the terminal's functions library, references the
        /// functions library at the given version. A library that is not there references nothing.
        /// </summary>
        public static bool LibreriaReferencias50(string libreria, string version)
        {
            string functionsLibrary = Path.Combine(DiagnosticsBizRuleS50.Instance.PathSage50Terminal, DiagnosticsBizRuleS50.FunctionsLibrary);
            string libraryPath = Path.Combine(Path.GetDirectoryName(functionsLibrary), libreria);
            if (!File.Exists(libraryPath))
                return false;
            string functionsName = Path.GetFileNameWithoutExtension(functionsLibrary);
            return Assembly.ReflectionOnlyLoadFrom(libraryPath).GetReferencedAssemblies()
                .Any(reference => string.Equals(reference.Name, functionsName, StringComparison.OrdinalIgnoreCase) && reference.Version.ToString() == version);
        }

        /// <summary>
        /// The latest version that the web service reports, as a plain version text such as
        /// "50.7790.0"; -1 when the reply holds none. The plain reply carries no hash to verify.
        /// </summary>
        public static int GetVersionAvailable50_2026Compatible(string webServiceResponse, out bool verifyHash)
        {
            verifyHash = false;
            return Version.TryParse(webServiceResponse.Trim().Trim('"'), out Version version) ? ToComparableNumber(version) : -1;
        }

        /// <summary>
        /// The file version of an installed file; -1, and found false, when it does not exist.
        /// </summary>
        public static int GetVersionMainExe50_2026Compatible(string filePath, out bool found)
        {
            found = File.Exists(filePath);
            if (!found)
                return -1;
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
            return ToComparableNumber(new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart));
        }

        /// <summary>
        /// Packs major.minor.build into one number, so that the 50.x numbering and a 2026.x
        /// numbering compare in order: 50.7790.1 gives 50779001.
        /// </summary>
        private static int ToComparableNumber(Version version)
        {
            return version.Major * 1000000 + version.Minor * 100 + Math.Max(version.Build, 0);
        }
    }
}
