using System.Runtime.InteropServices;

namespace Iisu.Data
{
    /// <summary>
    /// A vertex with the byte layout given by <see cref="VertexOffset"/>: position, colour and 2D position.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Vertex
    {
        [FieldOffset((int)VertexOffset.Xyz)]
        public Vector3 Xyz;
        [FieldOffset((int)VertexOffset.Rgba)]
        public Color4C Rgba;
        [FieldOffset((int)VertexOffset.Position2D)]
        public Vector2 Position2D;
    }
}
