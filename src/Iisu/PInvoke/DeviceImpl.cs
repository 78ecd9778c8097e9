/*
 * Wraps one native device pointer and forwards each query, parameter, data and frame operation to
 * the native device functions, turning an unsuccessful ErrorC result into an exception. A
 * constructor creates the device from a handle and its configurator, from an explicit device
 * configuration, or from an existing pointer. Typed data and parameter handles receive this
 * object, and the internal id-based methods give lower-level access to registered data and
 * parameters. Once NotifyHandleDestroyed has been called, the members guarded by CheckDeviceValid
 * throw before touching the native pointer.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    internal class DeviceImpl: IDevice
    {
        private readonly DeviceConfigurationImpl _deviceConfiguration;
        private readonly ConfiguratorImpl _configurator;
        private readonly HandleImpl _handle;
        /// <summary>
        /// Written through an out argument by the native initialization call, or copied from the
        /// caller in the pointer constructor; readonly, so it cannot change after construction.
        /// </summary>
        private readonly IntPtr _devicePtr;
        /// <summary>
        /// Set by NotifyHandleDestroyed and read by CheckDeviceValid; nothing resets it, so a
        /// device stays unusable once its handle is gone.
        /// </summary>
        private bool _handleDestroyed;

        public IntPtr DevicePtr { get { return _devicePtr; } }

        /// <summary>
        /// Accepts a null configuration, in which case the device is built from the handle's
        /// configurator instead; a non-null configuration of any other implementation is rejected
        /// because the native initializer takes a DeviceConfigurationImpl.
        /// </summary>
        public DeviceImpl(HandleImpl handle, IDeviceConfiguration deviceConfiguration)
        {
            _handle = handle;
            var configImpl = deviceConfiguration as DeviceConfigurationImpl;
            // The as-cast yields null both for a null argument and for a foreign type, so the
            // original argument is checked to tell the two cases apart.
            if (configImpl == null && deviceConfiguration != null)
            {
                throw new DotNetIisuException("device configuration should be of type Iisu.PInvoke.DeviceConfigurationImpl");
            }
            _deviceConfiguration = configImpl;
            _configurator = _handle.Configurator;

            // Null configuration means initializing from the handle's configurator pointer;
            // otherwise the configuration object itself goes to the native initializer.
            if( _deviceConfiguration == null ) {
                var initDeviceResult = HandleFunctions.iisuHandle_initializeDeviceFromConfig(handle.HandlePtr, _configurator.ConfiguratorPtr, out _devicePtr);
                if (!initDeviceResult.Success) throw initDeviceResult.CreateException();
            } else {
                var initDeviceResult = HandleFunctions.iisuHandle_initializeDevice(handle.HandlePtr, _deviceConfiguration, out _devicePtr);
                if (!initDeviceResult.Success ) throw initDeviceResult.CreateException();
            }

            // The managers are taken from the handle rather than created for this device.
            CommandManager = handle.CommandManager;
            EventManager = handle.EventManager;
        }

        /// <summary>
        /// Unlike the first constructor, a null configurator is rejected too, since the as-cast
        /// yields null and the single check throws for it as well as for other types.
        /// </summary>
        public DeviceImpl(HandleImpl handle, IApplicationConfigurator configurator)
        {
            _handle = handle;
            var configuratorImpl = configurator as ConfiguratorImpl;
            if (configuratorImpl == null)
            {
                throw new DotNetIisuException("configurator is not of type Iisu.PInvoke.ConfiguratorImpl");
            }
            _configurator = configuratorImpl;
            var initDeviceResult = HandleFunctions.iisuHandle_initializeDeviceFromConfig(handle.HandlePtr, _configurator.ConfiguratorPtr, out _devicePtr);
            if (!initDeviceResult.Success ) throw initDeviceResult.CreateException();
            CommandManager = handle.CommandManager;
            EventManager = handle.EventManager;
        }

        /// <summary>
        /// Wraps a pointer obtained elsewhere: no handle or configurator is stored and no native
        /// initialization runs, so the command and event managers are built directly on the device
        /// pointer. Such a device only becomes invalid if NotifyHandleDestroyed is called on it
        /// explicitly.
        /// </summary>
        public DeviceImpl(IntPtr devicePtr)
        {
            _devicePtr = devicePtr;
            CommandManager = new CommandManagerImpl(_devicePtr);
            EventManager = new EventManagerImpl(_devicePtr);
        }

        /// <summary>
        /// Picks the initializer from the handle's state: without a configurator the native
        /// initialization runs with a null configuration, otherwise the configurator pointer is
        /// used.
        /// </summary>
        public DeviceImpl(HandleImpl handle)
        {
            _handle = handle;
            _configurator = handle.Configurator;
            if (_configurator == null)
            {
                var initDeviceResult = HandleFunctions.iisuHandle_initializeDevice(handle.HandlePtr, null, out _devicePtr);
                if (!initDeviceResult.Success) throw initDeviceResult.CreateException();
            }
            else
            {
                var initDeviceResult = HandleFunctions.iisuHandle_initializeDeviceFromConfig(handle.HandlePtr, _configurator.ConfiguratorPtr, out _devicePtr);
                if (!initDeviceResult.Success) throw initDeviceResult.CreateException();
            }

            CommandManager = handle.CommandManager;
            EventManager = handle.EventManager;
        }

        public ICommandManager CommandManager { get; private set; }

        public IEventManager EventManager { get; private set; }

        /// <summary>
        /// Read from the native device on every access; nothing is cached here.
        /// </summary>
        public int FrameId
        {
            get
            {
                CheckDeviceValid();
                int frameId;
                var result = DeviceFunctions.SkDevice_getFrameId(_devicePtr, out frameId);
                if (!result.Success) throw result.CreateException();
                return frameId;
            }
        }

        public DeviceStatus Status
        {
            get
            {
                CheckDeviceValid();
                DeviceStatus status;
                var result = DeviceFunctions.SkDevice_getStatus(_devicePtr, out status);
                if (!result.Success) throw result.CreateException();
                return status;
            }
        }

        /// <summary>
        /// Two-step enumeration: the native count is read first, then each name is fetched by index
        /// with the same filter, so a count of 3 queries indices 0, 1 and 2. A count of zero
        /// returns an empty list, and a failure at any index throws and discards the names already
        /// read.
        /// </summary>
        public List<string> GetDataNameCollection(bool onlyRegistredData)
        {
            CheckDeviceValid();
            int dataCount;
            var result = DeviceFunctions.SkDevice_getDataCount(_devicePtr, onlyRegistredData, out dataCount);
            if ( !result.Success ) throw result.CreateException();
            var dataNames = new List<string>();
            {
                string dataName = null;
                for(int i = 0; i < dataCount; ++i)
                {
                    result = DeviceFunctions.SkDevice_getDataName(_devicePtr, i, onlyRegistredData, out dataName);
                    if ( !result.Success ) throw result.CreateException();
                    dataNames.Add(dataName);
                }
            }
            return dataNames;
        }

        public string GetDataType(string path)
        {
            CheckDeviceValid();
            TypeInfoC typeInfo;
            var result = DeviceFunctions.SkDevice_getDataType(_devicePtr, path, out typeInfo);
            if (!result.Success) throw result.CreateException();
            return typeInfo.Name;
        }

        public string GetParameterType(string path)
        {
            CheckDeviceValid();
            TypeInfoC typeInfo;
            var result = DeviceFunctions.SkDevice_getParameterType(_devicePtr, path, out typeInfo);
            if (!result.Success) throw result.CreateException();
            return typeInfo.Name;
        }

        /// <summary>
        /// The caller supplies the memory at ptr for the native side to fill; only the pointer is
        /// passed, so its size and layout have to match typeInfo.
        /// </summary>
        internal void GetParameter(int id, TypeInfoC typeInfo, IntPtr ptr)
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_getParameter(_devicePtr, id, typeInfo, ptr);
            if (!result.Success) throw result.CreateException();
        }

        /// <summary>
        /// The native argument order differs from this method's: the value pointer comes before the
        /// type info.
        /// </summary>
        internal void SetParameter(int id, TypeInfoC typeInfo, IntPtr valuePtr)
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_setParameter(_devicePtr, id, valuePtr, typeInfo);
            if (!result.Success) throw result.CreateException();
        }

        /// <summary>
        /// Returns the id the native side assigns to path; GetParameter and SetParameter take that
        /// id rather than the path.
        /// </summary>
        internal int RegisterParameter(string path, TypeInfoC typeInfo)
        {
            CheckDeviceValid();
            int id;
            var result = DeviceFunctions.SkDevice_registerParameter(_devicePtr, path, typeInfo, out id);
            if (!result.Success) throw result.CreateException();
            return id;
        }

        /// <summary>
        /// Same native call as GetParameterType, but the whole TypeInfoC is returned instead of
        /// only its name.
        /// </summary>
        internal TypeInfoC GetParameterTypeInfo(string path)
        {
            CheckDeviceValid();
            TypeInfoC typeInfo;
            var result = DeviceFunctions.SkDevice_getParameterType(_devicePtr, path, out typeInfo);
            if (!result.Success) throw result.CreateException();
            return typeInfo;
        }

        internal TypeInfoC GetDataTypeInfo(string path)
        {
            CheckDeviceValid();
            TypeInfoC typeInfo;
            var result = DeviceFunctions.SkDevice_getDataType(_devicePtr, path, out typeInfo);
            if (!result.Success) throw result.CreateException();
            return typeInfo;
        }

        /// <summary>
        /// Same count-then-index pattern as GetDataNameCollection, without a registration filter.
        /// </summary>
        public List<string> GetParametersNameCollection()
        {
            CheckDeviceValid();
            int paramCount;
            var result = DeviceFunctions.SkDevice_getParameterCount(_devicePtr, out paramCount);
            if ( !result.Success ) throw result.CreateException();
            var paramNames = new List<String>();
            {
                string paramName = null;
                for(int i = 0; i < paramCount; ++i)
                {
                    result = DeviceFunctions.SkDevice_getParameterName(_devicePtr, i, out paramName);
                    if ( !result.Success ) throw result.CreateException();
                    paramNames.Add(paramName);
                }
            }
            return paramNames;
        }

        /// <summary>
        /// Fetches the full parameter list on every call and compares with ordinal, case-sensitive
        /// equality, costing one native call per parameter plus the count call.
        /// </summary>
        public bool HasParameter(string path)
        {
            CheckDeviceValid();

            var paramNames = GetParametersNameCollection();
            foreach (var paramName in paramNames)
            {
                if (paramName.Equals(path)) return true;
            }
            return false;
        }

        /// <summary>
        /// The path is handed to the handle constructor unchanged; no lookup happens here.
        /// </summary>
        public IDataHandle<T> RegisterDataHandle<T>(string path)
        {
            CheckDeviceValid();

            return new DataHandleImpl<T>(this, path);
        }

        public IParameterHandle<T> RegisterParameterHandle<T>(string path)
        {
            CheckDeviceValid();

            return new ParameterHandleImpl<T>(this, path);
        }

        /// <summary>
        /// A successful call that yields a zero pointer means no meta info and returns null; a
        /// failed call throws.
        /// </summary>
        public IMetaInfo GetMetaInfo(string dataPath)
        {
            CheckDeviceValid();
            IntPtr metaInfoPtr;
            var result =  DeviceFunctions.SkDevice_getMetaInfo(_devicePtr,dataPath,out metaInfoPtr);
            if ( result.Success)
            {
                try
                {
                    if (metaInfoPtr == IntPtr.Zero)
                    {
                        return null;
                    }
                    return new MetaInfoImpl(metaInfoPtr);

                }
                finally
                {
                    // Runs on both returns, including the zero-pointer one, so the native meta
                    // info is freed as soon as this method exits; the returned MetaInfoImpl must
                    // not rely on metaInfoPtr afterwards.
                    SkMetaInfoFunctions.iisu_destroyMetaInfo(metaInfoPtr);
                }

            }
            throw result.CreateException();
        }

        /// <summary>
        /// The native attributes come back as one unsigned value that AttributeImpl wraps.
        /// </summary>
        public IAttributes GetAttributes(string dataPath)
        {
            CheckDeviceValid();
            uint val;
            var result = DeviceFunctions.SkDevice_getAttributes(_devicePtr,dataPath,out val);
            if ( !result.Success ) throw result.CreateException();
            return new AttributeImpl(val);
        }

        public void Start()
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_start(_devicePtr);
            if( !result.Success ) throw result.CreateException();
        }

        public void Stop(bool waitForStopped)
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_stop(_devicePtr, waitForStopped);
            if( !result.Success) throw result.CreateException();
        }

        /// <summary>
        /// Unlike the other frame methods, a failure does not throw: the reason goes to standard
        /// error and false is returned, so callers polling in a loop must check the result.
        /// </summary>
        public bool UpdateFrame(bool waitForNewFrame)
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_updateFrame(_devicePtr, waitForNewFrame);
            if (!result.Success)
            {
                Console.Error.WriteLine("[iisuNet] failed to UpdateFrame({0}). Reason: {1}", waitForNewFrame, result.Message);
            }
            return result.Success;
        }

        public void ReleaseFrame()
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_releaseFrame(_devicePtr);
            if( !result.Success) throw result.CreateException();
        }

        public void LockFrame()
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_lockFrame(_devicePtr);
            if( !result.Success ) throw result.CreateException();
        }

        /// <summary>
        /// Not guarded itself; afterwards each method that calls CheckDeviceValid throws.
        /// </summary>
        public void NotifyHandleDestroyed()
        {
            _handleDestroyed = true;
        }

        private void CheckDeviceValid()
        {
            if(_handleDestroyed)
            {
                throw new DotNetIisuException("This device's handle has already been disposed effectively destroying this device as well.");
            }
        }

        /// <summary>
        /// Returns the raw ErrorC instead of throwing, leaving the caller to check Success and to
        /// use dataId only when it succeeded.
        /// </summary>
        internal ErrorC RegisterData(string path, TypeInfoC typeInfo, out int dataId)
        {
            CheckDeviceValid();
            return DeviceFunctions.SkDevice_registerData(_devicePtr, path, typeInfo, out dataId);
        }

        /// <summary>
        /// Also returns ErrorC unchecked; dataPtr is written by the native side, not allocated
        /// here.
        /// </summary>
        internal ErrorC GetData(int dataId, TypeInfoC typeInfo, out IntPtr dataPtr)
        {
            CheckDeviceValid();
            return DeviceFunctions.SkDevice_getData(_devicePtr, dataId, typeInfo, out dataPtr);
        }

        internal bool IsDataAutoUpdated(int dataId)
        {
            CheckDeviceValid();
            bool ret;
            var result = DeviceFunctions.SkDevice_isDataAutoUpdated(_devicePtr, dataId, out ret);
            if ( !result.Success ) throw result.CreateException();
            return ret;
        }

        /// <summary>
        /// Sets the per-id flag that IsDataAutoUpdated reads back.
        /// </summary>
        internal void SetDataAutoUpdated(int dataId, bool autoUpdated)
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_setDataAutoUpdateFlag(_devicePtr, dataId, autoUpdated);
            if ( !result.Success ) throw result.CreateException();
        }

        /// <summary>
        /// Releases an id obtained from RegisterData.
        /// </summary>
        internal void UnregisterData(int dataId)
        {
            CheckDeviceValid();
            var result = DeviceFunctions.SkDevice_unregisterData(_devicePtr, dataId);
            if ( !result.Success ) throw result.CreateException();
        }
    }
}
