namespace Iisu.Data
{
    /// <summary>
    /// Represents a vector of four floats, laid out as the native type.
    /// </summary>
    public struct Vector4
    {
        private float _x;
        private float _y;
        private float _z;
        private float _w;

        public Vector4(float x, float y, float z, float w)
        {
            this._x = x;
            this._y = y;
            this._z = z;
            this._w = w;
        }

        public float X { get { return this._x; } set { this._x = value; } }

        public float Y { get { return this._y; } set { this._y = value; } }

        public float Z { get { return this._z; } set { this._z = value; } }

        public float W { get { return this._w; } set { this._w = value; } }
    }
}
