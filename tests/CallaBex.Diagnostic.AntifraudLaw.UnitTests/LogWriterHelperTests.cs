using System;
using System.IO;
using Xunit;
using Log = CallaBex.Diagnostic.AntifraudLaw.LogWriterHelper.LogWriterHelper;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    public class LogWriterHelperTests
    {
        [Fact]
        public void WritesOnlyWhenTheLogFileExistsBesideTheAssembly()
        {
            string besideAssembly = Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "DiagnosticsAntifraud.log");
            string inTemp = Path.Combine(Path.GetTempPath(), "DiagnosticsAntifraud.log");
            // Both places the log could go are cleared first, so a file left by another run can't
            // sway either check.
            File.Delete(besideAssembly);
            File.Delete(inTemp);
            try
            {
                // The helper is reset before each write, so whether the file exists is looked up
                // anew.
                Log.ResetLogStatus();
                Log.WriteDebugLine("sin fichero");
                Assert.False(File.Exists(besideAssembly));
                // With no file beside the assembly, nothing is created in the temp folder either.
                Assert.False(File.Exists(inTemp));

                File.WriteAllText(besideAssembly, "");
                Log.ResetLogStatus();
                Log.WriteDebugLine("con fichero");
                // Only the end of the line is fixed. What comes before " -> " is not compared.
                Assert.EndsWith(" -> con fichero" + Environment.NewLine, File.ReadAllText(besideAssembly));
            }
            finally
            {
                File.Delete(besideAssembly);
                // Reset after the delete, so later tests don't go on with the status found here.
                Log.ResetLogStatus();
            }
        }

        [Fact]
        public void ProcessExceptionListsInnerAndNestedExceptions()
        {
            string plain = Log.ProcessException(new Exception("fuera", new InvalidOperationException("dentro")));
            Assert.Contains(" Mensaje: fuera", plain);
            Assert.Contains(" Mensaje Inner Exception: dentro", plain);

            // The inner aggregate's exceptions carry on the numbering: "dos" is nested 2, and its
            // inner "causa" is listed under the same number.
            var nested = new AggregateException(new Exception("uno"), new AggregateException(new Exception("dos", new Exception("causa"))));
            string aggregated = Log.ProcessException(nested);
            Assert.Contains(" Mensaje excepcion anidada 1 : uno", aggregated);
            Assert.Contains(" Mensaje excepcion anidada 2 : dos", aggregated);
            Assert.Contains(" Mensaje excepcion anidada 2 Inner : causa", aggregated);
        }
    }
}
