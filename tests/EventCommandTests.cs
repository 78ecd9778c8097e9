using System;
using System.Collections.Generic;
using Iisu.Data;
using Xunit;

namespace Iisu.Tests
{
    public class EventCommandTests
    {
        [Fact]
        public void ListenersReceiveEventArgumentsUntilUnregistered()
        {
            using (var s = new Session())
            {
                var received = new List<string>();
                Action<int> onFrame = n => received.Add("frame " + n);
                Action<string, int, Vector3> onMoved = (path, n, v) => received.Add(path + " " + n + " " + v.X);
                Action<string, DeviceStatus> onStatus = (camera, status) => received.Add(camera + " " + status);
                Action<string, IEnum> onStatusEnum = (camera, status) => received.Add("enum " + status.Value);
                IEventManager events = s.Handle.EventManager;
                Assert.Contains("SCENE.Moved", events.GetEventsNameCollection());
                events.RegisterEventListener("DEVICE.Frame", onFrame);
                events.RegisterEventListener("SCENE.Moved", onMoved);
                events.RegisterEventListener("DEVICE.StatusChanged", onStatus);
                events.RegisterEventListener("DEVICE.StatusChanged", onStatusEnum);
                s.Device.Start();
                s.Device.UpdateFrame(true);
                events.UnregisterEventListener("DEVICE.Frame", onFrame);
                s.Device.UpdateFrame(true);
                Assert.Equal(new[] { "cam Initialized, Playing", "enum 5", "frame 1", "SCENE.Centroid 1 1", "SCENE.Centroid 2 2" }, received);
            }
        }

        [Fact]
        public void ListenerRegistrationChecksTheEventSignature()
        {
            using (var s = new Session())
            {
                IEventManager events = s.Handle.EventManager;
                Assert.Throws<DotNetIisuException>(() => events.RegisterEventListener("DEVICE.Frame", new Action<int, int>((a, b) => { })));
                Assert.Throws<DotNetIisuException>(() => events.RegisterEventListener("DEVICE.Frame", new Action<string>(a => { })));
                Assert.Throws<DotNetIisuException>(() => events.RegisterEventListener("NO.Such", new Action<int>(a => { })));
                string first = null;
                events.RegisterEventListener("SCENE.Moved", new Action<string>(path => first = path));
                s.Device.Start();
                s.Device.UpdateFrame(true);
                Assert.Equal("SCENE.Centroid", first);
            }
        }

        [Fact]
        public void CommandsReturnValuesComputedFromTheirArguments()
        {
            using (var s = new Session())
            {
                ICommandManager commands = s.Handle.CommandManager;
                Assert.Equal(4, commands.GetCommandsNameCollection().Count);
                ICommandManagerOperation<int> length = commands.SendCommand<int>("TEXT.Length", "depth");
                Assert.True(length.IsReturnValueReady());
                Assert.Equal(5, length.WaitForReturnValue());
                Assert.False(length.IsReturnValueReady());
                Assert.True(commands.SendCommand<bool>("MATH.IsEven", 8).WaitForReturnValue());
                string upper;
                Assert.True(commands.SendCommand<string>("TEXT.Upper", "cam").TryGetReturnValue(out upper));
                Assert.Equal("CAM", upper);
                string message = null;
                s.Handle.EventManager.RegisterEventListener("DEVICE.Message", new Action<string>(text => message = text));
                commands.SendCommand("DEVICE.Notify", "hi");
                Assert.Equal("hi", message);
                Assert.Equal(Accessibility.Public, commands.GetAttributes("TEXT.Upper").Accessibility);
            }
        }

        [Fact]
        public void SendCommandRejectsWrongArgumentsAndReturnTypes()
        {
            using (var s = new Session())
            {
                ICommandManager commands = s.Handle.CommandManager;
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<int>("TEXT.Length"));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<int>("TEXT.Length", 3));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<int>("TEXT.Length", new object[] { null }));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<string>("TEXT.Length", "x"));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand("NO.Such"));
                int value;
                ICommandManagerOperation<int> dropped = commands.SendCommand<int>("TEXT.Length", "x");
                dropped.WaitForReturnValue();
                Assert.False(dropped.TryGetReturnValue(out value));
                Assert.Throws<NativeIisuException>(() => dropped.WaitForReturnValue());
            }
        }
    }
}
