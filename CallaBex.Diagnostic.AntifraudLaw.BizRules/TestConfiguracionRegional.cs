/*
 * Checks that the current culture uses the date and number formats this diagnostic expects:
 * specific long and short date patterns, comma decimals, dot thousand separators in groups of
 * three, two decimal digits, a leading minus and the currency symbol after the amount. RunTest
 * runs both check methods. If either fails, it builds an HTML message listing only the failing
 * area and reports a red error of severity 100 with the requirements help page. All values are
 * read from CultureInfo.CurrentCulture; the database parameters are not used.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public class TestConfiguracionRegional : DiagnosticBase
    {
        /// <summary>
        /// Returned by GetLastTestedCompanyInCaseOfError; nothing in this class changes it from "".
        /// </summary>
        private string _lastTestedCompany = "";
        
        internal override string GetID()
        {
            return "1.1.1";
        }

        internal override string GetDescription()
        {
            return "Comprobación de la Configuración regional del sistema para que sea compatible con el Diagnosticador y con el software a validar";
        }

        internal override string GetName()
        {
            return "Configuración regional de Windows";
        }

        internal override string GetLastTestedCompanyInCaseOfError()
        {
            return _lastTestedCompany;
        }

        internal override DiagnosticResult RunTest(string databaseServer
                                                  , string databaseUser
                                                  , string databasePassword
                                                  , List<SourceCompanyDataForTesting> sourceCompaniesData)
        {
            DiagnosticResult diagnosticResult = new DiagnosticResult();
            diagnosticResult.DiagnosticName = GetName();
            diagnosticResult.DiagnosticDescription = GetDescription();
            diagnosticResult.DiagnosticID = GetID();
            // Initial help link; the failure branch replaces it with the requirements page under
            // BaseHelpUrl.
            diagnosticResult.DiagnosticHelpURI = "https://downloads.example/docs/Requisitos_Hardware.pdf";
            // Both checks run before the branch so the message can report each area separately.
            bool regionalDateResult = CheckSystemDateFormat();
            bool regionalCurrencyResult = CheckSystemCurrencyFormat();

            if (regionalDateResult && regionalCurrencyResult)
            {
                IndividualTestResult individualResult = default;
                individualResult._header = "";
                individualResult._body =
                        "Comprobación correcta. La configuración regional de Windows está correctamente preparada para el diagnostico";
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };

                diagnosticResult.DiagnosticTestResult = TestResult.OK;
                // The OK outcome here is shown with a transparent color rather than green.
                diagnosticResult.DiagnosticColor = TestResultColor.Transparent;
                diagnosticResult.DiagnosticSeverityValue = 0;
            }
            else
            {
                IndividualTestResult individualResult = default;
                individualResult._header = "";
                individualResult._body = MensajeErrorConfiguracionRegional(!regionalDateResult, !regionalCurrencyResult);
                diagnosticResult.DiagnosticResultText = new List<IndividualTestResult> { individualResult };
                diagnosticResult.DiagnosticHelpURI = BaseHelpUrl + "TestMinimumRequirements.html";
                diagnosticResult.DiagnosticTestResult = TestResult.Error;
                diagnosticResult.DiagnosticColor = TestResultColor.Red;
                diagnosticResult.DiagnosticSeverityValue = 100;
            }

            return diagnosticResult;
        }

        /// <summary>
        /// Each true flag appends its own block of lines. With both flags true both blocks appear;
        /// with both false only the introduction is returned.
        /// </summary>
        public string MensajeErrorConfiguracionRegional(bool badDateFormat, bool badCurrencyFormat)
        {
            string lineBreak = "<br/>";
            string message = "Para realizar un diagnóstico de información es necesario que la configuración regional de Windows esté correctamente configurada. " +
                          "Revise la misma:" +
                          lineBreak + lineBreak;

            if (badDateFormat)
            {
                message += " -  El formato de fecha larga debe estar definido como \"dddd, d' de 'MMMM' de 'aaaa\"" + lineBreak;
                message += " -  El formato de fecha corta debe estar como \"dd/MM/aaaa\" " + lineBreak + lineBreak;
            }

            if (badCurrencyFormat)
            {
                message += " -  El símbolo para decimales tanto para números como para moneda debe estar definido con una coma." + lineBreak;
                message += " -  El número de dígitos decimales tanto para números como para moneda debe ser 2." + lineBreak;
                message += " -  El símbolo para separación de miles tanto para números como para moneda debe ser un punto." + lineBreak;
                message += " -  El símbolo de signo negativo debe ser: - y ubicado en la izquierda."+ lineBreak;
                message += " -  El símbolo de moneda debe estar ubicado a la derecha." + lineBreak;
            }

            return message;
        }

        /// <summary>
        /// Exact string comparison of the culture's patterns. Any difference, for example
        /// "d/M/yyyy" as the short date, fails the check.
        /// </summary>
        public bool CheckSystemDateFormat()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern == "dddd, d' de 'MMMM' de 'yyyy" &&
            CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern == "dd/MM/yyyy";
           
        }

        public bool CheckSystemCurrencyFormat()
        {
            // The group sizes must equal exactly {3}, so 1234567,5 formats as 1.234.567,50; a
            // culture with sizes {3, 2} fails.
            int[] intArray = new int[] { 3 };

            // NumberNegativePattern 1 is "-n", CurrencyPositivePattern 3 is "n $" (amount, space,
            // symbol) and CurrencyNegativePattern 8 is "-n $". The && chain stops at the first
            // failing property.
            return CultureInfo.CurrentCulture.NumberFormat.NegativeSign == "-" &&
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "," &&
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits == 2 &&
            CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator == "." &&
            CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes.SequenceEqual(intArray) &&
            CultureInfo.CurrentCulture.NumberFormat.NumberNegativePattern == 1 &&

            CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == "," &&
            CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits == 2 &&
            CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator == "." &&
            CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSizes.SequenceEqual(intArray) &&
            CultureInfo.CurrentCulture.NumberFormat.CurrencyPositivePattern == 3 &&
            CultureInfo.CurrentCulture.NumberFormat.CurrencyNegativePattern == 8;
        }
    }
}
