/*
 * Drives a device through a fresh Session per test and checks how frames advance, what the data
 * and parameter handles read, how unknown paths fail, and what meta info and attributes report.
 * Each test disposes its Session, which disposes the handle and deletes the temporary directory.
 */
using Iisu.Data;
using Xunit;

namespace Iisu.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FramesAdvanceOnlyWhileStartedAndUnlocked()
        {
            using (var s = new Session())
            {
                IDevice d = s.Device;
                Assert.Equal(DeviceStatus.Initialized, d.Status);
                // Before Start, updating fails and returns false.
                Assert.False(d.UpdateFrame(true));
                d.Start();
                Assert.True(d.UpdateFrame(true));
                d.LockFrame();
                // While a frame is locked, an update returns false. The following ReleaseFrame is
                // needed before frames advance again.
                Assert.False(d.UpdateFrame(true));
                d.ReleaseFrame();
                Assert.True(d.UpdateFrame(true));
                // Only the two updates that returned true count, so FrameId is 2.
                Assert.Equal(2, d.FrameId);
                Assert.Equal(DeviceStatus.Initialized | DeviceStatus.DataValid | DeviceStatus.Playing, d.Status);
                d.Stop(true);
                // A second Stop throws a native exception, so a device must be stopped exactly
                // once.
                Assert.Throws<NativeIisuException>(() => d.Stop(true));
            }
        }

        [Fact]
        public void DataHandlesReadEachTypeComputedFromParameters()
        {
            using (var s = new Session())
            {
                IDevice d = s.Device;
                // Parameters are written before Start, so the values computed for the first frame
                // already use them.
                d.RegisterParameterHandle<Vector3>("SCENE.Origin").Value = new Vector3(1, 2, 3);
                d.RegisterParameterHandle<float>("SCENE.Speed").Value = 0.5f;
                d.RegisterParameterHandle<string>("SOURCE.Label").Value = "lab";
                var frame = d.RegisterDataHandle<int>("SOURCE.FrameNumber");
                var centroid = d.RegisterDataHandle<Vector3>("SCENE.Centroid");
                var name = d.RegisterDataHandle<string>("SOURCE.CameraName");
                var pose = d.RegisterDataHandle<Matrix4>("SCENE.Pose");
                var color = d.RegisterDataHandle<Color4C>("SCENE.Color");
                var corners = d.RegisterDataHandle<Vector3[]>("SCENE.Corners");
                var image = d.RegisterDataHandle<IImageData>("SOURCE.DepthImage");
                // Before any update, the data handle reads zero.
                Assert.Equal(0, frame.Value);
                d.Start();
                d.UpdateFrame(true);
                d.UpdateFrame(true);
                Assert.Equal(2, frame.Value);
                // The expected x of 2 matches origin x 1 plus speed 0.5 times the two frames; y
                // and z are the origin's.
                Assert.Equal(new Vector3(2, 2, 3), centroid.Value);
                // The label "lab" joined with the camera name "cam" from the Session's [device]
                // table.
                Assert.Equal("lab/cam", name.Value);
                Assert.Equal(2f, pose.Value[0, 3]);
                Assert.Equal(32, color.Value.R);
                Vector3[] box = corners.Value;
                Assert.Equal(new Vector3(1.5f, 1.5f, 3), box[0]);
                Assert.Equal(4, box.Length);
                Assert.Equal(24u, image.Value.ImageInfos.BytesRaw);
                Assert.Equal(1020, System.Runtime.InteropServices.Marshal.ReadInt16(image.Value.Raw));
                IImageData copy = image.Value.Clone();
                IImageInfos smaller = copy.ImageInfos;
                smaller.Width = 2;
                copy.Resize(smaller, false);
                // The clone was resized to width 2, yet after CopyFrom it reports 24 bytes again,
                // so CopyFrom takes on the source's size.
                copy.CopyFrom(image.Value);
                Assert.Equal(24u, copy.ImageInfos.BytesRaw);
                // With true, only the registered handles are listed, in the order they were
                // registered.
                Assert.Equal(new[] { "SOURCE.FrameNumber", "SCENE.Centroid", "SOURCE.CameraName", "SCENE.Pose", "SCENE.Color", "SCENE.Corners", "SOURCE.DepthImage" },
                    d.GetDataNameCollection(true));
            }
        }

        [Fact]
        public void DataHandleKeepsItsValueWhileNotAutoUpdatedAndFailsOnceUnregistered()
        {
            using (var s = new Session())
            {
                var frame = s.Device.RegisterDataHandle<int>("SOURCE.FrameNumber");
                s.Device.Start();
                s.Device.UpdateFrame(true);
                // With auto-update off, the second update leaves the value at the first frame's 1.
                frame.IsDataAutoupdated = false;
                s.Device.UpdateFrame(true);
                Assert.Equal(1, frame.Value);
                frame.Unregister();
                // After Unregister, any use of the handle throws, and the path leaves the list of
                // registered names.
                Assert.Throws<NativeIisuException>(() => frame.IsDataAutoupdated);
                Assert.Empty(s.Device.GetDataNameCollection(true));
            }
        }

        [Fact]
        public void UnknownPathsAreReportedWithTheirErrorCode()
        {
            using (var s = new Session())
            {
                var e = Assert.Throws<NativeIisuException>(() => s.Device.RegisterDataHandle<int>("NO.Such"));
                // The native error code travels on the exception, so callers can tell an invalid
                // path from other failures.
                Assert.Equal(ErrorCodes.InvalidDataPath, e.ErrorCode);
                Assert.Throws<NativeIisuException>(() => s.Device.RegisterParameterHandle<int>("NO.Such"));
            }
        }

        [Fact]
        public void ParameterHandlesKeepWhatIsWritten()
        {
            using (var s = new Session())
            {
                var mirror = s.Device.RegisterParameterHandle<bool>("SOURCE.Mirror");
                var label = s.Device.RegisterParameterHandle<string>("SOURCE.Label");
                var speed = s.Device.RegisterParameterHandle<float>("SCENE.Speed");
                // A bool parameter reads false until it is written.
                Assert.False(mirror.Value);
                mirror.Value = true;
                label.Value = "abc";
                speed.Value = 2.5f;
                Assert.True(mirror.Value);
                Assert.Equal("abc", label.Value);
                Assert.Equal(2.5f, speed.Value);
                // The type is reported as a lower-case name, here "float".
                Assert.Equal("float", s.Device.GetParameterType("SCENE.Speed"));
                Assert.Contains("SOURCE.Mirror", s.Device.GetParametersNameCollection());
            }
        }

        [Fact]
        public void MetaInfoAndAttributesDescribeDataAndParameters()
        {
            using (var s = new Session())
            {
                IMetaInfo meta = s.Device.GetMetaInfo("SCENE.Centroid");
                Assert.Equal("Vector3", meta.Attributes["type"]);
                Assert.Contains("SCENE.Speed", meta.Description);
                // Data such as the centroid is read-only, while parameters such as the speed can
                // be written.
                Assert.Equal(Permission.ReadOnly, s.Device.GetAttributes("SCENE.Centroid").Permission);
                Assert.Equal(Permission.ReadWrite, s.Device.GetAttributes("SCENE.Speed").Permission);
                // An event's meta info gives its signature as text, which is what registration
                // compares delegates against.
                Assert.Equal("void(String)", s.Handle.EventManager.GetMetaInfo("DEVICE.Message").Attributes["type"]);
                Assert.Throws<NativeIisuException>(() => s.Device.GetMetaInfo("NO.Such"));
            }
        }
    }
}
