using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Linq;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess;
using CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools;
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Single shared instance holding the connection settings, licence data, company selection and
    /// check results for the user interface. It is created lazily on first access to Instance.
    /// </summary>
    public class DiagnosticsBizRuleS200
    {
        string _sqldatasource = "";
        string _sqlBd = "";
        string _sqlUser = "";
        string _sqlPassUser = "";
        string _pathServer = "";
        string _idInstalacion = "";
        string _customerCode = "";
        string _pathApp = "";
        string _msgError = "";
        string _serverLicense = "";

        static DiagnosticsBizRuleS200 _instance;
        DataTable _empresasSeleccion;
        int _sqlPort;
        bool _isConnect;
        object erplic;
        bool _isOldDiagnostic;
        private SqlConnectionData connectionData;

        public static DiagnosticsBizRuleS200 Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DiagnosticsBizRuleS200();
                }
                return _instance;
            }
        }

        public string ServerLicense
        {
            get
            {
                return _serverLicense;
            }
            set
            {
                _serverLicense = value;
            }
        }

        public string sqldatasource
        {
            get
            {
                return _sqldatasource;
            }
            set
            {
                _sqldatasource = value;
            }
        }

        public string BDSql
        {
            get
            {
                return _sqlBd;
            }
            set
            {
                _sqlBd = value;
                // The setter also writes to connectionData, so GetDataConnection must have built
                // connectionData before this is assigned.
                this.connectionData.database = value;
            }
        }
        public string UserSql
        {
            get
            {
                return _sqlUser;
            }
        }
        public string PassUserSql
        {
            get
            {
                return _sqlPassUser;
            }
        }

        public string PathServer
        {
            get
            {
                return _pathServer;
            }
        }

        public string MsgError
        {
            get
            {
                return _msgError;
            }
            set
            {
                _msgError = value;
            }
        }

        public bool IsConnect
        {
            get
            {
                return _isConnect;
            }
        }

        public bool IsOldDiagnostic
        {
            get
            {
                return _isOldDiagnostic;
            }
            set
            {
                _isOldDiagnostic = value;
            }
        }

        /// <summary>
        /// Reads only the License section, so _pathApp and _sqldatasource come from an earlier full
        /// GetDataConfig() call. ERPLic.dll is loaded from _pathApp, initialised with a key derived
        /// from its own Key property, and then asked for the SQL credentials.
        /// </summary>
        public void GetDataConnection()
        {
            string key = "";
            string[] values;
            _isConnect = false;
            this._msgError = "";
            this._sqlUser = "";
            this._sqlPassUser = "";
            // Assumed connected until the licence call or its returned values say otherwise.
            _isConnect = true;
            try
            {
                this.GetDataConfig(true);
                erplic = Reflection.CreateObject("ERPLic.dll", "Sage.ERP.ERPLic.ERPLic", this._pathApp);
                key = Reflection.Encrypt((string)Reflection.GetPropertyValue(erplic, "Key"), 46993);
                Reflection.InvokeMethod(erplic, "Initialize", new Type[] { typeof(string) }, new Object[] { key });
                // Slots 1 and 2 hold the SQL user and password. A null in slot 4 is taken as
                // failure to reach the server. An empty array leaves _isConnect true and
                // connectionData unchanged.
                values = (string[])Reflection.InvokeMethod(erplic, "GetSageInfo", new Type[] { typeof(string), typeof(int), typeof(string), typeof(bool) }, new Object[] { this._serverLicense, this._sqlPort, this._sqldatasource, true });
                if (values.Length > 0)
                {
                    if (values[4] != null)
                    {
                        this._sqlUser = values[1];
                        this._sqlPassUser = values[2];
                        // Replaces any earlier connectionData and uses the catalog currently held
                        // in _sqlBd.
                        this.connectionData = new SqlConnectionData
                        {
                            database = this._sqlBd,
                            userName = this._sqlUser,
                            userPassword = this._sqlPassUser,
                            serverInstance = this._sqldatasource
                        };
                    }
                    else
                    {
                        this._msgError = "No es posible realizar la conexión al servidor " + this._sqldatasource;
                        _isConnect = false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failure to load the licence library, is reported with
                // this server-not-found message.
                this._msgError = "No se encuentra ningún servidor de SQL con el nombre: " + this._sqldatasource;
                _isConnect = false;
            }
        }

        /// <summary>
        /// Reads SageSpainERP.config under CommonApplicationData, two levels below the root
        /// element. With onlyLicense only the License section is applied. If the file is missing,
        /// every field keeps its previous value.
        /// </summary>
        public bool GetDataConfig(bool onlyLicense = false)
        {
            bool configOk = false;
            string pathFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Sage\\SageSpainERP.config";
            if (File.Exists(pathFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                configOk = true;
                XmlNode xNode = doc.DocumentElement;
                foreach (XmlNode childNode in xNode.ChildNodes)
                {
                    foreach (XmlNode child in childNode.ChildNodes)
                    {
                        // Elements without children carry no settings and are skipped.
                        if (child.HasChildNodes)
                        {
                            if (child.Name == "Connection" && !onlyLicense)
                            {
                                foreach (XmlNode item in child.ChildNodes)
                                {
                                    if (item.Name == "DataSource")
                                    {
                                        _sqldatasource = item.InnerText;
                                    }
                                    else if(item.Name== "Catalog")
                                    {
                                        _sqlBd = item.InnerText;
                                    }
                                }
                            }

                            if(child.Name=="License")
                            {
                                foreach (XmlNode item in child.ChildNodes)
                                {
                                    if (item.Name == "Server")
                                        _serverLicense = item.InnerText;
                                    else if (item.Name == "Port")
                                        _sqlPort = Convert.ToInt32(item.InnerText);
                                }
                            }

                            if (child.Name == "Paths" && !onlyLicense)
                            {
                                foreach (XmlNode item in child.ChildNodes)
                                {
                                    if (item.Name == "PathServer")
                                        _pathServer = item.InnerText;
                                    if (item.Name == "PathPrograms")
                                        _pathApp = item.InnerText;
                                }
                            }
                        }
                    }
                }
            }

            return configOk;
        }

        /// <summary>
        /// Needs erplic and _isConnect from GetDataConnection. It rereads the licence server and
        /// port, then checks the licence file named ERP$&lt;server&gt;.lic. The HardwareID of the
        /// result becomes the installation id.
        /// </summary>
        public void SetIdConfigInstalationCustomerCode()
        {
            this._msgError = "";
            string licencia = "";
            try
            {
                if (_isConnect)
                {
                    GetDataConfig(true); 

                    licencia = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Sage\\SageLicService\\ERP$" + this._serverLicense + ".lic";
                    var licSummary = Reflection.InvokeMethod(erplic, "CheckLicense", new Type[] { typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) }, new Object[] { this._serverLicense, this._sqlPort, licencia, "", this._sqldatasource, this._sqlBd, "","" });
                    
                    this._idInstalacion = (string)Reflection.GetPropertyValue(licSummary, "HardwareID");

                    string attributes = (string)Reflection.InvokeMethod(erplic, "GetAttributes", new Type[] { typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string) }, new Object[] { this._serverLicense, this._sqlPort, this._sqldatasource, this._sqlBd, (string)Reflection.GetPropertyValue(licSummary, "Version"), "" });
                    var arrAttributes = attributes.Split(';');
                    // Only an attribute string with exactly 13 fields is used. Its fifth field
                    // loses the prefix, so "CustomerCode=123" gives "123". Any other count keeps
                    // the previous customer code.
                    if (arrAttributes.Length == 13)
                        this._customerCode = arrAttributes[4].Replace("CustomerCode=", "");
                }
            
            }catch (Exception ex)
            {
                // _isConnect stays true here, so callers must check MsgError. GetEmpresas does.
                this._msgError = "Licencia " +licencia + " incorrecta para el servidor con nombre " + this._sqldatasource;
            }
        }

        /// <summary>
        /// The licence data is refreshed on every call, even when the cached table is returned. A
        /// refresh rebuilds all rows with sel set to true, so earlier ticks are lost. A query that
        /// returns no rows leaves the previous table as it was.
        /// </summary>
        public DataTable GetEmpresas(bool fillNewTable)
        {

            try {
                this._msgError = "";
                this.SetIdConfigInstalationCustomerCode();
                if (_isConnect && string.IsNullOrWhiteSpace(_msgError))
                {
                    //Tengo que tener en cuenta que debo "Marcar" todas las que me han chequeado en la rejilla. 
                    //Puede que el usuario seleccione una empresa y al seleccionar otra e ir hacia atras pierda la seleccionada
                    if (!fillNewTable)
                        return this._empresasSeleccion;
                    var consultasEmpresaS200 = new ConsultasEmpresaS200();
                    DataTable dtEmpresas = consultasEmpresaS200.GetEmpresas(connectionData);
                    if (dtEmpresas != null && dtEmpresas.Rows.Count > 0)
                    {
                        if (_empresasSeleccion == null)
                        {
                            _empresasSeleccion = new DataTable();
                            _empresasSeleccion.Columns.Add("sel", typeof(Boolean));
                            _empresasSeleccion.Columns.Add("codigo", typeof(string));
                            _empresasSeleccion.Columns.Add("nombre", typeof(string));
                            _empresasSeleccion.Columns.Add("nif", typeof(string));
                            _empresasSeleccion.Columns.Add("territorio", typeof(string));
                            _empresasSeleccion.Columns.Add("idempresa", typeof(string));
                            _empresasSeleccion.Columns.Add("validada", typeof(string));
                        }
                        else
                            _empresasSeleccion.Rows.Clear();

                        foreach (DataRow dr in dtEmpresas.Rows)
                        {
                            DataRow row = this._empresasSeleccion.NewRow();
                            row["sel"] = true;
                            row["codigo"] = dr["codigo"].ToString().Trim();
                            row["nombre"] = dr["nombre"].ToString().Trim() ;
                            row["nif"] = dr["nif"].ToString().Trim();
                            row["territorio"] = dr["territorio"].ToString().Trim();
                            row["idempresa"] = dr["idempresa"].ToString().Trim();
                            // Shown to the user as "Sí" or "No" from the module-wide record of
                            // validated companies.
                            row["validada"] = DiagnosticsValidatedCompanies.IsCompanyValidated(dr["idempresa"].ToString().Trim()) ? "Sí" : "No";
                            this._empresasSeleccion.Rows.Add(row);
                            //No busco la licencia puesto que ya la tengo en GetDataConnection
                        }
                    }
                }

            }catch(Exception ex)
            {
                // The server named in this message is the licence server, not the SQL data source.
                this._msgError = "No es posible conectar con " + this._sqlBd + "  en el servidor " + this._serverLicense + ". " + ex.Message;
            }
            // Any error discards the cached selection, so a later call with fillNewTable false
            // returns null.
            if (!string.IsNullOrWhiteSpace(this._msgError))
                this._empresasSeleccion = null;

           return this._empresasSeleccion;

        }

        /// <summary>
        /// Returns null when not connected. The final reset of the database still needs
        /// connectionData to exist.
        /// </summary>
        public DataTable GetAllSqlDB()
        {
            DataTable dt = null;

            if (_isConnect)
            {
                dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                ConsultasGenericas cons = new ConsultasGenericas();
                // Points the connection at master for this query only. The target database is
                // restored below.
                connectionData.database = "master";
                // database_id above 4 leaves out the SQL Server system databases master, tempdb,
                // model and msdb.
                var datos = cons.Consultar(connectionData, "SELECT name FROM master.sys.databases where database_id>4");
                if (datos != null && datos.Rows.Count > 0)
                {
                    foreach (DataRow dr in datos.Rows)
                    {
                        DataRow row = dt.NewRow();
                        row["Name"] = dr["Name"].ToString().Trim();
                        dt.Rows.Add(row);
                    }
                }
            }
            //Ponemos la base de datos objetivo
            connectionData.database = this._sqlBd;
            return dt;
        }

        /// <summary>
        /// Builds one entry per row whose sel is true. An empty or missing table gives an empty
        /// list.
        /// </summary>
        public List<DiagnosticBase.SourceCompanyDataForTesting> GetSelectedCompanies()
        {
            var selectedCompanies = new List<DiagnosticBase.SourceCompanyDataForTesting>();
            if (this._empresasSeleccion != null)
            {
                foreach (DataRow row in this._empresasSeleccion.Rows)
                {
                    if (Convert.ToBoolean(row["sel"]))
                    {
                        var newCompanyDataForTesting = new DiagnosticBase.SourceCompanyDataForTesting
                        {
                            codigoEmpresa = row["codigo"].ToString(),
                            grupoEmpresaS50 = this._sqldatasource,
                            sqlDatabase = this._sqlBd,
                            nombreEmpresa = this._serverLicense,// este es el nombre del servidor al que nos conectamos
                            id = row["IdEmpresa"].ToString()
                        };

                        selectedCompanies.Add(newCompanyDataForTesting);
                    }
                }
            }
            return selectedCompanies;
        }

        /// <summary>
        /// Needs a table already loaded by GetEmpresas. Every row is cleared first and then ticked
        /// only if its code matches an entry for the current _sqlBd. Entries for other databases
        /// are ignored.
        /// </summary>
        public void SetSelectedCompanies(IList<DiagnosticBase.SourceCompanyDataForTesting> selectedCompanies)
        {
            foreach(DataRow company in this._empresasSeleccion.Rows)
            {
                company["sel"] = false;
                if (selectedCompanies
                    .Count(SC => SC.codigoEmpresa == company["codigo"].ToString() && SC.sqlDatabase == this._sqlBd) > 0)
                {
                    company["sel"] = true;
                }
            }
        }

        //RESULTADOS DIAGNÓSTICO
        public enum ResultsColumn
        {
            testDescription,
            resultText,
            helpURI,
            testName,
            testResult,
            resultColor
        }

        public bool isSmeos;

        IList<DiagnosticResult> resultsList;
        public DiagnosticsManagerS200 diagnosticsManager;

        /// <summary>
        /// row must be below GetResultsCount(), and SetResults must have been called first.
        /// </summary>
        public object GetDataFromResults(int row, ResultsColumn col)
        {
            object data = null;
            switch (col)
            {
                case (ResultsColumn.testDescription):
                    data = resultsList[row].DiagnosticDescription;
                    break;
                case (ResultsColumn.resultText):
                    data = resultsList[row].DiagnosticResultText;
                    break;
                case (ResultsColumn.helpURI):
                    data = resultsList[row].DiagnosticHelpURI;
                    break;
                case (ResultsColumn.testName):
                    data = resultsList[row].DiagnosticName;
                    break;
                case (ResultsColumn.testResult):
                    data = resultsList[row].DiagnosticTestResult;
                    break;
                case (ResultsColumn.resultColor):
                    data = resultsList[row].DiagnosticColor;
                    break;
            }
            return data;
        }

        public int GetResultsCount()
        {
            return resultsList.Count;
        }

        public void SetResults(IList<DiagnosticResult> resultsParam)
        {
            this.resultsList = resultsParam;
        }

        public IList<DiagnosticResult> GetResultsForSendingDiagnostics()
        {
            return resultsList;
        }

        public string GetIdInstalacion()
        {
            return _idInstalacion;
        }

        public bool GetEsLicenciaInterna()
        {
            // Always reports a non-internal licence.
            return (false);
        }

        public string GetCustomerCode()
        {
            return this._customerCode;
        }

        #region Validated Companies

        /// <summary>
        /// Records the id of every selected company and always returns true.
        /// </summary>
        public bool MarkCompaniesAsValidated()
        {
            foreach (var company in GetSelectedCompanies())
            {//Como la lista de empresas es global al modulo, he creado una función para determinarlo y poderlo hacer visible desde otra clase sin tener esta.
                DiagnosticsValidatedCompanies.ValidateCompany(company.id);
            }
            return true;
        }

        /// <summary>
        /// True as soon as any one selected company is validated, not only when all are. An empty
        /// selection gives false.
        /// </summary>
        public bool CompaniesHaveBeenValidated()
        {//Determinamos si han sido validados y si es así marcamos el flag que deben ser antes del diagnóstico.
            foreach (var company in GetSelectedCompanies())
            {
                if (DiagnosticsValidatedCompanies.IsCompanyValidated(company.id))
                    return true;
            }
            return false;
        }

        #endregion //Validated Companies
    }
}
