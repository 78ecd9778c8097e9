namespace Iisu.Data
{
    /// <summary>
    /// Represents a vector of two floats, laid out as the native type.
    /// </summary>
    public struct Vector2
    {
        private float _x;
        private float _y;

        public Vector2(float x, float y)
        {
            this._x = x;
            this._y = y;
        }

        public float X { get { return this._x; } set { this._x = value; } }

        public float Y { get { return this._y; } set { this._y = value; } }
    }
}
