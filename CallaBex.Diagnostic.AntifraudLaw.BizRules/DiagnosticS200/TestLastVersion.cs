/*
 * Checks whether the application version stored in the database reaches a fixed minimum and turns
 * the outcome into a DiagnosticResult. The constructor supplies the display name used in every
 * text and the test ID, so one class can serve several applications. RunTest reads the highest
 * stored version, strips its dots to get an integer, compares it with the threshold and fills
 * either a success or an error entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.DiagnosticS200
{
    public class TestLastVersion : DiagnosticBase
    {
        private string _nameApp= "";
        private string _idTest = "";
        public TestLastVersion(string NameApp, string IdTest)
        {
            _nameApp = NameApp;
            _idTest = IdTest;
        }
        /// <summary>
        /// Returns the ID passed to the constructor unchanged, so keeping IDs distinct between
        /// tests is up to the caller.
        /// </summary>
        internal override string GetID()
        {
            return _idTest;
        }

        internal override string GetDescription()
        {
            return "Comprobar que la versión de " + _nameApp + " es la última";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return "";
        }

        internal override string GetName()
        {
            return "Si la versión de " + _nameApp + " es la última";
        }

        internal string Getbody()
        {
            return "Tienes instalada la última versión de " + _nameApp + ".";
        }


        /// <summary>
        /// Only the first entry of sourceCompaniesData is read, for its database name, so the list
        /// must hold at least one item or indexing throws; the other entries are ignored.
        /// </summary>
        internal override DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData)
        {

            int versionActual = 0;
            // Minimum version in the dot-free integer form the query returns; the comparison uses
            // >, so an installed version equal to this value passes.
            int versionActuarlizacion = 2053000;

            DiagnosticResult result = new DiagnosticResult();
            bool datosvalidos = true;

            result.DiagnosticName = GetName();
            result.DiagnosticDescription = GetDescription();
            result.DiagnosticID = GetID();

            SqlConnectionData dataconn;
            dataconn = new SqlConnectionData { serverInstance = databaseServer, userName = databaseUser, userPassword = databasePassword, database = sourceCompaniesData[0].sqlDatabase };

            ConsultasGenericas consultas = new ConsultasGenericas();

            // Dots are removed in SQL, so a stored value such as "1.2.3" comes back as "123".
            var listaDatos = consultas.Consultar(dataconn,"select top 1 replace(sysversion,'.','') as versionApp from lsysaplicaciones order by sysversion desc");

            if (listaDatos != null && listaDatos.Rows.Count > 0)
            {

                foreach (DataRow dr in listaDatos.Rows)
                {
                    // With top 1 the loop runs at most once, and text that is not a plain integer
                    // makes Convert.ToInt32 throw. If no row comes back, versionActual stays 0,
                    // which is below the threshold and gives the error result.
                    versionActual = Convert.ToInt32(dr["versionApp"].ToString().Trim());
                }
            }

            if(versionActuarlizacion> versionActual)
            {
                datosvalidos = false;
            }
            IndividualTestResult individualtest = new IndividualTestResult();

            individualtest._header = "";

            // IndividualTestResult is a struct, so the list holds a copy; each branch rebuilds the
            // list after setting _body, or the stored entry would keep a null body.
            result.DiagnosticResultText = new List<IndividualTestResult>() { individualtest };

            if (datosvalidos)
            {
                individualtest._body = Getbody();
                result.DiagnosticResultText = new List<IndividualTestResult>() { individualtest };
                result.DiagnosticTestResult = TestResult.OK;
                result.DiagnosticColor = TestResultColor.Green;
                result.DiagnosticSeverityValue = 0;
            }
            else
            {
                individualtest._body = MensajeError();
                result.DiagnosticResultText = new List<IndividualTestResult>() { individualtest };
                result.DiagnosticTestResult = TestResult.Error;
                // A failed check is reported as Error but shown in blue with severity 0, whereas
                // TestUpdateDateInvoice reports its error in red with severity 160.
                result.DiagnosticColor = TestResultColor.Blue;
                result.DiagnosticSeverityValue = 0;
            }

            return result;
        }

        private string MensajeError()
        {
            string string_return = "<br/>";
            return " Se ha detectado que no tienes instalada la última versión de " + _nameApp + " compatible con la Ley Antifraude." + string_return + "Es importante que trabajes siempre con la última versión para disponer de nuevas funcionalidades y estar al día respecto a los últimos cambios legales.";
        }

    }
}
