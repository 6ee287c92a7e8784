/*
 * Declares what a diagnostic supplies: identity, name and description strings, and RunTest, which
 * takes server credentials plus the companies to check and returns a DiagnosticResult.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public abstract class DiagnosticBase
    {
        internal static string BaseHelpUrl = "https://downloads.example/help/diagnosticador/";

        /// <summary>
        /// One company to check; the tests shown group entries by grupoEmpresaS50 and read
        /// codigoEmpresa and sqlDatabase.
        /// </summary>
        public struct SourceCompanyDataForTesting
        {
            public string codigoEmpresa;
            public string nombreEmpresa;
            public string grupoEmpresaS50;
            public string sqlDatabase;
            public string id;
        }

        internal abstract string GetID();
        internal abstract string GetName();
        internal abstract string GetDescription();
        internal abstract string GetLastTestedCompanyInCaseOfError();
        internal abstract DiagnosticResult RunTest(string databaseServer, string databaseUser, string databasePassword, List<SourceCompanyDataForTesting> sourceCompaniesData);
    }
}
