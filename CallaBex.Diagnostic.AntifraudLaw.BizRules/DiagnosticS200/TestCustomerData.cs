/*
 * Reports the companies that ConsultasEmpresaS200.GetEmpresasTestCustomerData returns, for a test
 * whose ID, company filter and extra SQL filter all come from the constructor. RunTest passes both
 * filter strings to the query unchanged and uses sourceCompaniesData only for the database name of
 * its first entry. Each returned row becomes an HTML "code - name" line. No lines gives green OK
 * with Getbody; any line gives an Error shown orange with severity 20. GetName picks between two
 * names by comparing the stored ID with "3.1".
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCustomerData : DiagnosticBase
    {
        #region aux
        /// <summary>
        /// Stores all three arguments unchanged. idTest becomes DiagnosticID and selects the name;
        /// filtroSql and lisEmpresasFiltro are forwarded to the query by RunTest.
        /// </summary>
        public TestCustomerData(string idTest, string filtroSql, string lisEmpresasFiltro)
        {
            _idTest = idTest;
            _filtroSql = filtroSql;
            _lisEmpresasFiltro = lisEmpresasFiltro;
        }

        /// <summary>
        /// The "" initializers on these fields are always replaced, because the only constructor
        /// assigns all three.
        /// </summary>
        string _idTest = "";
        string _filtroSql = "";
        string _lisEmpresasFiltro = "";

        /// <summary>
        /// Identificador del test de diagnóstico a ejecutar
        /// </summary>
        /// <returns>string idTest: ID del test seleccionado (ej: 3.1)</returns>
        internal override string GetID()
        {
            return _idTest;
        }

        /// <summary>
        /// El nombre del test de diagnóstco a ejecutar
        /// </summary>
        /// <returns>string name: Nombre del test (ej: Ficha del cliente Gestión)</returns>
        internal override string GetName()
        {
            // Only an exact, case-sensitive "3.1" gets the first name; any other ID, including
            // null, gets the second.
            if (_idTest == "3.1")
            {
                return "Ficha del cliente Gestión";
            }
            
             return "Ficha del cliente Gestión interna";
            
        }
        internal override string GetDescription()
        {
            return "Comprobar si el mantenimiento del cliente tiene personalizaciones";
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
            return @"El mantenimiento de clientes no está personalizado" ;
        }
        #endregion

        # region Test

        /// <summary>
        /// Builds no filter of its own; the companies checked are those in the constructor's
        /// lisEmpresasFiltro.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            // sourceCompaniesData must have at least one entry, because only its first element
            // supplies the database; an empty list throws here.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            // The stored SQL filter is the third argument, after the company filter.
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCustomerData(mySqlConnectionData, _lisEmpresasFiltro, _filtroSql);
            // A null table and an empty table both leave list blank, which means OK.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Each row adds at least " - <br/>", so any returned row produces an
                        // Error, e.g. code 7 with name Z adds "7 - Z<br/>".
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // Single entry with an empty header, completed by one of the branches.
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
                _DiagnosticResultText1._body = this.MensajeError() + list ;
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                myResult.DiagnosticTestResult = TestResult.Error;
                // Failures here are orange with severity 20, not red with 160; the result kind is
                // still Error.
                myResult.DiagnosticColor = TestResultColor.Orange;
                myResult.DiagnosticSeverityValue = 20;
            }
            return myResult;

        }

        /// <summary>
        /// Failure heading, followed by two breaks before the list of companies.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El mantenimiento de clientes está personalizado para las empresas:" + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
