/*
 * Checks the event manager and the command manager through a Session. Listeners are registered as
 * typed delegates or as plain Action delegates, and each test then drives frames so the events
 * fire. SYSTEM.Error and SYSTEM.Event listeners cover failed calls and the arguments of every
 * other event. Command tests cover the returned operation, whose value can be taken only once, and
 * the managed checks on arguments and return types.
 */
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
                var onFrame = new EventDelegates.Device.DataFrame((camera, id) => received.Add("frame " + camera + " " + id));
                Action<string, int, Vector3> onMoved = (path, n, v) => received.Add(path + " " + n + " " + v.X);
                var onStatus = new EventDelegates.Device.Status((camera, status) => received.Add(camera + " " + status));
                // A second listener on the same event takes the status as an IEnum instead of the
                // typed enum; both are called, in registration order.
                Action<string, IEnum> onStatusEnum = (camera, status) => received.Add("enum " + status.Value);
                IEventManager events = s.Handle.EventManager;
                Assert.Contains("SCENE.Moved", events.GetEventsNameCollection());
                events.RegisterEventListener("DEVICE.DataFrame", onFrame);
                events.RegisterEventListener("SCENE.Moved", onMoved);
                events.RegisterEventListener("DEVICE.Status", onStatus);
                events.RegisterEventListener("DEVICE.Status", onStatusEnum);
                s.Device.Start();
                s.Device.UpdateFrame(true);
                events.UnregisterEventListener("DEVICE.DataFrame", onFrame);
                s.Device.UpdateFrame(true);
                // Trace: frame 1 gives the two status entries, the data frame and the move. Frame
                // 2 comes after onFrame was removed, so only the move is added. The status entries
                // appear only once across the two updates.
                Assert.Equal(new[] { "cam Initialized, Playing", "enum 5", "frame cam 1", "SCENE.Centroid 1 1", "SCENE.Centroid 2 2" }, received);
            }
        }

        [Fact]
        public void SystemEventsCarryFailedCallsAndTheArgumentsOfOtherEvents()
        {
            using (var s = new Session())
            {
                var errors = new List<string>();
                var generic = new List<object[]>();
                IEventManager events = s.Handle.EventManager;
                events.RegisterEventListener("SYSTEM.Error", new EventDelegates.System.Error(
                    (camera, error, isFatal) => errors.Add(camera + " " + error.ErrorCode + " " + error.Message + " " + isFatal)));
                events.RegisterEventListener("SYSTEM.Event", new EventDelegates.System.Event(
                    (camera, eventName, parameters) => generic.Add(new object[] { camera, eventName, parameters })));
                // The failed update is reported through SYSTEM.Error as non-fatal, with
                // InvalidDevice and the message "the device is not started".
                Assert.False(s.Device.UpdateFrame(true));
                Assert.Equal(new[] { "cam InvalidDevice the device is not started False" }, errors);
                s.Device.Start();
                s.Device.UpdateFrame(true);
                // SYSTEM.Event receives every other event, SYSTEM.Error included, with that
                // event's arguments packed into an object array.
                Assert.Equal(new[] { "SYSTEM.Error", "DEVICE.Status", "DEVICE.DataFrame", "SCENE.Moved" }, generic.ConvertAll(g => (string)g[1]));
                var error = (Error)((object[])generic[0][2])[1];
                Assert.Equal(ErrorCodes.InvalidDevice, error.ErrorCode);
                // The frame id arrives boxed as uint 1, so a listener that casts it must use uint.
                Assert.Equal(new object[] { "cam", 1u }, (object[])generic[2][2]);
                Assert.Equal(new object[] { "SCENE.Centroid", 1, new Vector3(1, 0, 0) }, (object[])generic[3][2]);
                // The IEnum value 5 is the status that the typed listener prints as "Initialized,
                // Playing".
                Assert.Equal(5u, ((IEnum)((object[])generic[1][2])[1]).Value);
                Assert.Equal("cam", generic[3][0]);
            }
        }

        [Fact]
        public void ListenerRegistrationChecksTheEventSignature()
        {
            using (var s = new Session())
            {
                IEventManager events = s.Handle.EventManager;
                // Too many parameters, a wrong first parameter type, and an unknown event name are
                // each rejected when registering.
                Assert.Throws<DotNetIisuException>(() => events.RegisterEventListener("DEVICE.DataFrame", new Action<string, uint, int>((a, b, c) => { })));
                Assert.Throws<DotNetIisuException>(() => events.RegisterEventListener("DEVICE.DataFrame", new Action<uint>(a => { })));
                Assert.Throws<DotNetIisuException>(() => events.RegisterEventListener("NO.Such", new Action<int>(a => { })));
                string first = null;
                // A delegate that takes fewer parameters than the event provides is accepted and
                // receives the leading arguments.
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
                // The value is ready as soon as the command returns. Once WaitForReturnValue has
                // taken it, IsReturnValueReady turns false.
                Assert.True(length.IsReturnValueReady());
                Assert.Equal(5, length.WaitForReturnValue());
                Assert.False(length.IsReturnValueReady());
                Assert.True(commands.SendCommand<bool>("MATH.IsEven", 8).WaitForReturnValue());
                string upper;
                Assert.True(commands.SendCommand<string>("TEXT.Upper", "cam").TryGetReturnValue(out upper));
                Assert.Equal("CAM", upper);
                string message = null;
                s.Handle.EventManager.RegisterEventListener("DEVICE.Message", new Action<string>(text => message = text));
                // DEVICE.Notify raises DEVICE.Message with the same text before SendCommand
                // returns, so the assertion needs no waiting.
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
                // A missing argument, a wrong argument type, a null argument, a wrong return type,
                // and an unknown command each throw the managed exception.
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<int>("TEXT.Length"));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<int>("TEXT.Length", 3));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<int>("TEXT.Length", new object[] { null }));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand<string>("TEXT.Length", "x"));
                Assert.Throws<DotNetIisuException>(() => commands.SendCommand("NO.Such"));
                int value;
                ICommandManagerOperation<int> dropped = commands.SendCommand<int>("TEXT.Length", "x");
                // Taking the value consumes it. Afterwards TryGetReturnValue reports false, and
                // another wait throws a native exception.
                dropped.WaitForReturnValue();
                Assert.False(dropped.TryGetReturnValue(out value));
                Assert.Throws<NativeIisuException>(() => dropped.WaitForReturnValue());
            }
        }
    }
}
