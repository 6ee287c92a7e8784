/*
 * Checks whether ConsultasEmpresaS200.GetEmpresasTestCalcSalesOrders reports any companies and
 * returns the outcome as a DiagnosticResult. Unlike tests that derive their filter, this class
 * receives the company filter string through its constructor and passes it to the query unchanged.
 * sourceCompaniesData is used only to pick the database, taken from its first entry. Each returned
 * row becomes an HTML "code - name" line. No lines gives green OK with Getbody; any line gives red
 * Error with the MensajeError heading and the list.
 */
using System.Collections.Generic;
using System.Data;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestCalcSalesOrders : DiagnosticBase
    {
        #region aux
        /// <summary>
        /// Stores the caller's filter as given; RunTest sends it straight to the query, so it must
        /// already be in the form the query expects. A null argument is kept as null.
        /// </summary>
        public TestCalcSalesOrders(string lisEmpresasFiltro)
        {
            _lisEmpresasFiltro = lisEmpresasFiltro;
        }

        /// <summary>
        /// The "" initializer is always replaced, because the only constructor assigns this field.
        /// </summary>
        string _lisEmpresasFiltro = "";

        /// <summary>
        /// Identificador del test de diagnóstico a ejecutar
        /// </summary>
        /// <returns>string idTest: ID del test seleccionado (ej: 4.5)</returns>
        internal override string GetID()
        {
            return "4.5";
        }

        /// <summary>
        /// El nombre del test de diagnóstco a ejecutar
        /// </summary>
        /// <returns>string name: Nombre del test (ej: Cálculo de pedidos de venta)</returns>
        internal override string GetName()
        {
            return "Cálculo de pedidos de venta";
        }
        internal override string GetDescription()
        {
            return "Comprobar si el cálculo de pedidos de venta tiene personalizaciones ";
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
            return @"El cálculo de pedidos no está personalizado " ;
        }
        #endregion

        # region Test

        /// <summary>
        /// Does not build a filter from sourceCompaniesData; the constructor value decides which
        /// companies are checked.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            string list = "";
            DiagnosticResult myResult = new DiagnosticResult();
            myResult.DiagnosticName = this.GetName();
            myResult.DiagnosticDescription = this.GetDescription();
            myResult.DiagnosticID = this.GetID();

            // The database is taken from the first entry, so the list must be non-empty even
            // though its codes are ignored; an empty list throws ArgumentOutOfRangeException here.
            SqlConnectionData mySqlConnectionData = new SqlConnectionData
            {
                serverInstance = databaseServer,
                userName = databaseUser,
                userPassword = databasePassword,
                database = sourceCompaniesData[0].sqlDatabase

            };
            DataTable result = new ConsultasEmpresaS200().GetEmpresasTestCalcSalesOrders(mySqlConnectionData, _lisEmpresasFiltro);
            // A null table and an empty table both leave list blank, which leads to OK.
            if (result != null && result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    {
                        // Each row adds at least " - <br/>", so even a row with empty columns
                        // yields an Error. For example, code 5 with name X adds "5 - X<br/>".
                        list = list + row["CodigoEmpresa"].ToString() + " - " + row["empresa"].ToString() + "<br/>";
                    }
                }
            }
            // One entry with an empty header, whose body is filled in by one of the branches.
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
                _DiagnosticResultText1._body = this.MensajeError() + list;
                myResult.DiagnosticResultText = new List<IndividualTestResult>() { _DiagnosticResultText1 };
                // Error results are red with severity 160; OK results are green with 0.
                myResult.DiagnosticTestResult = TestResult.Error;
                myResult.DiagnosticColor = TestResultColor.Red;
                myResult.DiagnosticSeverityValue = 160;
            }
            return myResult;

        }
       

       
        /// <summary>
        /// Heading put before the company lines, ending in two breaks.
        /// </summary>
        private string MensajeError()
        {
            string body = string.Empty;
            string EndOfLine = "<br/>";

            body = @"El cálculo de pedidos está personalizado" + EndOfLine + EndOfLine;

            return body;
        }
        #endregion

    }
}
