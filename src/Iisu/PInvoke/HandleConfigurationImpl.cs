/*
 * Holds the settings used to open a device handle: local or remote hardware, the remote address
 * and port, file and directory paths, the layer list and logging choices. It is a plain property
 * bag with no validation. The constructor's defaults select local hardware, no stdout logging,
 * port 0 and an empty string for every path, address and list.
 */
using System;
using Iisu.PInvoke;
using Iisu.Data;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    class HandleConfigurationImpl : IHandleConfiguration
    {
        private Boolean _isLocal;
        private String _remoteIP;
        private Int32 _remotePort;
		private String _configFileName;
		private String _iisuBinDir;
        private String _paramSettingFile;
        private String _layersToLoad;
        private Boolean _logToStdout;
        private String _logFileName;

        public HandleConfigurationImpl()
        {
            // Every string starts empty rather than null, and stays so until a setter assigns
            // another value.
            _isLocal = true;
            _remoteIP = "";
            _remotePort = 0;
            _configFileName = "";
			_iisuBinDir = "";
            _paramSettingFile = "";
            _layersToLoad = "";
            _logToStdout = false;
            _logFileName = "";
        }

        /// <summary>
        /// Target local hw or remote hw (requires oni node running remotely)
        /// </summary>
        public Boolean IsLocal
        {
            get { return this._isLocal; }
            // No setter validates its value. Remote settings and local paths can be set together,
            // and choosing among them is left to the code that reads this object.
            set { this._isLocal = value; }
        }

        /// <summary>
        /// Remote IP address that runs oni node, default ==""
        /// </summary>
        public String RemoteIP
        {
            get { return this._remoteIP; }
            set { this._remoteIP = value; }
        }

        /// <summary>
        /// Remote port, default==0
        /// </summary>
        public Int32 RemotePort
        {
            get { return this._remotePort; }
            set { this._remotePort = value; }
        }

		/// <summary>
		/// Local iisu SDK configuration file path
		/// </summary>
		public String ConfigFileName
        {
            get { return this._configFileName; }
            set { this._configFileName = value; }
        }

		/// <summary>
		/// Local iisu binary directory
		/// </summary>
		public String IisuBinDir
        {
			get { return this._iisuBinDir; }
            set { this._iisuBinDir = value; }
        }

        /// <summary>
        /// Parameter setting xml file to apply on hardware.
        /// </summary>
        public String ParamSettingFile
        {
            get { return this._paramSettingFile; }
            set { this._paramSettingFile = value; }
        }


        /// <summary>
        /// Layers to load before running (layer1:layer2:layer3)
        /// </summary>
        public String LayersToLoad
        {
            // The layer list is one string with names separated by colons, as in "layer1:layer2";
            // nothing here splits or checks it.
            get { return this._layersToLoad; }
            set { this._layersToLoad = value; }
        }


        /// <summary>
        /// Log all messages and warnings to stdout (the console)
        /// </summary>
        public Boolean LogToStdout
        {
            get { return this._logToStdout; }
            set { this._logToStdout = value; }
        }

        /// <summary>
        /// Log to file 
        /// </summary>
        public String LogFileName
        {
            get { return this._logFileName; }
            set { this._logFileName = value; }
        }
    }
}
