// Stand-in for the maker's updater library (CallaBex.S50.Update), which cannot be had here.
// It does the work its subclass describes with no update server: when the subclass allows the
// update and PathServer holds a newer ExecutableFile than PathTerminal, it copies it over, then
// starts LaunchExe with _ArgumentsToLaunch. Nothing is downloaded.
using System;
using System.Diagnostics;
using System.IO;
using CallaBex.S50.Update.Classes;

namespace CallaBex.S50.Update
{
    public abstract class UpdateLibrary
    {
        public abstract IUpdateLog Log { get; }
        public abstract string _ArgumentsToLaunch { get; set; }
        public abstract bool ShowProcessBar { get; }
        public abstract string ExecutableFile { get; }
        public abstract string PathServer { get; }
        public abstract string Version { get; }
        public abstract string PathTerminal { get; }
        public abstract string TypeLibraryPath { get; }
        public abstract string Modulo { get; }
        public abstract DateTime UpdateDate { get; }
        public abstract string Title { get; }
        public abstract string LaunchExe { get; }
        public abstract bool LogActive { get; }
        public abstract bool UpdateTerminal { get; }
        protected abstract string FTPId { get; }

        public abstract bool ValidateDate();
        public abstract bool ValidateLicense();

        /// <summary>
        /// The version information of a file, or null when the file does not exist.
        /// </summary>
        public FileVersionInfo GetFileVersion(string path)
        {
            return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path) : null;
        }

        public void LaunchUpdateProcess()
        {
            WriteLog("Actualización de " + Modulo + " " + Version + " desde " + PathServer);
            if (UpdateTerminal && ValidateDate() && ValidateLicense())
            {
                string serverFile = Path.Combine(PathServer, Path.GetFileName(ExecutableFile));
                FileVersionInfo serverVersion = GetFileVersion(serverFile);
                FileVersionInfo terminalVersion = GetFileVersion(ExecutableFile);
                if (serverVersion != null && Path.GetFullPath(serverFile) != Path.GetFullPath(ExecutableFile)
                    && (terminalVersion == null || ToVersion(serverVersion) > ToVersion(terminalVersion)))
                {
                    File.Copy(serverFile, ExecutableFile, true);
                    WriteLog("Copiado " + serverFile + " en " + ExecutableFile);
                }
            }
            WriteLog("Lanzando " + LaunchExe + " " + _ArgumentsToLaunch);
            Process.Start(new ProcessStartInfo(LaunchExe, _ArgumentsToLaunch) { UseShellExecute = false, WorkingDirectory = PathTerminal });
        }

        private static Version ToVersion(FileVersionInfo info)
        {
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        private void WriteLog(string line)
        {
            if (LogActive)
                Log.Write(line);
        }
    }
}
