using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using Iisu.PInvoke;
using Iisu.PInvoke.Interop;
using Iisu.Data;
using FlexNet;
using Microsoft.Win32;

namespace Iisu
{
    /// <summary>
    /// Defines a set of methods and properties that allow for creating the <c>IContext</c> global Iisu entry point,
    /// retrieving an <c>IDevice</c> using an existing device handle,
    /// and creating an <c>IApplicationConfigurator</c> for a particular .toml input configuration file.
    /// </summary>
    /// <example>
    /// At the start of the application:
    /// <code>
    /// // singleton instance
    /// IContext ctx = Iisu.Context;
    /// </code>
    /// The creation of an Iisu device has the following syntax:
    /// <code>
    /// // creation of an Iisu grabber
    /// // a a new cluster is created so certain settings can be passed to the grabber
    /// // a new grabber is created
    /// IDevice device = ctx.createDevice("Framegrabber");
    /// </code>
    /// </example>
    /// <seealso cref="IContext"/>
    /// <seealso cref="IDevice"/>
    /// <seealso cref="IApplicationConfigurator"/>
    public static class Iisu
    {
        /// <summary>
        /// Created lazily by the synchronized Context getter and kept for the lifetime of the
        /// process.
        /// </summary>
        private static IContext _ctx;

        /// <summary>
        /// Module handle of iisuSDK.dll, loaded once in FixPath; it is stored but never freed here.
        /// </summary>
        private static IntPtr _sdkdllHandler;

        /// <summary>
        /// Runs FixPath before any member of Iisu is used, so the native library directory is on
        /// PATH before any iisuSDK.dll entry point is called.
        /// </summary>
        static Iisu()
        {
            FixPath();
        }

        /// <summary>
        /// The global iisu <c>IContext</c> entry point/instance.
        /// </summary>
        public static IContext Context
        {
            // Synchronized makes the check and the assignment one step, so concurrent first
            // callers all get the same ContextImpl instead of each creating one.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ctx ?? (_ctx = new ContextImpl()); }
        }

        /// <summary>
        /// Creates an <c>IDevice</c> from a native device handle. When using this method the application is responsible for
        /// handling the pointer disposal and the closing of the device. It is generally recommended to let the core
        /// system handle these items and not create a device from a native pointer except for special scenarios.
        /// </summary>
        /// <param name="devicePtr">A native device handle (pointer).</param>
        /// <returns>An <c>IDevice</c> that was created from a native device handle.</returns>
        /// <example>
        /// <code>
        /// // Convert native device pointer to Iisu device.
        /// // Native Operations:
        /// //   void* device = iisu::Context::createDevice("Framegrabber"); 
        /// IDevice grabber = Iisu.DeviceFromNativePointer(device); 
        /// </code>
        /// </example>
        public static IDevice DeviceFromNativePointer(IntPtr devicePtr)
        {
            // The wrapper takes the pointer as is; the caller keeps ownership of disposal and
            // closing, as the summary states.
            return new DeviceImpl(devicePtr);
        }

        /// <summary>
        /// Creates an <c>IApplicationConfigurator</c> for a particular .toml input configuration file. When using an
        /// .toml file that contains device, filter, watershed, post-processing, and/or set up and initialize
        /// settings then these values can be retrieved here. This allows you to override your runtime
        /// application to use .toml settings.
        /// </summary>
        /// <param name="applicationConfigFile">An .toml file that binds a device, filter, watershed, post-processing, and an application.</param>
        /// <returns>An <c>IApplicationConfigurator</c> for a particular .toml input configuration file.</returns>
        /// <example>
        /// <code>
        /// // create an application configurator using the input configuration file
        /// IApplicationConfigurator appConfiguredator = Iisu.CreateConfigurator("MyConfiguration.toml");
        /// </code>
        /// </example>
        public static IApplicationConfigurator CreateConfigurator(string applicationConfigFile)
        {
            // The configuration file path is passed through without checking that it exists or
            // ends in .toml.
            return new ConfiguratorImpl(applicationConfigFile);
        }

        #region Library utils

        /// <summary>
        /// Prepends the iisu bin directory to PATH and, on Windows, preloads iisuSDK.dll so later
        /// DllImport calls resolve to that copy.
        /// </summary>
        private static void FixPath()
        {
            // May be null when neither the environment variable nor any registry key yields a
            // directory.
            string binDir = GetIisuBinDir();

            // Windows separates PATH entries with ';' and other platforms with ':'.
            string pathSeparator = (Environment.OSVersion.Platform == PlatformID.Win32NT) ? ";" : ":";

            string path = Environment.GetEnvironmentVariable("PATH");
            // The match is exact, so entries differing in case or trailing separator count as
            // different and the directory is added again.
            var pathEntries = new List<string>(path.Split(new string[] { pathSeparator }, StringSplitOptions.None));

            // Prepending puts the SDK directory ahead of every other entry, so its DLLs win over
            // same-named ones elsewhere. With no SDK directory PATH is left as it is.
            if (binDir != null && !pathEntries.Contains(binDir))
            {
                Environment.SetEnvironmentVariable("PATH", binDir + pathSeparator + path);
            }

            // Bug in the Windows LoadLibrary, it cannot add LOAD_WITH_ALTERED_SEARCH_PATH
            // So we set the current directory before loading the sdk, to allow it to load its dependencies using that path 
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The current directory is process-wide; changing it affects other threads until
                // it is restored.
                String currentDirectory = Environment.CurrentDirectory;
                Environment.CurrentDirectory = binDir ?? currentDirectory;
                // A failed load yields a zero handle and no exception here; the error only appears
                // at the first call into the SDK.
                _sdkdllHandler = IisuFunctions.WindowsFunctions.LoadLibrary("iisuSDK.dll");
                // Restored on the success path only; an exception from LoadLibrary would leave the
                // working directory changed.
                Environment.CurrentDirectory = currentDirectory;
            }
        }

        /// <summary>
        /// Lookup order: IISU_SDK_DIR\bin, then the SDK registry key (native view, then
        /// Wow6432Node), then the RT key in the same order.
        /// </summary>
        internal static string GetIisuBinDir()
        {
            string binDir = Environment.GetEnvironmentVariable("IISU_SDK_DIR");

            if (!String.IsNullOrEmpty(binDir))
            {
                // An empty variable counts as unset, so the registry is consulted instead.
                binDir = Path.Combine(binDir, "bin");
            }
            // The registry exists on Windows only; elsewhere IISU_SDK_DIR is the only source.
            else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Gartemex\iisu SDK", false);
                if (key == null)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Gartemex\iisu SDK", false);
                }

                if (key != null)
                {
                    try
                    {
                        // A missing or non-string Install_Dir value throws; the catch turns that
                        // into null so the RT key is tried next.
                        binDir = Path.Combine((string)key.GetValue("Install_Dir"), "bin");
                    }
                    catch (Exception)
                    {
                        binDir = null;
                    }
                    key.Close();
                }

                // The RT key is read only when the SDK key is absent or has no usable Install_Dir.
                if (binDir == null)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"Software\Gartemex\iisu RT", false);
                    if (key == null)
                    {
                        key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Gartemex\iisu RT", false);
                    }

                    if (key != null)
                    {
                        try
                        {
                            binDir = Path.Combine((string)key.GetValue("Install_Dir"), "bin");
                        }
                        catch (Exception)
                        {
                            binDir = null;
                        }
                        key.Close();
                    }
                }
            }

            // Null when nothing was found; FixPath then leaves PATH and the working directory as
            // they are.
            return binDir;
        }
        #endregion
    }
}
