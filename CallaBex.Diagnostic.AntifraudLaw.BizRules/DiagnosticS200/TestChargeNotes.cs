using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    /// <summary>
    /// Diagnostic 4.7. Lists the companies with customised charge-note maintenance, grouped by the
    /// "pantalla" column. The filter comes from the constructor.
    /// </summary>
    public class TestChargeNotes : DiagnosticBase
    {
        #region aux
        /// <summary>
        /// The filter string reaches the query as given. The caller decides which companies it
        /// covers.
        /// </summary>
        public TestChargeNotes(string lisEmpresasFiltro)
        {
            _lisEmpresasFiltro = lisEmpresasFiltro;
        }

        string _lisEmpresasFiltro = "";

        /// <summary>
        /// Identificador del test de diagnóstico a ejecutar
        /// </summary>
        /// <returns>string idTest: ID del test seleccionado (ej: 4.7)</returns>
        internal override string GetID()
        {
            return "4.7";
        }

        /// <summary>
        /// El nombre del test de diagnóstco a ejecutar
        /// </summary>
        /// <returns>string name: Nombre del test (ej: Notas de cargo)</returns>
        internal override string GetName()
        {
            return "Notas de cargo";
        }
        internal override string GetDescription()
        {
            return "El mantenimiento de notas de cargo no está personalizado.";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }
        /// <summary>
        /// Este método retorna el mensaje cuando el test de diagnóstico no da fallo.
        /// </summary>
        internal string Getbody()
        {
            return @"El mantenimiento de notas de cargo no está personalizado.";
        }
        #endregion

        # region Test

        /// <summary>
        /// Only the first entry of sourceCompaniesData is used, for its database, so the list must
        /// hold at least one entry.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string list = "";
            // Holds the previous row's pantalla, so a heading is written only when the value
            // changes.
            string sPantallaAnt = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestChargeNotes(mySqlConnectionData, _lisEmpresasFiltro );
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    // Headings are emitted on change, not per distinct value. Rows must arrive
                    // grouped by pantalla, or the same heading appears again. Because sPantallaAnt starts
                    // empty, rows with an empty pantalla before any other value get no heading.
                    if (sPantallaAnt != row["pantalla"].ToString())
                    {
                        // Each group starts with a <br/>, so consecutive groups are separated by a
                        // blank line.
                        list = list + @"<br/>" + row["pantalla"].ToString() + ": <br/>";
                        sPantallaAnt = row["pantalla"].ToString();
                    }
                    
                    // Company lines are added under the most recent heading.
                    list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                }
            }
            IndividualTestResult _DiagnosticResultText1 = new IndividualTestResult();
            _DiagnosticResultText1._header = "";
            myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
            if (string.IsNullOrWhiteSpace(list))
            {
                _DiagnosticResultText1._body = Getbody();
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                myResult.DiagnosticTestResult = TestResult.OK;
                myResult.DiagnosticColor = TestResultColor.Green;
                myResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                // The heading ends with a single <br/>. The group's leading <br/> supplies the
                // blank line. Severity is 160 and red.
                _DiagnosticResultText1._body = this.MensajeError() + list ;
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }

        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El mantenimiento de notas de cargo está personalizado." + EndOfLine;

            return body;
        }
        #endregion

    }
}
