// Runs each job of the library once against the native stand-ins in stubs/ and prints what
// comes back.
using System;
using System.IO;
using Iisu;
using Iisu.Data;

class Program
{
    static void Main()
    {
        // The configurator is read from example.toml beside the executable. The same object is
        // passed again to InitializeDevice.
        IContext context = Iisu.Iisu.Context;
        IApplicationConfigurator configurator = Iisu.Iisu.CreateConfigurator(Path.Combine(AppContext.BaseDirectory, "example.toml"));
        using (IHandle handle = context.CreateHandle(configurator))
        {
            Console.WriteLine("Version: " + handle.Version);
            handle.SetConfigString("video/format", "320x240", false);
            string format;
            // Reads back the value written above, so this shows the effect of SetConfigString.
            handle.GetConfigString("video/format", out format);
            Console.WriteLine("Config paths: " + string.Join(", ", handle.GetConfigPathCollection()) + "; video/format = " + format);

            IDevice device = handle.InitializeDevice(configurator);
            Console.WriteLine("Data: " + string.Join(", ", device.GetDataNameCollection(false)));
            Console.WriteLine("Parameters: " + string.Join(", ", device.GetParametersNameCollection()));

            IEventManager events = handle.EventManager;
            Console.WriteLine("Events: " + string.Join(", ", events.GetEventsNameCollection()));
            // Registration checks each delegate against the event's signature and throws when they
            // differ.
            events.RegisterEventListener("DEVICE.Status", new EventDelegates.Device.Status((camera, status) => Console.WriteLine("  event DEVICE.Status: " + camera + " " + status)));
            events.RegisterEventListener("DEVICE.DataFrame", new EventDelegates.Device.DataFrame((camera, frameId) => Console.WriteLine("  event DEVICE.DataFrame: " + camera + " frame " + frameId)));
            events.RegisterEventListener("SYSTEM.Error", new EventDelegates.System.Error((camera, error, isFatal) => Console.WriteLine("  event SYSTEM.Error: " + camera + " " + error.ErrorCode + " \"" + error.Message + "\" fatal " + isFatal)));
            // Kept in a variable so the same instance can be passed to UnregisterEventListener
            // later. It is registered only after Start, so it does not see the failed update
            // below.
            EventDelegates.System.Event onEvent = (camera, eventName, parameters) => Console.WriteLine("  event SYSTEM.Event: " + eventName + " (" + string.Join(", ", parameters) + ")");
            events.RegisterEventListener("SCENE.Moved", new Action<string, int, Vector3>((path, frame, position) => Console.WriteLine("  event SCENE.Moved: " + path + " frame " + frame + " at " + position)));
            events.RegisterEventListener("DEVICE.Message", new Action<string>(text => Console.WriteLine("  event DEVICE.Message: " + text)));

            IParameterHandle<float> speed = device.RegisterParameterHandle<float>("SCENE.Speed");
            IParameterHandle<string> label = device.RegisterParameterHandle<string>("SOURCE.Label");
            IParameterHandle<Vector3> origin = device.RegisterParameterHandle<Vector3>("SCENE.Origin");
            speed.Value = 0.25f;
            label.Value = "lab";
            origin.Value = new Vector3(1, 2, 3);
            Console.WriteLine("Parameters read back: speed " + speed.Value + ", label " + label.Value + ", origin " + origin.Value);

            IDataHandle<int> frameNumber = device.RegisterDataHandle<int>("SOURCE.FrameNumber");
            IDataHandle<string> cameraName = device.RegisterDataHandle<string>("SOURCE.CameraName");
            IDataHandle<Vector3> centroid = device.RegisterDataHandle<Vector3>("SCENE.Centroid");
            IDataHandle<Matrix4> pose = device.RegisterDataHandle<Matrix4>("SCENE.Pose");
            IDataHandle<Color4C> color = device.RegisterDataHandle<Color4C>("SCENE.Color");
            IDataHandle<Vector3[]> corners = device.RegisterDataHandle<Vector3[]>("SCENE.Corners");
            IDataHandle<IImageData> depth = device.RegisterDataHandle<IImageData>("SOURCE.DepthImage");

            // Before Start this returns false and raises SYSTEM.Error, which the listener above
            // prints.
            Console.WriteLine("Update before start: " + device.UpdateFrame(true));
            device.Start();
            events.RegisterEventListener("SYSTEM.Event", onEvent);
            for (int i = 0; i < 2; ++i)
            {
                // Each frame is locked while its values are read and released afterwards. While a
                // frame is locked, UpdateFrame returns false and would not advance the next
                // iteration.
                device.UpdateFrame(true);
                device.LockFrame();
                Console.WriteLine("Frame " + device.FrameId + " (" + device.Status + "): number " + frameNumber.Value + ", camera " + cameraName.Value + ", centroid " + centroid.Value);
                device.ReleaseFrame();
            }
            events.UnregisterEventListener("SYSTEM.Event", onEvent);

            // Read after the loop, so these hold the last updated frame.
            Vector3 c = centroid.Value;
            Vector3[] box = corners.Value;
            Matrix4 m = pose.Value;
            Color4C rgba = color.Value;
            // Scales each byte channel to the range 0 to 1, for example 32 / 255 ≈ 0.125.
            Color4F rgbaF = new Color4F(rgba.R / 255f, rgba.G / 255f, rgba.B / 255f, rgba.A / 255f);
            IImageInfos infos = depth.Value.ImageInfos;
            // Distance from the first to the fourth corner, and the midpoint of those two corners.
            Console.WriteLine("Corners: " + box.Length + ", diagonal " + Vector3.Distance(box[0], box[3]) + ", centre " + (box[0] + box[3]) / 2);
            // The indexer is [row, column], so column 3 of rows 0 to 2 is printed as the
            // translation.
            Console.WriteLine("Pose translation: (" + m[0, 3] + ", " + m[1, 3] + ", " + m[2, 3] + "), distance from origin " + c.GetMagnitude());
            Console.WriteLine("Colour: " + rgba + " = " + rgbaF);
            Console.WriteLine("Depth image: " + infos.Width + "x" + infos.Height + ", " + infos.BytesRaw + " bytes");
            // The casts to int truncate toward zero, so a centroid of (1.9, 2, 3) becomes cell (1,
            // 2, 3).
            Vector2i size = new Vector2i((int)infos.Width, (int)infos.Height);
            Vector3i cell = new Vector3i((int)c.X, (int)c.Y, (int)c.Z);
            Console.WriteLine("As integers: size (" + size.X + ", " + size.Y + "), centroid cell (" + cell.X + ", " + cell.Y + ", " + cell.Z + ")");
            // Copies the upper-left 3×3 block row by row, matching the row-major order in which
            // Matrix3 reads its array.
            Matrix3 rotation = new Matrix3(new float[] { m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2] });
            Console.WriteLine("Rotation part: " + rotation);

            ICommandManager commands = handle.CommandManager;
            Console.WriteLine("Commands: " + string.Join(", ", commands.GetCommandsNameCollection()));
            commands.SendCommand("DEVICE.Notify", "hello from the example");
            // WaitForReturnValue takes the operation's value; it can be taken only once per
            // operation.
            Console.WriteLine("TEXT.Length(\"depth\") = " + commands.SendCommand<int>("TEXT.Length", "depth").WaitForReturnValue());
            Console.WriteLine("MATH.IsEven(7) = " + commands.SendCommand<bool>("MATH.IsEven", 7).WaitForReturnValue());
            Console.WriteLine("TEXT.Upper(\"camera\") = " + commands.SendCommand<string>("TEXT.Upper", "camera").WaitForReturnValue());

            try
            {
                // An unknown data path throws, and the message is printed instead of ending the
                // program.
                device.RegisterDataHandle<int>("SOURCE.Unknown");
            }
            catch (IisuException e)
            {
                Console.WriteLine("Unknown data path: " + e.Message);
            }
            try
            {
                // Reading the expiration date may throw when no licence is found, which is
                // reported the same way.
                Console.WriteLine("Licence expires: " + handle.LicenseExpirationDate);
            }
            catch (FlexNet.LicenseNotFoundException e)
            {
                Console.WriteLine("Licence refused: " + e.Message);
            }

            // The shared handle is disposed on its own; the original handle stays open until the
            // using block ends.
            IHandle shared = handle.ShareHandle();
            Console.WriteLine("Shared handle version: " + shared.Version);
            shared.Dispose();
            // Stops the device once before the handle is disposed; a second Stop would throw.
            device.Stop(true);
        }
    }
}
