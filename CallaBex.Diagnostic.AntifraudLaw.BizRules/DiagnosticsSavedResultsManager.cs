/*
 * Saves each diagnostic run as a numbered JSON file beside the executing assembly, keeps at most
 * ten of them, lists and reloads them, and works out the overall verdict of a run.
 * SaveDiagnosticsToDisk writes a run and then prunes the oldest by their stored date.
 * PreviousDiagnosticsFilesAvailable returns description strings for one installation, newest
 * first. The caller puts the picked string in ChosenPreviousResult, and LoadSingleDiagnostic finds
 * the file whose description equals it. Loading sets ResultsHaveBeenValidated, which
 * GetGlobalResult reads, so a load made before a verdict is computed can turn Error into
 * Validated.
 */
using CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public static class DiagnosticsSavedResultsManager
    {
        /// <summary>
        /// Upper bound on saved run files kept after a save; with 11 readable files, the pruning
        /// loop deletes only the one with the oldest stored date.
        /// </summary>
        private static readonly int MAX_NUMBER_OF_SAVED_RESULTS = 10;
        public static bool LoadPreviousResults = false;
        /// <summary>
        /// Shared between loading and verdicts: LoadSingleDiagnostic sets it from the loaded run's
        /// GlobalResult, and GetGlobalResult reads it to choose Validated instead of Error.
        /// </summary>
        public static bool ResultsHaveBeenValidated = false;
        /// <summary>
        /// Must equal a string built by GetResultDescriptionString, such as one returned by
        /// PreviousDiagnosticsFilesAvailable; a blank value makes LoadSingleDiagnostic return false
        /// at once.
        /// </summary>
        public static string ChosenPreviousResult = "";

        /// <summary>
        /// Holds the date of the run last saved or loaded: SaveDiagnosticsToDisk sets it to
        /// DateTime.Now, and LoadSingleDiagnostic sets it to the stored date.
        /// </summary>
        public static DateTime DateFromCurrentDiagnostics;
        /// <summary>
        /// Es base porque la idea es se lo añadiríamos un numerito detrás
        /// </summary>
        private static string DiagnosticsBaseFileNameForSave
        {
            get
            {
                return "LastDiagnosticSaved";
            }
        }

        /// <summary>
        /// Tries index 1, 2, 3 and so on, and returns the first path that does not exist. With
        /// files 1 and 2 present it returns LastDiagnosticSaved3.json. Once pruning has deleted
        /// file 1, the next save reuses 1, so file numbers do not follow run order; ordering relies
        /// on the stored DiagnosticsDate instead.
        /// </summary>
        private static string GetNextFileNameForSaving()
        {
            string result;
            int idx = 1;
            do
            {
                result = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    DiagnosticsBaseFileNameForSave + (idx++) + ".json");
            } while (File.Exists(result));

            return result;
        }

        /// <summary>
        /// Computes the global verdict here and sends its enum name as text along with the
        /// individual results; the return value and any ErrorCallback call come from
        /// DiagnosticsWebservices.SendResultsToWebservice.
        /// </summary>
        public static bool SendDiagnosticsWebservice(IList<DiagnosticResult> toDiagnostics, Func<string> GetterCodigoLicencia, Func<string> GetterIdUsuario, Func<bool> GetterEsLicenciaInterna, Action<string> ErrorCallback)
        {
            DiagnosticsWebservices oService = new DiagnosticsWebservices();
            return oService.SendResultsToWebservice(toDiagnostics, GetGlobalResult(toDiagnostics).ToString(), GetterCodigoLicencia, GetterIdUsuario, GetterEsLicenciaInterna, ErrorCallback);
        }

        /// <summary>
        /// Returns false on any exception, including a failure to delete during the pruning pass
        /// after the new file has already been written.
        /// </summary>
        public static bool SaveDiagnosticsToDisk(IList<DiagnosticResult> toDiagnostics, string chosenSourceAppInstance, IList<DiagnosticBase.SourceCompanyDataForTesting> empresasSeleccionadas)
        {
            string serializedStr = "";
            try
            {
                DiagnosticsSavedObject toSave = new DiagnosticsSavedObject()
                {
                    AplicacionOrigen = Settings.productoDiagnosticoDestino,
                    ChosenApplicationInstance = chosenSourceAppInstance
                };
                // The same timestamp goes into the file and into the shared field, so the saved
                // run's description can be rebuilt from either.
                DateFromCurrentDiagnostics = DateTime.Now;
                toSave.DiagnosticsDate = DateFromCurrentDiagnostics;
                toSave.ResultadoDiagnostico = toDiagnostics;
                toSave.GlobalResult = GetGlobalResult(toDiagnostics);
                toSave.EmpresasSeleccionadas = empresasSeleccionadas;
                serializedStr = Serialize.SerializeToJSon(toSave);

                // Written before pruning, so the new file counts towards the limit.
                File.WriteAllText(GetNextFileNameForSaving(), serializedStr);
                // Miramos si tenemos más de MAX_NUMBER_OF_SAVED_RESULTS ficheros para borrar los más antiguos
                string[] results = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DiagnosticsBaseFileNameForSave + "*.json");
                if (results.Length > MAX_NUMBER_OF_SAVED_RESULTS)
                {
                    // SortedList keeps dates in ascending order, so First() is the oldest run
                    // still listed. For example, twelve files of which two are unreadable give ten
                    // entries, and nothing is deleted.
                    SortedList<DateTime, string> resultOrder = new SortedList<DateTime, string>();
                    foreach (string resultado in results)
                    {
                        // A file that can't be read, or whose date is already listed (SortedList.Add
                        // throws on a duplicate), is left out of the pruning.
                        try
                        {
                            serializedStr = File.ReadAllText(resultado);
                            DiagnosticsSavedResultsManager.DiagnosticsSavedObject toRestoreResult = Serialize.DeserializeFromJSon<DiagnosticsSavedResultsManager.DiagnosticsSavedObject>(serializedStr);
                            resultOrder.Add(toRestoreResult.DiagnosticsDate, resultado);
                        }
                        catch (Exception) { }
                    }
                    // Removes one entry per pass until ten remain; twelve listed files lose their
                    // two oldest.
                    while (resultOrder.Count > MAX_NUMBER_OF_SAVED_RESULTS)
                    {
                        System.IO.File.Delete(resultOrder.First().Value);
                        resultOrder.Remove(resultOrder.First().Key);
                    }
                }
            }
            catch (Exception) { return false; }
            return true;
        }
        /// <summary>
        /// Shape of one saved run as written to and read from the JSON files; GlobalResult is
        /// stored so that listing and loading can show the verdict without recomputing it.
        /// </summary>
        public class DiagnosticsSavedObject
        {
            public Settings.DiagnosticTargetProduct AplicacionOrigen {get;set;}
            public string ChosenApplicationInstance {get;set;}
            public DateTime DiagnosticsDate {get;set;}

            /// <summary>
            /// Los resultados del diagnóstico
            /// </summary>
            public IList<DiagnosticResult> ResultadoDiagnostico {get;set;}
            /// <summary>
            /// Las empresas sobre las que se ha hecho el diagnóstico
            /// </summary>
            public IList<DiagnosticBase.SourceCompanyDataForTesting> EmpresasSeleccionadas {get;set;}

            public TestResult GlobalResult {get;set;}
        }

        /// <summary>
        /// Load the chosen saved diagnostic and return true, or returns false in case of error or if none matches
        /// </summary>
        public static bool LoadSingleDiagnostic(out IList<DiagnosticResult> results, out IList<DiagnosticBase.SourceCompanyDataForTesting> previousChosenCompanies)
        {
            results = null;
            previousChosenCompanies = null;
            if (String.IsNullOrWhiteSpace(ChosenPreviousResult)) return false;
            try
            {
                string[] resultsFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DiagnosticsBaseFileNameForSave + "*.json");
                foreach (string resultado in resultsFiles)
                {
                    // A file that can't be read is passed over.
                    try
                    {
                        string serializedStr = File.ReadAllText(resultado);
                        DiagnosticsSavedObject toRestoreResult = Serialize.DeserializeFromJSon<DiagnosticsSavedObject>(serializedStr);
                        // Files are tried in the order Directory.GetFiles returns them, and the
                        // first match wins. Because the description is built only from the date to
                        // the second and the verdict, two runs saved in the same second with the
                        // same verdict cannot be told apart.
                        if (ChosenPreviousResult == GetResultDescriptionString(toRestoreResult))
                        {
                            results = toRestoreResult.ResultadoDiagnostico;
                            previousChosenCompanies = toRestoreResult.EmpresasSeleccionadas;
                            DateFromCurrentDiagnostics = toRestoreResult.DiagnosticsDate;
                            // The loaded run decides ResultsHaveBeenValidated, whatever an earlier
                            // load set.
                            ResultsHaveBeenValidated = toRestoreResult.GlobalResult == TestResult.Validated;
                            return true;
                        }
                    }
                    catch (Exception) { }
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Just in string form.
        /// </summary>
        public static IList<string> PreviousDiagnosticsFilesAvailable(string ChosenApplicationInstanceForFiltering)
        {
            try
            {
                string[] resultsFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DiagnosticsBaseFileNameForSave + "*.json");
                // DescComparer reverses date order so the newest run comes first. A run whose date
                // is already listed makes Add throw, and the inner catch skips it.
                SortedList<DateTime, string> resultOrder = new SortedList<DateTime, string>(new DescComparer<DateTime>());
                foreach (string resultado in resultsFiles)
                {
                    // A file that can't be read or names no installation is left out of the list.
                    try
                    {
                        string serializedStr = File.ReadAllText(resultado);
                        DiagnosticsSavedObject toRestoreResult = Serialize.DeserializeFromJSon<DiagnosticsSavedObject>(serializedStr);
                        // Solo metemos los que son para la misma instalación
                        if (toRestoreResult.ChosenApplicationInstance.ToUpper() == ChosenApplicationInstanceForFiltering.ToUpper())
                        {
                            resultOrder.Add(toRestoreResult.DiagnosticsDate, GetResultDescriptionString(toRestoreResult));
                        }
                    }
                    catch (Exception) { }

                }
                // Returns the sorted list's Values view, already in newest-first order; null comes
                // back only when listing the folder throws.
                return resultOrder.Values;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Inverts the default comparison by swapping its arguments, so a later DateTime compares
        /// as smaller and sorts first.
        /// </summary>
        private class DescComparer<T> : IComparer<T>
        {
            public int Compare(T x, T y)
            {
                if (null == x) return -1;
                if (null == y) return 1;
                return Comparer<T>.Default.Compare(y, x);
            }
        }

        /// <summary>
        /// Sums DiagnosticSeverityValue over all results; a null or empty list sums to 0. Only a
        /// sum above 150 changes the verdict: severities 100 and 60 give 160, which means Error, or
        /// Validated when ResultsHaveBeenValidated is set. A sum of exactly 150 stays OK, and
        /// Warning is never returned here.
        /// </summary>
        public static TestResult GetGlobalResult(IList<DiagnosticResult> resultsList)
        {
            TestResult resultado = TestResult.OK;
            int sum = 0;
            if (resultsList != null && resultsList.Count > 0)
            {
                foreach (DiagnosticResult subResult in resultsList)
                {
                    sum += subResult.DiagnosticSeverityValue;
                }
            }
            if (sum > 150)
            {
                if (ResultsHaveBeenValidated)
                {
                    resultado = TestResult.Validated;
                }
                else
                {
                    resultado = TestResult.Error;
                }
            }
            return resultado;
        }

        /// <summary>
        /// Maps each verdict to its user-facing text; any other value throws NotSupportedException,
        /// which also breaks GetResultDescriptionString for a run stored with that value.
        /// </summary>
        public static string GetGlobalResultAsString(TestResult resultado)
        {
            switch (resultado)
            {
                case TestResult.Error: return "Instalación no preparada";
                case TestResult.OK: return "Instalación preparada";
                case TestResult.Warning: return "Instalación preparada con avisos";
                case TestResult.Validated: return "Instalación validada";
                default: throw new NotSupportedException("Resultado no esperado");
            }
        }
        /// <summary>
        /// Depends on the current culture's short date and long time formats, so descriptions
        /// built under another culture will not match. The seconds tell apart two runs saved
        /// within one minute.
        /// </summary>
        public static string GetResultDescriptionString(DiagnosticsSavedObject previousResult)
        {
            return previousResult.DiagnosticsDate.ToShortDateString() + " " + previousResult.DiagnosticsDate.ToLongTimeString() + " - Resultado: " + GetGlobalResultAsString(previousResult.GlobalResult);
        }
    }
}
