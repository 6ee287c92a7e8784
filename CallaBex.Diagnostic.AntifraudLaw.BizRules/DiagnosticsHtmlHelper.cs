/*
 * Builds an HTML diagnostic report by loading a template file, filling two divs found by id, and
 * writing the result to a fixed output file beside the running assembly. There are two public
 * entry points. One renders a flat list of individual test results. The other renders a full
 * report with an overall verdict, contact data, the selected companies and one section per
 * diagnostic. Both use the template and output paths set by the constructor and the private list
 * formatter, and both turn any exception into a false return.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.Contracts;
using System.IO;
using System.Windows;
using Diagnostics = CallaBex.Diagnostic.AntifraudLaw.BizRules;
using HtmlAgilityPack;


namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Clase que se encarga de generar los resultados del análisis/diagnostico mediante la generación
    /// de un archivo Html con el resultado del mismo.
    /// </summary>
    public class DiagnosticsHtmlHelper
    {
        /// <summary>
        /// Path of the template that is read on every save; the constructor sets it, and callers
        /// may replace it before calling a save method.
        /// </summary>
        public string _TemplateHtmlFile { get; set; }
        /// <summary>
        /// Path of the generated report; each successful save overwrites whatever file is already
        /// there.
        /// </summary>
        public string _HtmlFile { get; set; }

        // Estilo para incluir un item con gris en el resultado HTML
        private readonly string HTML_GrayStyle = "style='opacity: 0.3; filter: grayscale(60%);'";


        /// <summary>
        /// Constructor por defecto que inicializa los ficheros de plantilla y salidas de resultados.
        /// </summary>
        public DiagnosticsHtmlHelper()
        {
            // Both paths resolve to the HtmlResults folder under the directory of the executing
            // assembly, so they depend on where that assembly is loaded from and not on the
            // current working directory.
            _TemplateHtmlFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "HtmlResults", "ResultadoTestTemplate.htm");
            _HtmlFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "HtmlResults", "ResultadoTest.htm");
        }

        /// <summary>
        /// Esta función se encarga de generar el resultado de los diagnósiticos en formato .htm en base a los datos recopilados
        /// durante las pruebas realizadas.
        /// </summary>
        /// <param name="tcTitle">El título/nombre de las pruebas</param>
        /// <param name="lstResult">Las pruebas realizadas</param>
        /// <returns></returns>
        public bool SaveHtmlDiagnosticResult(string tcTitle, IList<IndividualTestResult> lstResult)
        {
            bool esResultado = true;
            try
            {
                // A missing or unreadable template throws here; the catch below turns that into a
                // false return and no output file is written.
                string template_file_text = File.ReadAllText(_TemplateHtmlFile);

                HtmlAgilityPack.HtmlDocument html_rsf_file = new HtmlAgilityPack.HtmlDocument();
                html_rsf_file.LoadHtml(template_file_text);
                // The XPath picks the first div whose id is ResultadoAnalisis; SelectSingleNode
                // gives null when there is no match, and the template content is then left as it
                // is.
                HtmlNode ResultadoAnalisis = html_rsf_file.DocumentNode.SelectSingleNode("//div[@id='ResultadoAnalisis']");


                if (ResultadoAnalisis != null)
                {
                    // The div's existing content is replaced entirely; a null or empty list still
                    // produces the default "Resultado correcto" block.
                    ResultadoAnalisis.InnerHtml = ManipularListaIndividualTest(lstResult);
                }

                ResultadoAnalisis = html_rsf_file.DocumentNode.SelectSingleNode("//div[@id='TituloAnalisis']");
                if (ResultadoAnalisis != null)
                {
                    // The title is assigned as markup rather than encoded text, so any tags inside
                    // tcTitle are rendered as HTML.
                    ResultadoAnalisis.InnerHtml = tcTitle;
                }

                string newFile = null;
                using (StringWriter sw = new StringWriter())
                {
                    // The document is serialized to a string first, and only then written; a
                    // failure during serialization leaves the previous output file untouched.
                    html_rsf_file.Save(sw);
                    newFile = sw.ToString();

                    File.WriteAllText(_HtmlFile, newFile);
                }
            }
            catch (Exception ex_html)
            {
                // The exception is discarded, so callers only learn that the save failed, not why.
                esResultado = false;
            }
            return esResultado;
        }

        /// <summary>
        /// Esta función se encarga de generar el resultado de los diagnósiticos en formato .htm en base a los datos recopilados
        /// durante las pruebas realizadas.
        /// </summary>
        /// <param name="tcTitle">El título/nombre de las pruebas</param>
        /// <param name="globalResult">El resultado global del diagnóstico</param>
        /// <param name="selectedCompanies">Las empresas incluidas en el diagnóstico</param>
        /// <param name="diagnosticsResults">Los diagnósticos realizados</param>
        /// <returns></returns>
        public bool SaveHtmlDiagnosticResultFullReport(string tcTitle,
                                                       TestResult   globalResult,
                                                       List<Diagnostics.DiagnosticBase.SourceCompanyDataForTesting>  selectedCompanies,
                                                       IList<DiagnosticResult> diagnosticsResults)
        {
            bool esResultado = true;
            try
            {
                string template_file_text = File.ReadAllText(_TemplateHtmlFile);
                HtmlAgilityPack.HtmlDocument html_rsf_file = new HtmlAgilityPack.HtmlDocument();

                html_rsf_file.LoadHtml(template_file_text);
                HtmlNode ResultadoAnalisis = html_rsf_file.DocumentNode.SelectSingleNode("//div[@id='ResultadoAnalisis']");

                // All report building sits inside this check, so if the template lacks the div,
                // the switch never runs and an unsupported globalResult does not make the method
                // fail.
                if (ResultadoAnalisis != null) // Preparamos el resultado del test
                {
                    String htmlContent = "";

                    // Añadimos la conclusión del test
                    switch (globalResult )
                    {
                        case TestResult.OK:
                            // Image paths are relative, so they resolve against the folder of the
                            // written output file when the page is opened from disk.
                            htmlContent += "<div style='text-align:center;'><img src='ResultadoTest_files/status_ok_72.png'></div><br>";
                            htmlContent += "Los resultados del análisis indican que tu aplicación " + Settings.productoDiagnosticoDestino + " está preparada para cumplir con la Ley Antifraude.<br>";
                            break;
                        case TestResult.Warning:
                            htmlContent += "<div style='text-align:center;'><img src='ResultadoTest_files/status_warning_72.png'></div><br>";
                            htmlContent += "Los resultados del análisis indican que tu aplicación " + Settings.productoDiagnosticoDestino + " está preparada pero con avisos para cumplir con la Ley Antifraude.<br>";
                            break;
                        case TestResult.Error:
                            htmlContent += "<div style='text-align:center;'><img src='ResultadoTest_files/status_error_72.png'></div><br>";
                            htmlContent += "Los resultados del análisis indican que tu aplicación " + Settings.productoDiagnosticoDestino + " debe revisarse para validar que está preparada para cumplir con la Ley Antifraude.<br>";
                            break;
                        case TestResult.Validated:
                            htmlContent += "<div style='text-align:center;'><img src='ResultadoTest_files/logo_resultado_validado.png'></div><br>";
                            htmlContent += "Los resultados del análisis indican que tu aplicación " + Settings.productoDiagnosticoDestino + " ha sido revisada por un técnico y está preparada para cumplir con la Ley Antifraude.<br>";
                            break;
                        // This exception is caught by the method's own catch, so an unexpected
                        // verdict value gives a false return and no file is written.
                        default: throw new NotSupportedException("Este resultado no es válido para el computo global");
                    }

                    // Añadimos los datos del poseedor de la licencia
                    htmlContent += "<br><br><b>Datos de contacto: </b><br><br>";
                    htmlContent += "<table>";
                    // Contact values are read from DiagnosticsUserData.Instance at build time and
                    // concatenated as-is, without HTML encoding.
                    htmlContent += "<tr><td>&nbsp;&nbsp;&nbsp;- <i>NIF Empresa: </i></td><td>" + Diagnostics.DiagnosticsUserData.Instance.NIFEmpresa + "</td></tr>";
                    htmlContent += "<tr><td>&nbsp;&nbsp;&nbsp;- <i>Nombre Empresa: </i></td><td>" + Diagnostics.DiagnosticsUserData.Instance.NombreEmpresa + "</td></tr>";
                    htmlContent += "<tr><td>&nbsp;&nbsp;&nbsp;- <i>Persona de contacto:&nbsp;&nbsp;&nbsp;&nbsp; </i></td><td>" + Diagnostics.DiagnosticsUserData.Instance.PersonaContactoEmpresa + "</td></tr>";
                    htmlContent += "<tr><td>&nbsp;&nbsp;&nbsp;- <i>Email: </i></td><td>" + Diagnostics.DiagnosticsUserData.Instance.EmailEmpresa + "</td></tr>";
                    htmlContent += "<tr><td>&nbsp;&nbsp;&nbsp;- <i>Teléfono: </i></td><td>" + Diagnostics.DiagnosticsUserData.Instance.TelefonoEmpresa + "</td></tr>";
                    htmlContent += "</table>";

                    // Añadimos las empresas seleccionadas
                    htmlContent += "<br><br><b>Empresas incluidas en el diagnóstico: </b><br><br>";
                    // The server/database line is written once, before the company loop, and only
                    // when the target product differs from the value checked here.
                    if (Settings.productoDiagnosticoDestino != Settings.DiagnosticTargetProduct.Sage50)
                    {
                        htmlContent += "&nbsp;&nbsp;&nbsp;&nbsp;*&nbsp;";
                        // Outside S50 the server and database come only from the first
                        // selected company. An empty list throws here, and the catch turns that
                        // into a false return with no file written.
                        htmlContent += "Servidor: " + selectedCompanies[0].grupoEmpresaS50 + " -  Base de datos: " + selectedCompanies[0].sqlDatabase + " <br> ";
                    }

                    foreach (Diagnostics.DiagnosticBase.SourceCompanyDataForTesting enterprise in selectedCompanies)
                    {
                        // The group prefix is only added for S50 entries that have a group.
                        // Every other entry is listed without the leading bullet.
                        if (!string.IsNullOrWhiteSpace(enterprise.grupoEmpresaS50)
                                                    && Settings.productoDiagnosticoDestino == Settings.DiagnosticTargetProduct.Sage50)
                        {
                            htmlContent += "&nbsp;&nbsp;&nbsp;&nbsp;*&nbsp;";
                            htmlContent += "Grupo " + enterprise.grupoEmpresaS50 + " - ";
                        }
                        // Each company adds exactly one line; for example codigoEmpresa "001" and
                        // nombreEmpresa "Demo" give "Empresa 001 - Demo<br>", after the group
                        // prefix when one was added.
                        htmlContent += "Empresa " + enterprise.codigoEmpresa + " - " + enterprise.nombreEmpresa + "<br>";
                    }
                    htmlContent += "<br><hr/><br>";

                    // Añadimos el detalle de los informes
                    htmlContent += "<h3>Detalle del diagnóstico:</h3><br><br>";
                    // Every diagnostic produces one section: a heading with an icon and the name,
                    // the formatted result text, an optional validation note and a trailing break,
                    // in the list's order.
                    foreach( DiagnosticResult diagObj in diagnosticsResults)
                    {

                        htmlContent += "<h4>";

                        switch (diagObj.DiagnosticColor)
                        {
                            case TestResultColor.Blue: // Icono informativo
                                htmlContent += "<img src='ResultadoTest_files/status_info.png'>";
                                break;

                            case TestResultColor.Green: // Icono OK
                                htmlContent += "<img src='ResultadoTest_files/status_ok.png'>";
                                break;

                            case TestResultColor.Red: // Icono ERROR
                                // With an overall Validated verdict, the error icon gets the gray
                                // style; in every other case it is shown in full colour.
                                if (globalResult == TestResult.Validated)
                                {
                                    htmlContent += "<img src='ResultadoTest_files/status_error.png' " + HTML_GrayStyle + ">";
                                }
                                else
                                {
                                    htmlContent += "<img src='ResultadoTest_files/status_error.png'>";
                                }
                                break;

                            // No icon is drawn; three non-breaking spaces are written before the
                            // name instead.
                            case TestResultColor.Transparent: // Icono nada
                                htmlContent += "&nbsp;&nbsp;&nbsp;";
                                break;

                            // Every colour other than the four handled above falls here and gets
                            // the warning icon, faded under the same Validated rule as errors.
                            default: // Icono WARNING
                                if (globalResult == TestResult.Validated)
                                {
                                    htmlContent += "<img src='ResultadoTest_files/status_warning.png' " + HTML_GrayStyle + ">";
                                }
                                else
                                {
                                    htmlContent += "<img src='ResultadoTest_files/status_warning.png'>";
                                }
                                break;
                        }

                        htmlContent += "&nbsp;&nbsp;" + diagObj.DiagnosticName + "</h4><br>";
                        // A null or empty DiagnosticResultText yields the formatter's default
                        // "correct" header and body for that diagnostic.
                        htmlContent += ManipularListaIndividualTest(diagObj.DiagnosticResultText);

                        // Añadimos resultado validacion (si corresponde)
                        if (globalResult == TestResult.Validated)
                        {
                            // The validation note needs all three conditions: a Validated overall
                            // result, an Error or Warning for this diagnostic, and a colour other
                            // than Blue, so informational items never show it.
                            if (diagObj.DiagnosticTestResult == TestResult.Error ||
                                diagObj.DiagnosticTestResult == TestResult.Warning)
                            {
                                if (diagObj.DiagnosticColor != TestResultColor.Blue)
                                {
                                    htmlContent += "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<img src='ResultadoTest_files/status_ok.png'>&nbsp;&nbsp;Análisis validado por un técnico<br><br><br>";
                                }
                            }
                        }
                        htmlContent += "<br>";
                    }

                    // The assembled string replaces the div's content in a single assignment.
                    ResultadoAnalisis.InnerHtml = htmlContent;
                }


                // The same variable is reused to locate the title div, which is filled whether or
                // not the results div existed.
                ResultadoAnalisis = html_rsf_file.DocumentNode.SelectSingleNode("//div[@id='TituloAnalisis']");
                if (ResultadoAnalisis != null)
                {
                    ResultadoAnalisis.InnerHtml = tcTitle;
                }

                string newFile = null;
                using (StringWriter sw = new StringWriter())
                {
                    html_rsf_file.Save(sw);
                    newFile = sw.ToString();

                    File.WriteAllText(_HtmlFile, newFile);
                }
            }
            catch (Exception ex_html)
            {
                // As in the simpler save, any failure from reading, building or writing becomes
                // false.
                esResultado = false;
            }
            return esResultado;
        }

        /// <summary>
        /// Esta función formateará la lista de resultados de los diagnósticos en un HTML para mostrarlo por la pantalla.
        /// </summary>
        /// <param name="lstResult">Lista de test individuales realizados.</param>
        /// <returns>El HTML completo que se mostrará en la pantalla de resultados.</returns>
        private string ManipularListaIndividualTest(IList<IndividualTestResult> lstResult)
        {
            // Builds the markup by string concatenation; the caller places the result inside a div
            // or appends it to a section.
            string msg = "";

            // contentCounter is the 1-based position of the current entry, and counter is the
            // position at which the next ResultadoContenido container opens.
            int contentCounter = 1;

            // A null list and an empty list are treated alike and give a fixed header and body
            // that report a correct result.
            if (lstResult == null || lstResult.Count == 0)
            {
                msg  += "<div class=\"HeaderItem\">";
                msg += "Resultado correcto";
                msg += "</div>";

                msg += "<div class=\"BodyItem\">";
                msg += "El resultado del test ha sido correcto.";
                msg += "</div>";
            }
            else
            {
                int counter = 2;

                // Trace with three entries that all have a body: entry 1 is written outside any
                // container, the container opens before entry 2 (contentCounter 2 equals counter
                // 2), entry 3 follows, and the closing div after the loop ends it.
                foreach (IndividualTestResult individualTest in lstResult)
                {
                    // Si es un nuevo contenido, abrimos su contenedor
                    if (contentCounter == counter)
                    {
                        msg += "<div class=\"ResultadoContenido\">";
                    }

                    // Header and body are each emitted only when non-blank, and their text is
                    // inserted as raw markup.
                    if (!string.IsNullOrWhiteSpace(individualTest._header))
                    {
                        msg += "<div class=\"HeaderItem\">";
                        msg += individualTest._header;
                        msg += "</div>";
                    }

                    if (!string.IsNullOrWhiteSpace(individualTest._body))
                    {
                        msg += "<div class=\"BodyItem\">";
                        msg += "<p>";
                        msg += individualTest._body;
                        msg += "</p>";
                        msg += "</div>";
                    }

                    // An entry with a blank body emits a closing div and moves the next opening
                    // two positions ahead; for example, a blank body at entry 1 sets counter to 3,
                    // so entry 2 opens nothing and entry 3 opens the container.
                    if (string.IsNullOrWhiteSpace(individualTest._body) && string.IsNullOrWhiteSpace(individualTest._body))
                    {
                        msg += "</div>";
                        counter = contentCounter + 2;
                    }

                    // Every entry is followed by a line break, whether or not it produced any
                    // header or body.
                    msg += "<br/>";
                    contentCounter++;
                }

                // In this branch the list has at least one entry, so contentCounter is at least 2
                // and a closing div is always appended.
                if (contentCounter > 1)
                {
                    msg += "</div>";
                }
            }

            return msg;
        }
    }
}
