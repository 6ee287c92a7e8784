using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    /// <summary>
    /// The SqlStandIn reaches the constructor through the "SQL" collection, so every test of this
    /// class works against the same instance.
    /// </summary>
    [Collection("SQL")]
    public class ChecksAgainstSqlTests
    {
        private readonly SqlStandIn _sql;

        public ChecksAgainstSqlTests(SqlStandIn sql)
        {
            _sql = sql;
            // xUnit builds the class anew for each test, so both scripts are loaded again before
            // every test.
            _sql.Load("S50.sql");
            _sql.Load("S200.sql");
        }

        /// <summary>
        /// Single throws when no result or more than one result has the name, so a renamed or
        /// repeated check fails the test here.
        /// </summary>
        internal static DiagnosticResult Named(IList<DiagnosticResult> results, string name) => results.Single(result => result.DiagnosticName == name);

        internal static string Terminal(SqlStandIn sql)
        {
            // Each call gets its own random folder under the temp path, so terminals of different
            // tests never share a config.ini.
            string terminal = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "terminal-" + Path.GetRandomFileName())).FullName;
            File.WriteAllLines(Path.Combine(terminal, "config.ini"), new[] { "[SERVIDOR]", "/srv/s50", "[SQL_SERVIDOR]", sql.Server, "[SQL_USUARIO]", SqlStandIn.User, "[SQL_PASSWORD]", SqlStandIn.Password });
            return terminal;
        }

        [Fact]
        public void S50CompanyListHoldsEveryGroupAndFiscalYearWithItsValidation()
        {
            // Validated before the list is read, so the 2025AA 01 row shows "Sí" and the others
            // "No".
            DiagnosticsValidatedCompanies.ValidateCompany("2025AA-01");
            DiagnosticsBizRuleS50 s50 = DiagnosticsBizRuleS50.Instance;
            s50.PathSage50Terminal = Terminal(_sql);
            DataTable companies = s50.GetEmpresasS50(true, true, true, true);

            Assert.Equal(new[] { "0001 Grupo Uno 2024AA 01 Alfa SL No", "0001 Grupo Uno 2024AA 02 Beta SL No", "0001 Grupo Uno 2025AA 01 Alfa SL Sí", "0002 Grupo Dos 2024BB 01 Gamma SL No" },
                companies.Rows.Cast<DataRow>().Select(row => $"{row["grupo"]} {row["NombreGrupo"]} {row["basedatos"]} {row["codigo"]} {row["nombre"]} {row["validada"]}"));
            // A second call gives back the same table even with other arguments, so the change to
            // "sel" below reaches what GetSelectedCompanies reads.
            Assert.Same(companies, s50.GetEmpresasS50(false, false, true, true));
            // Unticks 2024AA 02; the ids that remain take the form "basedatos-codigo".
            companies.Rows[1]["sel"] = false;
            Assert.Equal(new[] { "2024AA-01", "2025AA-01", "2024BB-01" }, s50.GetSelectedCompanies().Select(company => company.id));
            Assert.True(s50.CompaniesHaveBeenValidated());
        }

        /// <summary>
        /// The S50 checks on the two companies of group 0001 in 2024AA.
        /// </summary>
        private static DiagnosticsManagerS50 S50Manager(SqlStandIn sql)
        {
            var companies = new List<DiagnosticBase.SourceCompanyDataForTesting>
            {
                new DiagnosticBase.SourceCompanyDataForTesting { grupoEmpresaS50 = "0001", codigoEmpresa = "01", nombreEmpresa = "Alfa SL", sqlDatabase = "2024AA" },
                new DiagnosticBase.SourceCompanyDataForTesting { grupoEmpresaS50 = "0001", codigoEmpresa = "02", nombreEmpresa = "Beta SL", sqlDatabase = "2024AA" }
            };
            return new DiagnosticsManagerS50(sql.Server, SqlStandIn.User, SqlStandIn.Password, companies, null);
        }

        /// <summary>
        /// Runs the checks in a culture with the Spanish date and number patterns that the first
        /// check asks for.
        /// </summary>
        private static IList<DiagnosticResult> Run(DiagnosticsManagerS50 manager, CultureInfo spanishPatterns)
        {
            // The culture is restored in finally so that a run that throws does not leave its
            // patterns on the thread for the tests after it.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = spanishPatterns;
            try
            {
                return manager.RunDiagnostics();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Used by other test classes that need an S50 run over the same data.
        /// </summary>
        internal static IList<DiagnosticResult> RunS50(SqlStandIn sql) => Run(S50Manager(sql), new CultureInfo("es-ES"));

        [Fact]
        public void S50RunPassesAndFailsChecksOnTheSqlDataAndReportsFailedQueries()
        {
            DiagnosticsManagerS50 manager = S50Manager(_sql);
            IList<DiagnosticResult> results = Run(manager, new CultureInfo("es-ES"));

            Assert.Equal(TestResult.OK, Named(results, "Nuevo sistema de seguridad en personalizaciones").DiagnosticTestResult);
            DiagnosticResult duplicated = Named(results, "Varias empresas con mismo nombre y/o NIF");
            Assert.Equal(TestResult.Error, duplicated.DiagnosticTestResult);
            Assert.StartsWith("Existen empresas duplicadas.", duplicated.DiagnosticResultText[0]._body);
            Assert.Equal(TestResult.Warning, Named(results, "Creación de documentos usando Add-on Importador de documentos").DiagnosticTestResult);

            // More than ten entries without validation made after the installation of 50.7790
            // (dated in the literal that the check writes in the Spanish culture) are reported.
            DiagnosticResult imported = Named(results, "Asientos importados directamente a base de datos");
            Assert.Equal(TestResult.Error, imported.DiagnosticTestResult);
            Assert.Contains("0001 - Grupo Uno - 01 - Alfa SL", imported.DiagnosticResultText[0]._body);
            Assert.DoesNotContain(" - 02 - ", imported.DiagnosticResultText[0]._body);
            // Invoices repeated with the same date and number count once, so 0001, 0001, 0002 are
            // consecutive; a group whose CODCOM has no row excludes no customer code.
            Assert.Equal(TestResult.OK, Named(results, "Correlación de númeración y fecha de expedición de facturas").DiagnosticTestResult);
            Assert.Equal(TestResult.OK, Named(results, "Clientes sin datos fiscales").DiagnosticTestResult);

            // A check whose query fails gives an Error result with the server's message, and the
            // run goes on to the checks after it.
            DiagnosticResult failed = Named(results, "Diseños para impresión de facturas de venta personalizados");
            Assert.Equal(TestResult.Error, failed.DiagnosticTestResult);
            Assert.StartsWith("Mensaje devuelto: Invalid object name 'REPLAN'.", failed.DiagnosticResultText[0]._body);
            Assert.Equal("Importación de asientos de factura de venta usando Add-on Importador Excel de facturas en asientos", results.Last().DiagnosticName);

            // The same manager run again, where the clock shows 12 hours: the entries are counted
            // afresh, and the installation date reaches the server as a date, whatever the
            // culture's time format.
            CultureInfo twelveHours = (CultureInfo)new CultureInfo("es-ES").Clone();
            // Only the time pattern and its designators change, so dates keep the Spanish day and
            // month order.
            twelveHours.DateTimeFormat.LongTimePattern = "h:mm:ss tt";
            twelveHours.DateTimeFormat.AMDesignator = "a. m.";
            twelveHours.DateTimeFormat.PMDesignator = "p. m.";
            DiagnosticResult again = Named(Run(manager, twelveHours), "Asientos importados directamente a base de datos");
            // An equal body shows that the second run neither doubles the count nor drops the
            // entries.
            Assert.Equal(imported.DiagnosticResultText[0]._body, again.DiagnosticResultText[0]._body);
        }

        [Fact]
        public void S200RunIncludesTheProjectAndExpedientCalculationChecks()
        {
            // The target product is a static setting, switched to Sage200 only for this run and
            // set back to Sage50 after it.
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage200;
            var companies = new List<DiagnosticBase.SourceCompanyDataForTesting>
            {
                new DiagnosticBase.SourceCompanyDataForTesting { grupoEmpresaS50 = _sql.Server, codigoEmpresa = "1", sqlDatabase = "S200DB" },
                new DiagnosticBase.SourceCompanyDataForTesting { grupoEmpresaS50 = _sql.Server, codigoEmpresa = "2", sqlDatabase = "S200DB" }
            };
            IList<DiagnosticResult> results = new DiagnosticsManagerS200(_sql.Server, SqlStandIn.User, SqlStandIn.Password, companies, null).RunDiagnostics();
            Settings.productoDiagnosticoDestino = Settings.DiagnosticTargetProduct.Sage50;

            DiagnosticResult projects = Named(results, "Cálculo de proyectos");
            Assert.Equal(TestResult.Error, projects.DiagnosticTestResult);
            // The body is HTML, one project per line after the "PROYECTOS:" heading.
            Assert.Contains("PROYECTOS: <br/>1 - Gamma SA<br/>", projects.DiagnosticResultText[0]._body);
            Assert.Equal(TestResult.OK, Named(results, "Cálculo de expedientes").DiagnosticTestResult);
            Assert.Equal(TestResult.OK, Named(results, "Cálculo de ofertas de venta").DiagnosticTestResult);
        }
    }
}
