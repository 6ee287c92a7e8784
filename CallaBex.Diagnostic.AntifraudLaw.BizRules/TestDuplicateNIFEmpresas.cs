/*
 * Checks whether the given companies repeat a name or a tax ID (NIF). RunTest loads one row per
 * company into an in-memory DataTable through NewRowDt, which reads the NIF from that company's
 * own database using the shared consultasEmpresaS50 instance. Four LINQ groupings over that table
 * then look for repeats. If any grouping yields a group, the result is an Error with severity 20;
 * otherwise it is OK with severity 0. CreateDatatable must run before NewRowDt, because NewRowDt
 * writes row fields by column name.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>Las empresas deben tener un nombre y NIF únicos</summary>
    /// <remarks>
    /// Esto es obligatorio en S50 pero no en otros productos, y solo si gestionan facturación
    /// 
    /// El test comprueba que en ninguna empresa hay dos empresas que tengan un nombre o NIF duplicado.
    /// </remarks>
    public class TestDuplicateNIFEmpresas : DiagnosticBase
    {
        /// <summary>
        /// Shared by every NewRowDt call, where it runs the per-company NIF lookup.
        /// </summary>
        ConsultasEmpresaS50 consultasEmpresaS50 = new ConsultasEmpresaS50();

        internal override string GetID()
        {
            return "1.7";
        }

        internal override string GetDescription()
        {
            return "Si existen varias empresas con mismo nombre y/o mismo NIF teniendo en cuenta todos los grupos de empresa";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Varias empresas con mismo nombre y/o NIF";
        }

        /// <summary>
        /// The server credentials are combined with each company's sqlDatabase to query the NIF,
        /// and the other company fields come straight from sourceCompaniesData. An empty list
        /// leaves the table empty, so no grouping yields anything and the result is OK.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            var diagnosticResult = new DiagnosticResult();

            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();

            List<Tuple<string, string>> duplicatedNames = new List<Tuple<string, string>>();
            List<string> duplicatedNIFs = new List<string>();

            // Set to true when any of the four duplicate queries returns a group, so here it means
            // duplicates were found.
            bool tested = false;

            var empresas = CreateDatatable();

            foreach (var empresa in sourceCompaniesData)
            {
                SqlConnectionData sqlConnector = new SqlConnectionData
                {
                    database = empresa.sqlDatabase,
                    serverInstance = databaseServer,
                    userName = databaseUser,
                    userPassword = databasePassword
                };

                // Makes one database query per company, so run time grows with the number of
                // companies.
                NewRowDt(ref empresas, empresa, sqlConnector);
            }

            // First check looks for the same name inside the same company group. For example, two
            // rows with grupo G1 and nombre A form one group of count 2 and trigger the error,
            // while the same name in groups G1 and G2 does not match here. Names are compared
            // exactly, so letter case matters, and blank names count as equal.
            var duplicatenombreGrupoEmpresa =
                from emp in empresas.AsEnumerable()
                group emp by new
                {
                    grupoEmpresa = emp.Field<string>("grupo"),
                    nombreEmpresa = emp.Field<string>("nombre")
                } into grp
                where grp.Count() > 1
                select new
                {
                    grupoEmpresa = grp.Key.grupoEmpresa,
                    nombreEmpresa = grp.Key.nombreEmpresa
                };

            // Second check looks for the same NIF inside the same group. Rows whose NIF is empty
            // or only whitespace are filtered out first, so companies without a NIF never count as
            // duplicates of one another.
            var duplicatenifGrupoEmpresa =
                from emp in empresas.AsEnumerable()
                where string.IsNullOrEmpty(emp.Field<string>("nif").Trim()) == false
                group emp by new
                {
                    grupoEmpresa = emp.Field<string>("grupo"),
                    nifEmpresa = emp.Field<string>("nif")
                } into grp
                where grp.Count() > 1
                select new
                {
                    grupoEmpresa = grp.Key.grupoEmpresa,
                    nifEmpresa = grp.Key.nifEmpresa
                };

            // Third check ignores the group and looks for the same name among rows whose database
            // names share their first four characters. Every database name must therefore be at
            // least four characters long, or Substring throws.
            var duplicatenombreGrupoEmpresaEjer =
                from emp in empresas.AsEnumerable()
                group emp by new
                {
                    nombreEmpresa = emp.Field<string>("nombre"),
                    ejercicio = emp.Field<string>("conexion").ToString().Substring(0, 4)
                } into grp
                where grp.Count() > 1
                select new
                {
                    nombreEmpresa = grp.Key.nombreEmpresa,
                    ejercicio = grp.Key.ejercicio
                };

            // Fourth check works like the third but on non-blank NIFs. For example, two companies
            // with the same NIF, in databases whose names start with the same four characters, are
            // flagged even if they belong to different groups.
            var duplicatenifGrupoEmpresaEjer =
                from emp in empresas.AsEnumerable()
                where string.IsNullOrEmpty(emp.Field<string>("nif").Trim()) == false
                group emp by new
                {
                    nifEmpresa = emp.Field<string>("nif"),
                    ejercicio = emp.Field<string>("conexion").ToString().Substring(0, 4)
                } into grp
                where grp.Count() > 1
                select new
                {
                    nifEmpresa = grp.Key.nifEmpresa,
                    ejercicio = grp.Key.ejercicio
                };

            // The queries are deferred LINQ, so they are evaluated here. Any stops at the first
            // duplicate group it finds, and the groups themselves are never reported in the
            // message.
            if (duplicatenombreGrupoEmpresaEjer.Any() || duplicatenombreGrupoEmpresa.Any() || duplicatenifGrupoEmpresaEjer.Any() || duplicatenifGrupoEmpresa.Any())
            {
                tested = true;
            }

            IndividualTestResult individualTest = new IndividualTestResult();

            individualTest._header = "";

            diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

            diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestDuplicateNIFEmpresas.html";

            // With no duplicates the result is OK, shown in green with severity 0.
            if (tested == false)
            {
                individualTest._body = "No existen duplicados de las empresas revisadas.";

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                diagnosticResult.DiagnosticColor = TestResultColor.Green;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {               
                // When duplicates are found the result is an Error shown in blue with severity 20,
                // and the fixed message does not say which companies are involved.
                individualTest._body = MensajeError();

                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult>() { individualTest };

                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Blue;
                diagnosticResult.DiagnosticSeverityValue = 20;
            }

            return diagnosticResult;
        }

        /// <summary>
        /// Genera el texto del mensaje de error.
        /// </summary>
        /// <returns></returns>
        private string MensajeError()
        {
            string msg = string.Empty;
            string newLine = "<br/>";

            // The message is HTML, with lines separated by <br/>.
            msg = "Existen empresas duplicadas. La nueva Ley Antifraude especifica que la gestión de una empresa se debe realizar en una sola empresa." + newLine;
            msg += "Si son empresas para pruebas, modifica la información fiscal para evitar sospechas de doble contabilidad, si no las usas elimínalas.";

            return msg;
        }

        /// <summary>
        /// Crea un Datatable donde rellenar los datos de cada empresa
        /// </summary>
        /// <returns></returns>
        private DataTable CreateDatatable()
        {
            // Every column is a string, and the grouping queries read them with Field<string>, so
            // the column types and those reads must stay in step.
            DataTable dt = new DataTable();
            dt.Columns.Add("codigo", typeof(string));
            dt.Columns.Add("nombre", typeof(string));
            dt.Columns.Add("nif", typeof(string));
            dt.Columns.Add("grupo", typeof(string));
            dt.Columns.Add("conexion", typeof(string));

            return dt;
        }

        /// <summary>
        /// Crea un registro por cada empresa.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="companyData"></param>
        /// <param name="connector"></param>
        private void NewRowDt(ref DataTable dt, SourceCompanyDataForTesting companyData, SqlConnectionData connector)
        {
            // The NIF comes from the company's database, while name, group and database come from
            // the input record. The conexion column holds the database name that the grouping
            // later cuts to four characters.
            string NIF = consultasEmpresaS50.GetNIFEmpresaS50(companyData.codigoEmpresa, connector);

            DataRow row = dt.NewRow();

            row["codigo"] = companyData.codigoEmpresa;
            row["nombre"] = companyData.nombreEmpresa;
            row["nif"] = NIF;
            row["grupo"] = companyData.grupoEmpresaS50;
            row["conexion"] = companyData.sqlDatabase;

            dt.Rows.Add(row);
        }
    }
}
