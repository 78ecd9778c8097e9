namespace Iisu.PInvoke
{
    class HandleConfigurationImpl : IHandleConfiguration 
    {
        private bool _isLocal;
        private string _remoteIP;
        private int _remotePort;
        private string _configFileName;
        private string _iisuBinDir;
        private string _paramSettingFile;
        private string _layersToLoad;
    	private bool _logToStdout;
    	private string _logFileName;
        
        /// <summary>
        /// Defaults mean a local connection with empty strings rather than null, port 0 and logging
        /// to stdout off, so readers need no null checks.
        /// </summary>
        public HandleConfigurationImpl()
        {
            _isLocal = true;
            // RemoteIP and RemotePort only hold the values given and check neither address format
            // nor port range.
            _remoteIP = "";
            _remotePort = 0;
            _configFileName = "";
            _iisuBinDir = "";
            _paramSettingFile = "";
            _layersToLoad = "";
            // Logging flag and file name are kept separately; nothing here requires a file name
            // when stdout logging is off.
            _logToStdout = false;
            _logFileName = "";
        }

        public bool IsLocal
        {
            set { _isLocal = value;  }
            get { return _isLocal; }
        }

        public string RemoteIP
        {
            set { _remoteIP = value; }
            get { return _remoteIP; }
        }

        public int RemotePort
        {
            get { return _remotePort; }
            set { _remotePort = value; }
        }

        public string ConfigFileName
        {
            set { _configFileName = value; }
            get { return _configFileName; }
        }

        public string IisuBinDir
        {
            get { return _iisuBinDir; }
            set { _iisuBinDir = value; }
        }

        public string ParamSettingFile
        {
            set { _paramSettingFile = value; }
            get { return _paramSettingFile; }
        }

        public string LayersToLoad
        {
            set { _layersToLoad = value; }
            get { return _layersToLoad; }
        }

        public bool LogToStdout
        {
            set { _logToStdout = value; }
            get { return _logToStdout; }
        }

        public string LogFileName
        {
            set { _logFileName = value; }
            get { return _logFileName; }
        }
    }
}
