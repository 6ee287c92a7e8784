using System.Collections.Generic;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Result of one diagnostic check, filled by each test's RunTest and read by the application.
    /// </summary>
    public struct DiagnosticResult
    {
        /// <summary>
        /// Identificador único del test
        /// </summary>
        public string DiagnosticID;
        /// <summary>
        /// Nombre del test
        /// </summary>
        public string DiagnosticName;
        /// <summary>
        /// Descripción del test
        /// </summary>
        public string DiagnosticDescription;
        /// <summary>
        /// Resultado del test
        /// </summary>
        public TestResult DiagnosticTestResult;
        /// <summary>
        /// Texto mostrado por el test tras finalizar la ejecución
        /// </summary>
        public List<IndividualTestResult> DiagnosticResultText;
        /// <summary>
        /// URI con información adicional sobre el error
        /// </summary>
        public string DiagnosticHelpURI;
        /// <summary>
        /// Color de fondo asociado al resultado de la ejecución de la comprobación
        /// </summary>
        public TestResultColor DiagnosticColor;
        /// <summary>
        /// Prioridad asociada al resultado de la ejecución de la comprobación por parte de la aplicación
        /// </summary>
        public int DiagnosticSeverityValue;
    }
    /// <summary>
    /// One block of result text; _body may hold HTML line breaks.
    /// </summary>
    public struct IndividualTestResult
    {
        public string _header;
        public string _body;
    }

    /// <summary>
    /// The numeric values are explicit, so keep them unchanged if the results are stored or
    /// compared as numbers.
    /// </summary>
    public enum TestResult
    {
        OK = 0,
        Warning = 1,
        Error = 2, 
        Ignore =3,
        Validated=4
    }

    /// <summary>
    /// Blue is the last value, 5, so add new colours after it to keep the existing numbers.
    /// </summary>
    public enum TestResultColor
    {
        Green = 0, 
        Yellow = 1, 
        Orange = 2, 
        Red = 3, 
        Transparent = 4,
        Blue = 5
    }
}
