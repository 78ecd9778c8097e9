using System;
using System.IO;
using Xunit;

// The event signatures load once per process and the native stand-in is not thread safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Iisu.Tests
{
    /// <summary>A handle made from a .toml configurator, as the program joins it, with its device.</summary>
    public sealed class Session : IDisposable
    {
        public readonly string Directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly IApplicationConfigurator Configurator;
        public readonly IHandle Handle;
        public readonly IDevice Device;

        public Session(string toml = "[handle]\nConfigFileName = \"{0}\"\n[device]\nCameraName = \"cam\"\n")
        {
            System.IO.Directory.CreateDirectory(Directory);
            string file = Path.Combine(Directory, "app.toml");
            File.WriteAllText(file, toml.Replace("{0}", Path.Combine(Directory, "config.txt")));
            Configurator = Iisu.CreateConfigurator(file);
            Handle = Iisu.Context.CreateHandle(Configurator);
            Device = Handle.InitializeDevice(Configurator);
        }

        public void Dispose()
        {
            Handle.Dispose();
            System.IO.Directory.Delete(Directory, true);
        }
    }
}
