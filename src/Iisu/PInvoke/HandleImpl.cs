using Iisu.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using Iisu.PInvoke;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
	/// <summary>
	/// Wraps a native iisu handle and destroys it through its context in Dispose. Each public
	/// constructor sets one of _configurator or _handleConfigurator; handles made by ShareHandle
	/// have neither.
	/// </summary>
	class HandleImpl : IHandle
    {
		readonly IntPtr _handlePtr;
		ConfiguratorImpl _configurator;
        HandleConfigurationImpl _handleConfigurator;
        ContextImpl _context;
		DeviceImpl _device;
        bool _isDisposed;

        readonly CommandManagerImpl _commandManager;
        readonly EventManagerImpl _eventManager;
        /// <summary>
        /// Used only by ShareHandle to adopt a native pointer that already exists, so Configurator
        /// is null on such handles.
        /// </summary>
        private HandleImpl(ContextImpl context, IntPtr handle)
		{
            _context = context;
			_handlePtr = handle;
            _commandManager = new CommandManagerImpl(this);
            _eventManager = new EventManagerImpl(this);
		}

        public HandleImpl(ContextImpl context, IApplicationConfigurator configurator)
        {
            _context = context;
            // Only this library's implementation is accepted, because the native call needs its
            // ConfiguratorPtr.
            ConfiguratorImpl configuratorImpl = configurator as ConfiguratorImpl;
            if (configuratorImpl == null)
                throw new DotNetIisuException("configurator is not of type Iisu.PInvoke.ConfiguratorImpl");
            _configurator = configuratorImpl;

            // On failure the exception is thrown before the managers are created, so no half-built
            // handle is returned.
            var error = ContextFunctions.SkContext_createHandleFromConfig(context.ContextPtr, _configurator.ConfiguratorPtr, out _handlePtr);
            if (!error.Success)
                throw error.CreateException();

            _commandManager = new CommandManagerImpl(this);
            _eventManager = new EventManagerImpl(this);
        }

        public HandleImpl(ContextImpl context, IHandleConfiguration handleConfiguration)
        {
            _context = context;
            HandleConfigurationImpl handleConfigurationImpl = handleConfiguration as HandleConfigurationImpl;
            if (handleConfigurationImpl == null)
                throw new DotNetIisuException("configurator is not of type Iisu.PInvoke.HandleConfigurationImpl");
            _handleConfigurator = handleConfigurationImpl;

            var error = ContextFunctions.SkContext_createHandle(context.ContextPtr, _handleConfigurator, out _handlePtr);
            if (!error.Success)
                throw error.CreateException();

            _commandManager = new CommandManagerImpl(this);
            _eventManager = new EventManagerImpl(this);
        }


        public ConfiguratorImpl Configurator
        {
            get { return _configurator; }
        }

        #region IHandle Members

        public IContext Context
        {
            // The setter casts, so any IContext other than ContextImpl throws
            // InvalidCastException.
            set { _context = (ContextImpl)value; }
            get { return _context; }
        }

        public IDevice GetDevice()
        {
            // The check asks the native side, not _device.
            if (!IsDeviceInitialized)
                throw new DotNetIisuException("you must initialize the device before calling GetDevice on this handle.");
            return _device;
        }

        public IDeviceConfiguration CreateDeviceConfiguration()
        {
            return new DeviceConfigurationImpl();
        }

        /// <summary>
        /// Initializes the Handle with the default iisus configuration
        /// </summary>
        /// <returns></returns>
        public IDevice InitializeDevice(IDeviceConfiguration configurator)
        {
            // Each handle gets one device. Every InitializeDevice overload enforces this through
            // _device, not through native state.
            if (_device != null)
                throw new DotNetIisuException("The Handle's device has already been initialized.");

            _device = new DeviceImpl(this, configurator);
            return _device;
        }

        /// <summary>
	    /// This interface is deprecated.
        /// Initializes the Handle with the default iisus configuration
        /// </summary>
        /// <returns></returns>
        [Obsolete("use the other constructor")]
        public IDevice InitializeDevice()
        {
            if (_device != null)
                throw new DotNetIisuException("The Handle's device has already been initialized.");

            _device = new DeviceImpl(this);
            return _device;
        }

		public IntPtr NativePointer
		{
			get { return _handlePtr; }
		}

        /// <summary>
        /// Initialize the handle with the given configurator.
        /// The application must be build using the Configurator object
        /// </summary>
        /// <param name="configurator"></param>
        /// <returns></returns>
        public IDevice InitializeDevice(IApplicationConfigurator configurator)
        {
            if (_device != null)
                throw new DotNetIisuException("The Handle's device has already been initialized.");

            _device = new DeviceImpl(this, configurator);
            return _device;
		}

        /// <summary>
        /// Get the current Iisu version, as the string format "xx.xxxx.xx".
        /// Each part of the string represent a verssion number : 
        /// * Major version number (i.e the "xx." thing above)
        /// * Minor version number (the first "xxxx" thing above)
        /// * Build version number (the last "xx" thing above)
        /// </summary>
        public string Version
        {
            get
            {
                string v;
                var error = HandleFunctions.iisu_GetVersion(_handlePtr, out v);
                if (!error.Success)
                    throw error.CreateException();
                return v;
            }
        }

         /// <summary>
        /// Return the date of the license expiration
        /// (license with no expiration date will return the DateTime.MaxValue
        /// (#Maximum number of milliseconds elapsed since midnight, January 1, 0001, and the value of this instance.#).
        /// If you have multiple processes using iisu at the same time,
        /// you must check this date at least once a day for each process.
        /// It is adviced that you check this date from time to time (e.g only at application startup)
        /// Note that you must use the .NET stuff to format this date to your convenience :)
        /// </summary>
        public DateTime? LicenseExpirationDate
        {
            get
            {
                return FlexNet.LicenseUtility.Instance.GetLicenseExpirationDate();
            }
        }

        public ICommandManager CommandManager
        {
            get
            {
                return _commandManager;
            }
        }

        public IEventManager EventManager
        {
            get
            {
                return _eventManager;
            }
        }

   
        /// <summary>
        /// A failed count gives an empty list. Paths whose lookup fails are skipped, so positions
        /// in the result can differ from native indices.
        /// </summary>
        public IList<string> GetConfigPathCollection()
        {
            List<string> filepathlist = new List<string>();

            int numfilepath;
            if (HandleFunctions.iisuHandle_getConfigPathCount(_handlePtr, out numfilepath).Success)
            {
                for(int i = 0; i < numfilepath; ++i)
                {
                    string filepath;
                    if (HandleFunctions.iisuHandle_getConfigPath(_handlePtr, i, out filepath).Success)
                    {
                        filepathlist.Add(filepath);
                    }
                }
            }

            return filepathlist;
        }

        ///<summary>
        /// Retrieve the config value from the xml structure corresponding to the given "xpath".
        /// The xpath does not begin at the root element of the xml file, the iisu config is accessed directly.
        /// E.g it will try to retrieve the value stored in </iisuConfig/video/format> with the xpath "video/format".
        ///</summary>
        /// <param name="xpath">The path to the config node in the xml from the iisu config i.e "<iisuConfig>"</param>
        /// <param name="value">The value retrieved.</param>
        public void GetConfigString(string xpath, out string value)
        {
            var error = HandleFunctions.iisuHandle_getConfigString(_handlePtr, xpath, out value);
            if(!error.Success)
                throw error.CreateException();
        }

        ///<summary>
        /// Store the given value in the xml at the xml node given by the "xpath".
        /// The xpath does not begin at the root element of the xml file, the iisu config is accessed directly
        /// i.e it will try to store the value to <iisuConfig/video/format> with the xpath "video/format".
        ///</summary>
        /// <param name="xpath">The path to the config node in the xml from the iisu config i.e "<iisuConfig>".</param>
        /// <param name="value">The value to store.</param>
        /// <param name="updateConfigFile">True to update the config, false otherwise.</param>
        public void SetConfigString(string xpath, string value, bool updateConfigFile)
        {
            var error = HandleFunctions.iisuHandle_setConfigString(_handlePtr, xpath, value, updateConfigFile);
            if(!error.Success)
                throw error.CreateException();
        }

        /// <summary>
        /// Save the config file with the new settings.
        /// and update the file in the relevant search path.
        /// </summary>
        public void SaveConfigFile()
        {
            var error = HandleFunctions.iisuHandle_saveConfigFile(_handlePtr);
            if(!error.Success)
                throw error.CreateException();
        }


        /// <summary>
        /// Check whether the device has been initialized. 
        /// </summary>
        public bool IsDeviceInitialized
        {
            get
            {
                bool t;
                var error = HandleFunctions.iisuHandle_isDeviceInitialized(_handlePtr, out t);
                if (!error.Success)
                    throw error.CreateException();
                return t;
            }
        }

        #endregion        

        #region IDisposable Members

        public IntPtr HandlePtr
        {
            get { return NativePointer; }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Marked disposed before the native call, so a second Dispose does nothing
                // whatever the first one returned.
                _isDisposed = true;
                if (_handlePtr != IntPtr.Zero)
                {
                    var error = ContextFunctions.SkContext_destroyHandle(_context.ContextPtr, _handlePtr);
                    if (!error.Success)
                        error.CreateException();
                }
                // The device is notified after the native handle is destroyed.
                if (_device != null)
                    _device.NotifyHandleDestroyed();
            }
        }

        #endregion

        /// <summary>
        /// Create a new handle from the current one
        /// That new handle can then be used in another application, and it will share the same client
        /// and physical device than this handle.
        /// therefore it is possible to use the physical device from multiple application.
        /// The client and physical device will automatically be destroy when all applications
        /// and handles have been destroyed
        /// WARNING User must destroy the handle property when using this interface.
        /// </summary>
        public IHandle ShareHandle()
        {
            // The returned handle owns a new native pointer and shares this handle's context
            // object. The caller must Dispose it separately.
            IntPtr shareHandle;
            var error = HandleFunctions.iisuHandle_shareHandle(HandlePtr, out shareHandle);
            if (!error.Success)
                throw error.CreateException();

            return new HandleImpl(_context, shareHandle);
        }
    }
}
