using System;
using System.IO;
using Iisu.PInvoke;
using Xunit;

namespace Iisu.Tests
{
    /// <summary>
    /// Each test exercises handles, configurators and devices through the public Iisu API and
    /// checks both returned values and the exception type raised on misuse.
    /// </summary>
    public class HandleTests
    {
        [Fact]
        public void ConfiguratorHandleReadsSetsAndSavesConfigStrings()
        {
            using (var s = new Session())
            {
                string value;
                // The ConfigFileName key reports the file the session's handle loaded, expected to
                // be config.txt in the session directory; later steps read that file back.
                s.Handle.GetConfigString("ConfigFileName", out value);
                Assert.Equal(Path.Combine(s.Directory, "config.txt"), value);
                // The file check below expects this call, with true as its last argument, to have
                // written the key and value into the config file.
                s.Handle.SetConfigString("video/format", "320x240", true);
                Assert.Contains("video/format", s.Handle.GetConfigPathCollection());
                Assert.Contains("video/format=320x240", File.ReadAllLines(value));
                Assert.Equal("cam", s.Configurator.GetDeviceConfiguration().CameraName);
                // An unknown key raises NativeIisuException rather than returning an empty value.
                Assert.Throws<NativeIisuException>(() => s.Handle.GetConfigString("no/such", out value));
            }
        }

        [Fact]
        public void HandleFromConfigurationGivesVersionSharesAndChecksDevice()
        {
            IHandleConfiguration config = Iisu.Context.CreateHandleConfiguration();
            // With an empty file name the handle has nowhere to write, so SaveConfigFile below
            // fails with FileWriteFailed.
            config.ConfigFileName = "";
            using (IHandle handle = Iisu.Context.CreateHandle(config))
            {
                Assert.Equal("3.0.0", handle.Version);
                Assert.False(handle.IsDeviceInitialized);
                // Before InitializeDevice, GetDevice throws instead of returning null.
                Assert.Throws<DotNetIisuException>(() => handle.GetDevice());
                var e = Assert.Throws<NativeIisuException>(() => handle.SaveConfigFile());
                Assert.Equal(ErrorCodes.FileWriteFailed, e.ErrorCode);
                IDevice device = handle.InitializeDevice(handle.CreateDeviceConfiguration());
                Assert.Same(device, handle.GetDevice());
                // A second InitializeDevice on the same handle is refused.
                Assert.Throws<DotNetIisuException>(() => handle.InitializeDevice(handle.CreateDeviceConfiguration()));
                // A key set through the shared handle is read back through the original after the
                // share is disposed, so both see one configuration and disposing the share leaves
                // the original usable.
                using (IHandle shared = handle.ShareHandle())
                {
                    shared.SetConfigString("k", "v", false);
                }
                string value;
                handle.GetConfigString("k", out value);
                Assert.Equal("v", value);
            }
        }

        [Fact]
        public void DeviceInitializedWithoutConfigurationUsesTheHandlesConfigurator()
        {
            using (var s = new Session())
            using (IHandle handle = Iisu.Context.CreateHandle(s.Configurator))
            {
                // With no argument the device uses the configurator the handle was built from, so
                // the camera name read below is the session's "cam".
                IDevice device = handle.InitializeDevice();
                var name = device.RegisterDataHandle<string>("SOURCE.CameraName");
                device.Start();
                // The value is read only after Start and one frame update.
                device.UpdateFrame(true);
                Assert.Equal("cam", name.Value);
            }
        }

        [Fact]
        public void DefaultHandleTakesItsBinDirectoryFromTheSdkVariable()
        {
            Assert.NotNull(Iisu.Context);
            Assert.DoesNotContain("", Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator));
            // The variable is cleared in finally so later tests do not see the changed SDK
            // directory.
            Environment.SetEnvironmentVariable("IISU_SDK_DIR", "/opt/sdk");
            try
            {
                using (IHandle handle = Iisu.Context.CreateHandle())
                {
                    string value;
                    handle.GetConfigString("IisuBinDir", out value);
                    // The bin directory is the SDK variable's path joined with "bin".
                    Assert.Equal(Path.Combine("/opt/sdk", "bin"), value);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("IISU_SDK_DIR", null);
            }
        }

        [Fact]
        public void DisposedHandleInvalidatesItsDevice()
        {
            var s = new Session();
            // Disposing the session also invalidates the device it exposes, so starting it
            // afterwards throws the managed DotNetIisuException.
            s.Dispose();
            Assert.Throws<DotNetIisuException>(() => s.Device.Start());
        }

        [Fact]
        public void ConfiguratorRejectsMissingFileAndUnknownKey()
        {
            // A missing file is rejected with DotNetIisuException, the same type as an unknown key
            // in a [handle] section below.
            Assert.Throws<DotNetIisuException>(() => Iisu.CreateConfigurator(Path.Combine(Path.GetTempPath(), "missing.toml")));
            Assert.Throws<DotNetIisuException>(() => new Session("[handle]\nNoSuchKey = 1\n"));
        }

        [Fact]
        public void LicenceIsRefusedByTheStandIn()
        {
            using (var s = new Session())
            {
                // Both reading the licence expiry and a direct check throw
                // LicenseNotFoundException here.
                Assert.Throws<FlexNet.LicenseNotFoundException>(() => s.Handle.LicenseExpirationDate);
                Assert.Throws<FlexNet.LicenseNotFoundException>(() => FlexNet.LicenseUtility.Instance.Check("iisu"));
            }
        }
    }
}
