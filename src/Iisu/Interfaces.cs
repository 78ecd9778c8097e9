/*
 * Public contracts of the SDK's object model. An IContext creates IHandle instances from a handle
 * configuration or an IApplicationConfigurator, and a handle initializes an IDevice. The device
 * hands out typed IDataHandle and IParameterHandle objects keyed by string paths, and exposes
 * command and event managers. IAttributes, IMetaInfo and IEnumMapper describe those paths,
 * commands and events. IHandle is the only IDisposable among these interfaces.
 */
using System;
using System.Collections.Generic;

namespace Iisu
{
    /// <summary>
    /// Supplies both configuration objects together, so one object can feed the CreateHandle and
    /// InitializeDevice overloads that take a configurator.
    /// </summary>
    public interface IApplicationConfigurator
    {
        IHandleConfiguration GetHandleConfiguration();

        IDeviceConfiguration GetDeviceConfiguration();
    }

    /// <summary>
    /// Bundles one value of each flag enum from Enums.cs; IEquatable lets two attribute sets be
    /// compared with Equals.
    /// </summary>
    public interface IAttributes : IEquatable<IAttributes>
    {
        Accessibility Accessibility
        {
            get;
        }

        Consistence Consistence
        {
            get;
        }

        Lifecycle Lifecycle
        {
            get;
        }

        NodeType NodeType
        {
            get;
        }

        Ownership Ownership
        {
            get;
        }

        Permission Permission
        {
            get;
        }

        Synchronicity Synchronicity
        {
            get;
        }
    }

    public interface ICommandManager
    {
        /// <summary>
        /// The generic overload returns an operation through which a typed result is read. The
        /// non-generic overload returns nothing, so it gives no way to read a result. parameters is
        /// a params array, so arguments can be passed as a plain list.
        /// </summary>
        ICommandManagerOperation<T> SendCommand<T>(string command, params object[] parameters);

        void SendCommand(string command, params object[] parameters);

        List<string> GetCommandsNameCollection();

        IMetaInfo GetMetaInfo(string command);

        IAttributes GetAttributes(string command);
    }

    /// <summary>
    /// Three ways to read a command result: WaitForReturnValue returns it directly, while
    /// IsReturnValueReady and TryGetReturnValue return a bool that a caller can check first.
    /// </summary>
    public interface ICommandManagerOperation<T>
    {
        T WaitForReturnValue();

        bool IsReturnValueReady();

        bool TryGetReturnValue(out T val);
    }

    public interface IContext
    {
        IHandle CreateHandle();

        IHandle CreateHandle(IHandleConfiguration handleConfiguration);

        IHandle CreateHandle(IApplicationConfigurator configurator);

        IApplicationConfigurator CreateConfigurator(string applicationConfigFile);

        IHandleConfiguration CreateHandleConfiguration();

        void FlushLogs();

        void RegisterHandle(IHandle handle);
    }

    /// <summary>
    /// The caller chooses T when calling RegisterDataHandle&lt;T&gt;. Valid is reported separately
    /// from Value, so a reader can check it before using Value.
    /// </summary>
    public interface IDataHandle<T>
    {
        string Path
        {
            get;
        }

        T Value
        {
            get;
        }

        bool Valid
        {
            get;
        }

        bool IsDataAutoupdated
        {
            get;
            set;
        }

        IMetaInfo GetMetaInfo();

        void Unregister();
    }

    public interface IDevice
    {
        ICommandManager CommandManager
        {
            get;
        }

        IEventManager EventManager
        {
            get;
        }

        int FrameId
        {
            get;
        }

        DeviceStatus Status
        {
            get;
        }

        List<string> GetDataNameCollection(bool onlyRegistredData);

        string GetDataType(string path);

        string GetParameterType(string path);

        List<string> GetParametersNameCollection();

        IDataHandle<T> RegisterDataHandle<T>(string path);

        IParameterHandle<T> RegisterParameterHandle<T>(string path);

        IMetaInfo GetMetaInfo(string dataPath);

