using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    public class LauncherTests
    {
        [Fact]
        public void LauncherGoesThroughTheUpdaterAndStartsTheWizardWithTheUserArguments()
        {
            // A new folder each run, so files left by an earlier run can't stand in for what this
            // run writes.
            string installFolder = Path.Combine(Path.GetTempPath(), "launcher-" + Path.GetRandomFileName());
            Directory.CreateDirectory(installFolder);
            foreach (string file in new[] { "CallaBex.Diagnostic.AntifraudLaw.Setup.exe", "CallaBex.Diagnostic.AntifraudLaw.Setup.Domain.dll", "CallaBex.S50.Update.dll", "log4net.dll" })
                File.Copy(Path.Combine(TestFolder, file), Path.Combine(installFolder, file));
            // The wizard is replaced by a script that writes down the arguments it gets.
            string wizard = Path.Combine(installFolder, "CallaBex.Diagnostic.AntifraudLaw.exe");
            // The path in the script is relative, so arguments.txt lands in the working directory
            // the wizard is started with. Each argument goes on its own line.
            File.WriteAllText(wizard, "#!/bin/sh\nprintf '%s\\n' \"$@\" > arguments.txt\n");
            // An installation whose setup.ini turns the FTP update on.
            File.WriteAllLines(Path.Combine(installFolder, "setup.ini"), new[] { "[ACT_FTP]", "true", "[FTP_LIBRERIAS_DTS]", "librerias" });
            // The script must be executable to be started as a program. File.WriteAllText does not
            // set that bit.
            Process.Start("chmod", "+x \"" + wizard + "\" \"" + Path.Combine(installFolder, "CallaBex.Diagnostic.AntifraudLaw.Setup.exe") + "\"").WaitForExit();

            var start = new ProcessStartInfo("mono", "CallaBex.Diagnostic.AntifraudLaw.Setup.exe pathS50=/s50 \"terminal=Mi terminal\"") { WorkingDirectory = installFolder, UseShellExecute = false };
            Process.Start(start).WaitForExit();

            string arguments = Path.Combine(installFolder, "arguments.txt");
            // The launcher can return before the wizard it started has written anything. This
            // waits up to 300 × 100 ms = 30 s for the file.
            for (int i = 0; i < 300 && !File.Exists(arguments); i++)
                Thread.Sleep(100);
            // The file can exist before the script has finished writing into it.
            Thread.Sleep(200);
            // The user arguments arrive in order after two "noupdate" entries. The quoted
            // "terminal=Mi terminal" stays one argument, space included.
            Assert.Equal(new[] { "noupdate", "noupdate", "pathS50=/s50", "terminal=Mi terminal" }, File.ReadAllLines(arguments));
        }

        private static string TestFolder => Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location);
    }
}
