/*
 * Keeps the business-unit-dependent visual settings (links and phone numbers per result colour) in
 * an XML file beside the assembly and serves them as a dictionary. The unit is read lazily from
 * the DiagnosticsBU app setting, falls back to SSB, and can be switched by a license code unless
 * it is Canal. The first read of currentVisualElements picks that unit's file. If the file is
 * absent it is written from built-in defaults; otherwise the entries in the unit's update table
 * are reasserted. Every element is then loaded and missing keys are filled with empty strings.
 * DeleteCurrentVisualConfig removes the file and drops the cache, so the next read rebuilds both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Reflection;
using System.Xml.XPath;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools
{
    public static class ConfigFileManagerDeprecated
    {
        /// <summary>
        /// The first letter of the chosen unit names the config file. The app setting must spell a
        /// member exactly for Enum.Parse to accept it.
        /// </summary>
        public enum AvailableBusinessUnits
        {
            SSB,
            Accountants,
            Canal
        }

        /// <summary>
        /// Member names double as XML element names, because AddNewEntry writes key.ToString() and
        /// loading parses the name back. Renaming a member leaves old elements in existing files
        /// that make the load throw.
        /// </summary>
        public enum CustomizedVisualControls
        {
            urlVideo,
            urlGuia,
            urlCallMe,
            Phone,

            urlCallMeGreen,
            urlVideoGreen,
            phoneGreen,

            urlCallMeYellow1,
            urlVideoYellow1,
            phoneYellow1,

            urlCallMeYellow2,
            urlVideoYellow2,
            phoneYellow2,

            urlCallMeRed,
            urlVideoRed,
            phoneRed
        }

        /// <summary>
        /// The {0} slot gets an underscore plus the unit's first letter. For example, SSB gives
        /// VisualConfig_S.xml, Accountants gives VisualConfig_A.xml and Canal gives
        /// VisualConfig_C.xml.
        /// </summary>
        private const string _BASE_CONFIG_FILENAME = @"VisualConfig{0}.xml";
        /// <summary>
        /// XPath for the root element anywhere in the document. Loading and updating both expect it
        /// to hold one child element per control.
        /// </summary>
        private const string _ROOT_NODE_NAME = "//DiagnosticsVisualConfig";
        private const string _VALUE_ATTRIBUTE_NAME = "value";

        /// <summary>
        /// Key looked up in appSettings to choose the unit.
        /// </summary>
        private const string _APP_CONFIG_DIAGNOSTICS_INSTALL_TYPE_BU = "DiagnosticsBU";

        /// <summary>
        /// Null until the first read of selectedBusinessUnit. Once set, the getter never rereads
        /// the app setting, so only SetNewSelectedBusinessUnitFromHBLicense changes it afterwards.
        /// </summary>
        private static AvailableBusinessUnits? _selectedBusinessUnit = null;
        
        public static AvailableBusinessUnits selectedBusinessUnit
        {
            get
            {
                if (!_selectedBusinessUnit.HasValue)
                {
                    // A missing key gives null and takes the default branch below.
                    string selectedBusinessUnitString = System.Configuration.ConfigurationManager.AppSettings[_APP_CONFIG_DIAGNOSTICS_INSTALL_TYPE_BU];
                    if(string.IsNullOrWhiteSpace(selectedBusinessUnitString))
                    {
                        _selectedBusinessUnit = GetDefaultBusinessUnit();
                    }
                    else
                    {
                        try
                        {
                            // Parsing is case-sensitive, so a value such as "ssb" throws and is
                            // caught. Any value that does not parse quietly becomes SSB.
                            _selectedBusinessUnit = ParseAvailableVisualConfigurations(selectedBusinessUnitString);                         
                        }
                        catch
                        {
                            _selectedBusinessUnit = GetDefaultBusinessUnit();
                        }
                    }
                }
                return _selectedBusinessUnit.Value;
            }
        }

        /// <summary>
        /// Modifica el valor de _selectedBusinessUnit dependiendo de la licencia leida por el LicenseManager
        /// </summary>
        public static void SetNewSelectedBusinessUnitFromHBLicense(string BUFromLicense, string fullLicenseStringRetrieved)
        {
            // The Canal guard reads the property, so the app setting is read first if it has not
            // been yet. A license never sets Canal, and an unknown code throws with the full
            // license string. Visual elements already cached are not reloaded.
            if(selectedBusinessUnit != AvailableBusinessUnits.Canal)
            {
                // Here the license code alone decides, overwriting any unit taken from the app
                // setting, so SSB and Accountants can replace each other.
                switch (BUFromLicense)
                {
                    case "DPA":
                        _selectedBusinessUnit = AvailableBusinessUnits.SSB;
                        break;
                    case "DDP":
                    case "ACC":
                        _selectedBusinessUnit = AvailableBusinessUnits.Accountants;
                        break;
                    default:
                        throw new NotSupportedException("El tipo de licencia " + BUFromLicense + " leído desde el LicenseManager no está soportado. Cadena con la licencia completa: " + fullLicenseStringRetrieved);
                }
            }
        }

        /// <summary>
        /// SSB is the fallback for both a blank and an unparseable app setting.
        /// </summary>
        private static AvailableBusinessUnits GetDefaultBusinessUnit()
        {
            return AvailableBusinessUnits.SSB;
        }

        /// <summary>
        /// Null means not loaded. The getter below creates it, and DeleteCurrentVisualConfig is the
        /// only place that sets it back to null.
        /// </summary>
        private static Dictionary<CustomizedVisualControls, string> _currentVisualElements = null;

        public static Dictionary<CustomizedVisualControls, string> currentVisualElements
        {
            get
            {
                if(_currentVisualElements == null)
                {
                    // The dictionary must exist before loading, because LoadVisualElementsConfig
                    // clears and fills this field instead of returning a new one. If loading
                    // throws, the field stays non-null, so later reads return whatever was filled
                    // without retrying.
                    _currentVisualElements = new Dictionary<CustomizedVisualControls, string>();
                    LoadVisualElementsConfig();
                }
                return _currentVisualElements;
            }
        }

        public static void DeleteCurrentVisualConfig()
        {
            // Uses the same name rule as loading, so it targets the file of the unit selected now.
            // That unit may differ from the one the cache was loaded from.
            string fileName = string.Format(_BASE_CONFIG_FILENAME, "_" + selectedBusinessUnit.ToString()[0]);
            var visualConfigPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            // When no file exists the cache is left as it is, so nothing is rebuilt.
            if (File.Exists(visualConfigPath))
            {
                File.Delete(visualConfigPath);
                _currentVisualElements = null; //lo eliminamos para forzar la carga al siguiente intentar acceder, que creará de cero el fichero de config
            }
        }


        /// <summary>
        /// Carga los valores de controles que pueden sufrir cambios con la Business Unit
        /// </summary>
        private static bool LoadVisualElementsConfig()
        {
            // The file sits beside the executing assembly, not in the working directory. For
            // example, a Canal setup reads VisualConfig_C.xml from this assembly's folder.
            string fileName = string.Format(_BASE_CONFIG_FILENAME, "_" + selectedBusinessUnit.ToString()[0]);
            var visualConfigPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            if(!File.Exists(visualConfigPath))
            {
                // A fresh file is written from defaults and then read back below, so creation and
                // loading share one parse path.
                if(CreateVisualConfig(visualConfigPath) == false)
                {
                    return false;
                }                
            }
            else
            {
                // Only an existing file is checked against the update table; a file created just
                // now already holds the current defaults.
                CheckUpdatedVisualConfig(visualConfigPath);
            }

            XmlDocument XMLFile = new XmlDocument();
            XMLFile.Load(visualConfigPath);
            _currentVisualElements.Clear();
            // Every child node of the root becomes an entry. A name that is not a
            // CustomizedVisualControls member makes Enum.Parse throw, a repeated name makes Add
            // throw, and a node without a value attribute fails on Value.
            foreach(XmlNode configNode in XMLFile.SelectSingleNode(_ROOT_NODE_NAME).ChildNodes)
            {
                _currentVisualElements.Add(ParseCustomizedVisualControl(configNode.Name), configNode.Attributes[_VALUE_ATTRIBUTE_NAME].Value);
            }
            // Controls missing from the file get an empty string, so callers can index any member
            // without a key check. For example, a file holding only Phone yields 16 entries, 15 of
            // them empty.
            foreach(CustomizedVisualControls visualControlToCheck in Enum.GetValues(typeof(CustomizedVisualControls)).Cast<CustomizedVisualControls>())
            {
                if(!_currentVisualElements.ContainsKey(visualControlToCheck))
                {
                    _currentVisualElements.Add(visualControlToCheck, "");
                }
            }

            return true;           
        }


        private static CustomizedVisualControls ParseCustomizedVisualControl(string CustomizedVisualControlString)
        {
            return (CustomizedVisualControls)Enum.Parse(typeof(CustomizedVisualControls), CustomizedVisualControlString);
        }


        private static AvailableBusinessUnits ParseAvailableVisualConfigurations(string AvailableVisualConfigurationsString)
        {
            return (AvailableBusinessUnits)Enum.Parse(typeof(AvailableBusinessUnits), AvailableVisualConfigurationsString);
        }

        /// <summary>
        /// SSB and Accountants get the same default file content; only Canal has its own.
        /// </summary>
        private static bool CreateVisualConfig(string pathVisualConfig)
        {
            switch(selectedBusinessUnit)
            {
                case AvailableBusinessUnits.SSB:
                case AvailableBusinessUnits.Accountants:
                    return CreateDefaultVisualConfig(pathVisualConfig);
                case AvailableBusinessUnits.Canal:
                    return CreateSalesChannelVisualConfig(pathVisualConfig);
                default:
                    throw new NotSupportedException("Pendiente de implementar");
            }
        }

        /// <summary>
        /// Writes all 16 controls, so a new file never needs the empty-string fill. Its urlGuia,
        /// urlCallMe and phone values equal those in _newUpdatedValuesSSB, so the first update
        /// check finds nothing to change.
        /// </summary>
        private static bool CreateDefaultVisualConfig(string pathVisualConfig)
        {
            XmlDocument XMLFile = new XmlDocument();            
            XmlNode rootNode = XMLFile.CreateElement("DiagnosticsVisualConfig");
            XMLFile.AppendChild(rootNode);

            //Leave the first one blank on purpose
            AddNewEntry(CustomizedVisualControls.urlVideo, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlGuia, @"https://downloads.example/help/diagnosticador/UrlGuia.html", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlCallMe, @"https://downloads.example/help/diagnosticador/UrlLlamar.html", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.Phone, "900 000 001", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeGreen, @"https://callme.example/callme/Default?utm_campaign=951a6cc4366c470c8837258bc947e141&utm_source=diagnosticador%20plus&utm_medium=diagnosticador%20plus&utm_content=&utm_term=diagnosticador%20plus&utm_parameters=|", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoGreen, @"https://www.youtube.com/embed/0ELgbZlO17Y", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneGreen, "900 000 001", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeYellow1, @"https://callme.example/callme/Default?utm_campaign=da96a7e334e64698aa0cc24a4fde6e9b&utm_source=diagnosticador%20plus&utm_medium=diagnosticador%20plus&utm_content=&utm_term=diagnosticador%20plus&utm_parameters=|", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoYellow1, @"https://www.youtube.com/embed/ARoPg-U164I", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneYellow1, "900 000 001", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeYellow2, @"https://callme.example/callme/Default?utm_campaign=da96a7e334e64698aa0cc24a4fde6e9b&utm_source=diagnosticador%20plus&utm_medium=diagnosticador%20plus&utm_content=&utm_term=diagnosticador%20plus&utm_parameters=|", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoYellow2, @"https://www.youtube.com/embed/ARoPg-U164I", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneYellow2, "900 000 001", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeRed, @"https://callme.example/callme/Default?utm_campaign=1e1b705e983745e29305b915f7917019&utm_source=diagnosticador%20plus&utm_medium=diagnosticador%20plus&utm_content=&utm_term=diagnosticador%20plus&utm_parameters=|", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoRed, @"https://www.youtube.com/embed/xmANxD9zTxI", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneRed, "900 000 001", rootNode, XMLFile);

            XMLFile.Save(pathVisualConfig);
            return true;
        }

        /// <summary>
        /// Canal variant: every link except the guide is left empty, and every phone entry takes
        /// the phone value listed in _newUpdatedValuesCanal.
        /// </summary>
        private static bool CreateSalesChannelVisualConfig(string pathVisualConfig)
        {
            XmlDocument XMLFile = new XmlDocument();            
            XmlNode rootNode = XMLFile.CreateElement("DiagnosticsVisualConfig");
            XMLFile.AppendChild(rootNode);

            //Leave the first one blank on purpose, as the screen does not have video
            AddNewEntry(CustomizedVisualControls.urlVideo, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlGuia, @"https://downloads.example/help/diagnosticador/UrlGuiaCanal.html", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlCallMe, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.Phone, "900 000 002", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeGreen, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoGreen, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneGreen, "900 000 002", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeYellow1, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoYellow1, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneYellow1, "900 000 002", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeYellow2, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoYellow2, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneYellow2, "900 000 002", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeRed, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoRed, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneRed, "900 000 002", rootNode, XMLFile);

            XMLFile.Save(pathVisualConfig);
            return true;
        }

        /// <summary>
        /// Writes every control with an empty value under the same root element.
        /// </summary>
        private static bool CreateEmptyVisualConfig(string pathVisualConfig)
        {
            XmlDocument XMLFile = new XmlDocument();            
            XmlNode rootNode = XMLFile.CreateElement("DiagnosticsVisualConfig");
            XMLFile.AppendChild(rootNode);

            AddNewEntry(CustomizedVisualControls.urlVideo, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlGuia, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlCallMe, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.Phone, "", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeGreen, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoGreen, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneGreen, "", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeYellow1, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoYellow1, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneYellow1, "", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeYellow2, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoYellow2, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneYellow2, "", rootNode, XMLFile);

            AddNewEntry(CustomizedVisualControls.urlCallMeRed, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.urlVideoRed, "", rootNode, XMLFile);
            AddNewEntry(CustomizedVisualControls.phoneRed, "", rootNode, XMLFile);

            XMLFile.Save(pathVisualConfig);
            return true;
        }

        /// <summary>
        /// Accountants shares the SSB update table, just as CreateVisualConfig gives it the SSB
        /// defaults.
        /// </summary>
        private static bool CheckUpdatedVisualConfig(string pathVisualConfig)
        {
            switch (selectedBusinessUnit)
            {
                case AvailableBusinessUnits.SSB:
                case AvailableBusinessUnits.Accountants:
                    return CheckUpdatedDefaultVisualConfig(pathVisualConfig, AvailableBusinessUnits.SSB);
                case AvailableBusinessUnits.Canal:
                    return CheckUpdatedDefaultVisualConfig(pathVisualConfig, AvailableBusinessUnits.Canal);
                default:
                    throw new NotSupportedException("Pendiente de implementar");
            }
        }

        //Si algún texto, por cualquier motivo, ha cambiado, lo actualizamos aquí
        private static bool CheckUpdatedDefaultVisualConfig(string pathVisualConfig, AvailableBusinessUnits unidadNegocio)
        {
            // Makes the file agree with the unit's update table: table keys are added when absent
            // and overwritten when different, while elements not in the table keep whatever the
            // file holds. For example, an edited Phone value is reset to the table value on the
            // next load, but an edited urlVideoRed stays.
            XmlDocument XMLFile = new XmlDocument();
            XMLFile.Load(pathVisualConfig);

            XmlNode rootNode = XMLFile.SelectSingleNode(_ROOT_NODE_NAME);
            bool modificationsExists = false;
            var _newUpdatedValuesList = unidadNegocio == AvailableBusinessUnits.Canal ? _newUpdatedValuesCanal : _newUpdatedValuesSSB;
            foreach (var newKey in _newUpdatedValuesList.Keys)
            {
                // Element names are the enum member names written by AddNewEntry. Only the first
                // match is compared and updated.
                var xmlNodeList = XMLFile.SelectNodes("//DiagnosticsVisualConfig/" + newKey);
                if (xmlNodeList.Count == 0)
                {
                    //String no presente en el XML actual -> lo añadimos
                    AddNewEntry(newKey, _newUpdatedValuesList[newKey], rootNode, XMLFile);
                    modificationsExists = true;
                }
                else
                {
                    if (xmlNodeList[0].Attributes[_VALUE_ATTRIBUTE_NAME].Value != _newUpdatedValuesList[newKey])
                    {
                        xmlNodeList[0].Attributes[_VALUE_ATTRIBUTE_NAME].Value = _newUpdatedValuesList[newKey];
                        modificationsExists = true;
                    }
                }
            }

            // Saving only on change leaves the file untouched when everything already matches.
            if (modificationsExists)
            {
                XMLFile.Save(pathVisualConfig);
            }

            return true;
        }

        /// <summary>
        /// Appends an element named after the enum member, with its text in a value attribute,
        /// under the root; loading parses that name back.
        /// </summary>
        private static void AddNewEntry(CustomizedVisualControls key, string value, XmlNode rootNode, XmlDocument xmlDoc)
        {
            XmlNode configNode = xmlDoc.CreateElement(key.ToString());
            XmlAttribute configAttr = xmlDoc.CreateAttribute(_VALUE_ATTRIBUTE_NAME);
            configAttr.Value = value;
            configNode.Attributes.Append(configAttr);
            rootNode.AppendChild(configNode);
        }

        /// <summary>
        /// Values reasserted on each load of an existing SSB or Accountants file. Controls not
        /// listed here, such as the colour video and call-me links, are never refreshed from code
        /// once the file exists.
        /// </summary>
        private static Dictionary<CustomizedVisualControls, string> _newUpdatedValuesSSB = new Dictionary<CustomizedVisualControls, string>()
        {
            {CustomizedVisualControls.Phone,                "900 000 001"},
            {CustomizedVisualControls.phoneGreen,           "900 000 001"},
            {CustomizedVisualControls.phoneYellow1,         "900 000 001"},
            {CustomizedVisualControls.phoneYellow2,         "900 000 001"},
            {CustomizedVisualControls.phoneRed,             "900 000 001"},
            {CustomizedVisualControls.urlGuia,              @"https://downloads.example/help/diagnosticador/UrlGuia.html"},
            {CustomizedVisualControls.urlCallMe,            @"https://downloads.example/help/diagnosticador/UrlLlamar.html"},
        };

        /// <summary>
        /// Canal counterpart with no urlCallMe entry, so that link stays as the file has it.
        /// </summary>
        private static Dictionary<CustomizedVisualControls, string> _newUpdatedValuesCanal = new Dictionary<CustomizedVisualControls, string>()
        {
            {CustomizedVisualControls.Phone,                "900 000 002"},
            {CustomizedVisualControls.phoneGreen,           "900 000 002"},
            {CustomizedVisualControls.phoneYellow1,         "900 000 002"},
            {CustomizedVisualControls.phoneYellow2,         "900 000 002"},
            {CustomizedVisualControls.phoneRed,             "900 000 002"},
            {CustomizedVisualControls.urlGuia,              @"https://downloads.example/help/diagnosticador/UrlGuiaCanal.html"},
        };
    }
}