        IAttributes GetAttributes(string dataPath);

        void Start();

        void Stop(bool waitForStopped);

        bool UpdateFrame(bool waitForNewFrame);

        void ReleaseFrame();

        void LockFrame();
    }

    public interface IDeviceConfiguration
    {
        bool IsAsynchronous
        {
            get;
            set;
        }

        bool StartServer
        {
            get;
            set;
        }

        bool NeedExtraBuffer
        {
            get;
            set;
        }

        string MoviePath
        {
            get;
            set;
        }

        string CameraName
        {
            get;
            set;
        }
    }

    public interface IEnum
    {
        uint Value
        {
            get;
        }

        IEnumMapper EnumMapper
        {
            get;
        }
    }

    /// <summary>
    /// Maps uint ids to names through Mapping and builds IEnum values from either an id or a name.
    /// Each IEnum exposes an EnumMapper, so its Value can be turned back into a name.
    /// </summary>
    public interface IEnumMapper
    {
        IEnum CreateEnum(uint id);

        IEnum CreateEnum(string name);

        Dictionary<uint, string> Mapping
        {
            get;
        }
    }

    public interface IEventManager
    {
        List<string> GetEventsNameCollection();

        void RegisterEventListener(string eventName, Delegate dlg);

        void UnregisterEventListener(string eventName, Delegate dlg);

        IMetaInfo GetMetaInfo(string eventName);

        IAttributes GetAttributes(string eventName);
    }

    /// <summary>
    /// Device access goes through this handle. InitializeDevice has three overloads: default, a
    /// device configuration, or an application configurator. GetDevice and IsDeviceInitialized
    /// cover later access. ShareHandle returns another IHandle, and LicenseExpirationDate is
    /// nullable, so null is a possible value.
    /// </summary>
    public interface IHandle : IDisposable
    {
        IDevice InitializeDevice();

        IntPtr NativePointer
        {
            get;
        }

        IDevice GetDevice();

        IDeviceConfiguration CreateDeviceConfiguration();

        IDevice InitializeDevice(IDeviceConfiguration configurator);

        IDevice InitializeDevice(IApplicationConfigurator configurator);

        string Version
        {
            get;
        }

        DateTime? LicenseExpirationDate
        {
            get;
        }

        ICommandManager CommandManager
        {
            get;
        }

        IEventManager EventManager
        {
            get;
        }

        IList<string> GetConfigPathCollection();

        /// <summary>
        /// GetConfigString returns its result through an out parameter; both it and SetConfigString
        /// address entries by the xpath string.
        /// </summary>
        void GetConfigString(string xpath, out string value);

        void SetConfigString(string xpath, string value, bool updateConfigFile);

        void SaveConfigFile();

        IHandle ShareHandle();

        bool IsDeviceInitialized
        {
            get;
        }
    }

    public interface IHandleConfiguration
    {
        bool IsLocal
        {
            get;
            set;
        }

        string RemoteIP
        {
            get;
            set;
        }

        int RemotePort
        {
            get;
            set;
        }

        string ConfigFileName
        {
            get;
            set;
        }

        string IisuBinDir
        {
            get;
            set;
        }

        string ParamSettingFile
        {
            get;
            set;
        }

        string LayersToLoad
        {
            get;
            set;
        }

        bool LogToStdout
        {
            get;
            set;
        }

        string LogFileName
        {
            get;
            set;
        }
    }

    public interface IImageSizer
    {
        ImageSizerType Type
        {
            get;
        }

        uint GetSize();
    }

    public interface IMetaInfo
    {
        string Description
        {
            get;
        }

        Dictionary<string, object> Attributes
        {
            get;
        }
    }

    /// <summary>
    /// Unlike IDataHandle, Value is settable here; Editable is exposed separately, so a caller can
    /// check it before assigning.
    /// </summary>
    public interface IParameterHandle<T>
    {
        T Value
        {
            get;
            set;
        }

        bool Editable
        {
            get;
        }

        string Path
        {
            get;
        }
    }
}
