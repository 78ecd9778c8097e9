/*
 * Blittable structures shared with native code: a skeleton of 3D joint positions, and the offsets
 * of fields inside a vertex record.
 */
namespace Iisu.Data
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout with 4-byte packing keeps the 21 joints in declared order, so reordering
    /// fields changes which native joint each name reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi, Pack=4)]
    public struct Skeleton
    {
        public Vector3 Pelvis;
        public Vector3 Waist;
        public Vector3 Collar;
        public Vector3 Neck;
        public Vector3 Head;
        public Vector3 RightShoulder;
        public Vector3 RightElbow;
        public Vector3 RightWrist;
        public Vector3 RightHand;
        public Vector3 RightHip;
        public Vector3 RightKnee;
        public Vector3 RightAnkle;
        public Vector3 RightFoot;
        public Vector3 LeftShoulder;
        public Vector3 LeftElbow;
        public Vector3 LeftWrist;
        public Vector3 LeftHand;
        public Vector3 LeftHip;
        public Vector3 LeftKnee;
        public Vector3 LeftAnkle;
        public Vector3 LeftFoot;
    }

    /// <summary>
    /// Offsets from the start of a vertex: Xyz is at 0, Rgba 12 (0x0c) past it, and Position2D 4
    /// further at 16 (0x10).
    /// </summary>
    public enum VertexOffset : ushort { 
        Xyz = 0x0000,
        Rgba = 0x000c,
        Position2D = 0x0010
    }
}
