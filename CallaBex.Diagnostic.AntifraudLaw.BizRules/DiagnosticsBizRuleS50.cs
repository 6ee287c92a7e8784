using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// The S50 twin of DiagnosticsBizRuleS200: the terminal, its server folder and SQL login, the
    /// companies of all groups and fiscal years, the selection and the check results for the user
    /// interface. A terminal folder holds config.ini, whose [TAG] / value lines name the server
    /// folder ([SERVIDOR]) and the SQL server, user and password ([SQL_SERVIDOR], [SQL_USUARIO],
    /// [SQL_PASSWORD]).
    /// </summary>
    public class DiagnosticsBizRuleS50
    {
        public const string FunctionsLibrary = "librerias\\sage.ew.functions.dll";
        private const string TerminalConfigFile = "config.ini";
        private const string SetupFile = "SettingsSetup.xml";

        static DiagnosticsBizRuleS50 _instance;
        string _pathSage50Terminal = "";
        DataTable _empresas;
        IList<DiagnosticResult> resultsList;

        public static DiagnosticsBizRuleS50 Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DiagnosticsBizRuleS50();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The licence of the installation, kept encoded in CODCOM; it is not decoded here, so it
        /// stays empty and the checks that need it skip.
        /// </summary>
        public static string NumeroLicenciaS50 = "";

        /// <summary>
        /// A valid terminal is kept as the saved client path for the next start.
        /// </summary>
        public string PathSage50Terminal
        {
            get
            {
                return _pathSage50Terminal;
            }
            set
            {
                _pathSage50Terminal = value ?? "";
                if (ValidatePathSage50Terminal(_pathSage50Terminal))
                {
                    Settings.SaveCurrentPaths(_pathSage50Terminal);
                }
            }
        }

        public string SqlServer => ReadTerminalConfig("[SQL_SERVIDOR]");
        public string SqlUser => ReadTerminalConfig("[SQL_USUARIO]");
        public string SqlPassword => ReadTerminalConfig("[SQL_PASSWORD]");

        public bool ValidatePathSage50Terminal(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(Path.Combine(path, TerminalConfigFile));
        }

        public string GetPathServidorS50()
        {
            return ReadTerminalConfig("[SERVIDOR]");
        }

        public string GetVersionS50()
        {
            return IniAndExeTools.GetVersionLibreria50(Path.Combine(_pathSage50Terminal, FunctionsLibrary));
        }

        /// <summary>
        /// The saved client path and the setup file's terminal, where they exist; the first one
        /// becomes the current terminal when there is none yet.
        /// </summary>
        public List<string> CargarTerminales()
        {
            Settings.LoadSavedPaths(out string pathS50Client);
            SettingsSetup setup = Settings.LoadInstance(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SetupFile));
            List<string> terminales = new[] { pathS50Client, setup?.PathSage50Terminal }
                .Where(ValidatePathSage50Terminal).Distinct().ToList();
            if (string.IsNullOrWhiteSpace(_pathSage50Terminal) && terminales.Count > 0)
            {
                _pathSage50Terminal = terminales[0];
            }
            return terminales;
        }

        /// <summary>
        /// One row per company of each fiscal year of each group: sel, codigo, nombre, NIF, grupo,
        /// NombreGrupo, basedatos and id (hidden), validada. Without fillNewTable the table already
        /// built is returned, so the grid and its ticks share one table.
        /// </summary>
        public DataTable GetEmpresasS50(bool fillNewTable, bool seleccionar, bool incluirValidadas, bool incluirNoValidadas)
        {
            if (!fillNewTable)
                return _empresas;

            try
            {
                _empresas = LeerEmpresasS50(seleccionar, incluirValidadas, incluirNoValidadas);
            }
            catch (Exception ex)
            {
                // No table tells the grid that the installation's companies could not be read.
                LogWriterHelper.LogWriterHelper.WriteDebugLine(LogWriterHelper.LogWriterHelper.ProcessException(ex));
                _empresas = null;
            }
            return _empresas;
        }

        private DataTable LeerEmpresasS50(bool seleccionar, bool incluirValidadas, bool incluirNoValidadas)
        {
            DataTable empresas = new DataTable();
            empresas.Columns.Add("sel", typeof(bool));
            foreach (string column in new[] { "codigo", "nombre", "NIF", "grupo", "NombreGrupo", "basedatos", "id", "validada" })
                empresas.Columns.Add(column, typeof(string));

            ConsultasEmpresaS50 consultas = new ConsultasEmpresaS50();
            foreach (DataRow grupo in consultas.GetGruposEmpresasS50(Connection("EUROWINSYS")).Rows)
            {
                string codigoGrupo = grupo["codigo"].ToString().Trim();
                DataTable ejercicios = consultas.GetEjerciciosEmpresasS50(Connection("COMU" + codigoGrupo));
                foreach (DataRow ejercicio in ejercicios?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    string baseDatos = ejercicio["conexion"].ToString().Trim();
                    DataTable empresasEjercicio = consultas.GetEmpresasDeEjercicioS50(Connection(baseDatos));
                    foreach (DataRow empresa in empresasEjercicio?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                    {
                        string codigo = empresa["codigo"].ToString().Trim();
                        string id = baseDatos + "-" + codigo;
                        bool validada = DiagnosticsValidatedCompanies.IsCompanyValidated(id);
                        if (validada ? incluirValidadas : incluirNoValidadas)
                        {
                            empresas.Rows.Add(seleccionar, codigo, empresa["nombre"].ToString().Trim(), empresa["cif"].ToString().Trim(),
                                              codigoGrupo, grupo["nombre"].ToString().Trim(), baseDatos, id, validada ? "Sí" : "No");
                        }
                    }
                }
            }
            return empresas;
        }

        /// <summary>
        /// One entry per ticked row; an empty or missing table gives an empty list.
        /// </summary>
        public List<DiagnosticBase.SourceCompanyDataForTesting> GetSelectedCompanies()
        {
            return (_empresas?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                .Where(row => Convert.ToBoolean(row["sel"]))
                .Select(row => new DiagnosticBase.SourceCompanyDataForTesting
                {
                    codigoEmpresa = row["codigo"].ToString(),
                    nombreEmpresa = row["nombre"].ToString(),
                    grupoEmpresaS50 = row["grupo"].ToString(),
                    sqlDatabase = row["basedatos"].ToString(),
                    id = row["id"].ToString()
                }).ToList();
        }

        /// <summary>
        /// True as soon as any one selected company is validated.
        /// </summary>
        public bool CompaniesHaveBeenValidated()
        {
            return GetSelectedCompanies().Any(company => DiagnosticsValidatedCompanies.IsCompanyValidated(company.id));
        }

        //RESULTADOS DIAGNÓSTICO
        public enum ResultsColumn
        {
            testDescription,
            resultText,
            testName,
            testResult,
            resultColor
        }

        public object GetDataFromResults(int row, ResultsColumn col)
        {
            switch (col)
            {
                case ResultsColumn.testDescription: return resultsList[row].DiagnosticDescription;
                case ResultsColumn.resultText: return resultsList[row].DiagnosticResultText;
                case ResultsColumn.testName: return resultsList[row].DiagnosticName;
                case ResultsColumn.testResult: return resultsList[row].DiagnosticTestResult;
                default: return resultsList[row].DiagnosticColor;
            }
        }

        public int GetResultsCount()
        {
            return resultsList.Count;
        }

        public void SetResults(IList<DiagnosticResult> resultsParam)
        {
            this.resultsList = resultsParam;
        }

        public IList<DiagnosticResult> GetResultsForSendingDiagnostics()
        {
            return resultsList;
        }

        private string ReadTerminalConfig(string tag)
        {
            return IniAndExeTools.LeerIni(Path.Combine(_pathSage50Terminal, TerminalConfigFile), tag);
        }

        private SqlConnectionData Connection(string database)
        {
            return new SqlConnectionData { serverInstance = SqlServer, userName = SqlUser, userPassword = SqlPassword, database = database };
        }
    }
}
