/*
 * Application configurator read from a .toml file. The [handle] table fills an
 * IHandleConfiguration and the [device] table an IDeviceConfiguration, key by key under the
 * interfaces' property names; keys left out keep the defaults of HandleConfigurationImpl and
 * DeviceConfigurationImpl. ConfiguratorPtr is the native block the SDK's "FromConfig" calls take:
 * the marshalled handle configuration followed by the marshalled device configuration.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Tomlyn;
using Tomlyn.Model;

namespace Iisu.PInvoke
{
    internal class ConfiguratorImpl : IApplicationConfigurator
    {
        private readonly HandleConfigurationImpl _handleConfiguration = new HandleConfigurationImpl();
        private readonly DeviceConfigurationImpl _deviceConfiguration = new DeviceConfigurationImpl();
        private IntPtr _configuratorPtr = IntPtr.Zero;

        public ConfiguratorImpl(string applicationConfigFile)
        {
            if (!File.Exists(applicationConfigFile))
                throw new DotNetIisuException("configuration file not found: " + applicationConfigFile);
            TomlTable root = (TomlTable)TomlSerializer.Deserialize(File.ReadAllText(applicationConfigFile), typeof(TomlTable), (TomlSerializerOptions)null);
            Fill(root, "handle", _handleConfiguration);
            Fill(root, "device", _deviceConfiguration);
        }

        private static void Fill(TomlTable root, string tableName, object target)
        {
            object table;
            if (!root.TryGetValue(tableName, out table) || !(table is TomlTable))
                return;
            foreach (var entry in (TomlTable)table)
            {
                var property = target.GetType().GetProperty(entry.Key);
                if (property == null)
                    throw new DotNetIisuException(string.Format("unknown key '{0}' in [{1}]", entry.Key, tableName));
                property.SetValue(target, Convert.ChangeType(entry.Value, property.PropertyType));
            }
        }

        public IHandleConfiguration GetHandleConfiguration()
        {
            return _handleConfiguration;
        }

        public IDeviceConfiguration GetDeviceConfiguration()
        {
            return _deviceConfiguration;
        }

        internal IntPtr ConfiguratorPtr
        {
            get
            {
                if (_configuratorPtr == IntPtr.Zero)
                {
                    _configuratorPtr = Marshal.AllocHGlobal(2 * IntPtr.Size);
                    Marshal.WriteIntPtr(_configuratorPtr, HandleConfigurationMarshaller.GetInstance(null).MarshalManagedToNative(_handleConfiguration));
                    Marshal.WriteIntPtr(_configuratorPtr, IntPtr.Size, DeviceConfigurationMarshaller.GetInstance(null).MarshalManagedToNative(_deviceConfiguration));
                }
                return _configuratorPtr;
            }
        }
    }
}
