namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    /// <summary>
    /// Shared company details; the private constructor makes Instance the only way to reach them.
    /// </summary>
    public class DiagnosticsUserData
    {

        #region [PATTERN]

        /// <summary>
        /// Creating unique instance of the class 
        /// </summary>
        private static DiagnosticsUserData _instance;


        /// <summary>
        /// Declaring the public element to return the object
        /// </summary>
        public static DiagnosticsUserData Instance
        {
            get
            {
                // Built on first read; later reads return that same object.
                if (_instance == null)
                {
                    _instance = new DiagnosticsUserData();
                }
                return _instance;
            }
        }

        #endregion

        #region [PRIVATE_MEMBERS]

        /// <summary>
        /// Start empty rather than null; any write is seen by every reader.
        /// </summary>
        public string NIFEmpresa = "";
        public string NombreEmpresa = "";
        public string PersonaContactoEmpresa = "";
        public string EmailEmpresa = "";
        public string TelefonoEmpresa = "";

        #endregion

        #region [CONSTRUCTOR]

        /// <summary>
        /// Private constructor to avoid new instances of the class
        /// outside.
        /// </summary>
        private DiagnosticsUserData()
        {

        }

        #endregion

    }
}
