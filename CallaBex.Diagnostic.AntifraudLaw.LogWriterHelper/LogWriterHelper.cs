/*
 * Logging is opt-in: lines are written only when a log file already exists beside the executing
 * assembly or in the temp folder. The first check caches its result in _logStatus and picks which
 * of the two paths to use. WriteDebugLine appends timestamped lines and retries on failure. Once
 * retries run out it turns logging off and reports the failure to a ".meta" file, or else to the
 * Application event log. ResetLogStatus makes the next write check the file locations again, and
 * ProcessException turns an exception and its inner exceptions into text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;


namespace CallaBex.Diagnostic.AntifraudLaw.LogWriterHelper
{
    public static class LogWriterHelper
    {
        #region Constants
        private const string LogFilename = "DiagnosticsAntifraud.log";
        /// <summary>
        /// Used as the event log source name when even the ".meta" file cannot be written.
        /// </summary>
        private const string FallbackRegistryKey = "Diagnostics Antifraud Law Logger";
        #endregion

        #region Private subs and functions

        private static string debugFileNameBesideAssembly = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LogFilename);
        private static string debugFileNameInTemp = Path.Combine(Path.GetTempPath(), LogFilename);
        /// <summary>
        /// Only a default; writeLog replaces it with whichever location actually holds the log
        /// file.
        /// </summary>
        private static string debugFilenameDefinitive = debugFileNameBesideAssembly;

        /// <summary>
        /// Tri-state cache where -1 means not checked yet, so the File.Exists probes run only on
        /// first use or after ResetLogStatus. The assembly folder wins when both files exist. If
        /// neither exists, 0 is stored and logging stays off even if a file appears later, until a
        /// reset.
        /// </summary>
        private static bool writeLog
        {
            get
            {
                if (_logStatus == -1)
                {
                    if (File.Exists(debugFileNameBesideAssembly))
                    {
                        debugFilenameDefinitive = debugFileNameBesideAssembly;
                        _logStatus = 1;
                    }
                    else if (File.Exists(debugFileNameInTemp))
                    {
                        debugFilenameDefinitive = debugFileNameInTemp;
                        _logStatus = 1;
                    }
                    else
                    {
                        _logStatus = 0;
                    }
                }
                return _logStatus == 1;
            }
        }

        private static int _logStatus = -1;
        private static int _retryAttempts = 3;
        private static int _retryIntervalMs = 100;
        #endregion

        #region Public subs and functions
        public static void WriteDebugLine(string debugText)
        {
            if (writeLog)
            {
                bool success;
                int attempts = 0;

                // The timestamp uses the current culture's default date and time format.
                string finalText = DateTime.Now.ToString() + " -> " + debugText + Environment.NewLine;
                do
                {
                    try
                    {
                        File.AppendAllText(debugFilenameDefinitive, finalText);
                        success = true;
                    }
                    catch
                    {
                        // Only failures are counted: with 3 attempts, failures one and two each
                        // sleep 100 ms, and the third gives up. That is at most three writes and
                        // 200 ms of waiting per message.
                        attempts++;
                        success = false;
                        if (attempts < _retryAttempts)
                        {
                            Thread.Sleep(_retryIntervalMs);
                        }
                        else
                        {
                            // Turns logging off for all later calls until ResetLogStatus, so a
                            // broken target does not cost three retries on every message.
                            _logStatus = 0;
                            string strLogText = "Se ha producido un error no recuperable al generar trazas en el archivo " + debugFilenameDefinitive + Environment.NewLine +
                                                " - Archivo: " + debugFilenameDefinitive + Environment.NewLine +
                                                " - Último mensaje: " + finalText;
                            try
                            {
                                // For example, the report goes to "DiagnosticsAntifraud.log.meta"
                                // next to the chosen log file.
                                File.AppendAllText(debugFilenameDefinitive + ".meta", strLogText);
                            }
                            catch
                            {
                                try
                                {
                                    // Last fallback. Any failure here is swallowed, so
                                    // WriteDebugLine never throws to its caller.
                                    using (EventLog eventLog = new EventLog("Application"))
                                    {
                                        eventLog.Source = FallbackRegistryKey;
                                        eventLog.WriteEntry(strLogText, EventLogEntryType.Warning);
                                    }
                                }
                                catch { /* No se registra 100% en ningún lado... algo no está correcto, pero no paramos por ello */ }
                            }
                        }
                    }
                } while (!success && attempts < _retryAttempts);
            }
        }

        /// <summary>
        /// Lets logging resume after it was turned off, or after a log file was created while the
        /// process runs.
        /// </summary>
        public static void ResetLogStatus()
        {
            _logStatus = -1;
        }

        /// <summary>
        /// ex must not be null, since its members are read directly. Flatten unwraps nested
        /// AggregateExceptions into one list of leaf exceptions, numbered from 1. For each of
        /// these, and for a plain exception, only one level of InnerException is written, so deeper
        /// causes are left out.
        /// </summary>
        public static string ProcessException(Exception ex)
        {
            string message = "**** Datos de excepción no controlada ****" + Environment.NewLine;
            message += " Mensaje: " + ex.Message + Environment.NewLine;
            message += " Origen: " + ex.Source + Environment.NewLine;
            message += " Pila: " + ex.StackTrace + Environment.NewLine;

            if (ex is AggregateException aggregateEx)
            {
                aggregateEx = aggregateEx.Flatten();

                for (int j = 0; j < aggregateEx.InnerExceptions.Count; j++)
                {
                    Exception tmpEx = aggregateEx.InnerExceptions[j];
                    message += " Mensaje excepcion anidada " + (j + 1).ToString() + " : " + tmpEx.Message + Environment.NewLine;
                    message += " Origen excepcion anidada " + (j + 1).ToString() + " : " + tmpEx.Source + Environment.NewLine;
                    message += " Pila excepcion anidada " + (j + 1).ToString() + " : " + tmpEx.StackTrace + Environment.NewLine;

                    if (tmpEx.InnerException != null)
                    {
                        message += " Mensaje excepcion anidada " + (j + 1).ToString() + " Inner : " + tmpEx.InnerException.Message + Environment.NewLine;
                        message += " Origen excepcion anidada " + (j + 1).ToString() + " Inner : " + tmpEx.InnerException.Source + Environment.NewLine;
                        message += " Pila excepcion anidada " + (j + 1).ToString() + " Inner : " + tmpEx.InnerException.StackTrace + Environment.NewLine;
                    }
                }
            }
            else if (ex.InnerException != null)
            {
                message += " Mensaje Inner Exception: " + ex.InnerException.Message + Environment.NewLine;
                message += " Origen Inner Exception: " + ex.InnerException.Source + Environment.NewLine;
                message += " Pila Inner Exception: " + ex.InnerException.StackTrace + Environment.NewLine;
            }
            return message;
        }
        #endregion
    }
}
