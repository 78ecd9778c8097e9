namespace Iisu.Data
{
    /// <summary>
    /// Represents a vector of three integers using the format [x, y, z].
    /// </summary>
    /// <seealso cref="Vector2i"/>
    public struct Vector3i
    {
        private int _x;
        private int _y;
        private int _z;

        /// <summary>
        /// Copy constructor; Vector3i is a value type, so assignment already produces an
        /// independent copy.
        /// </summary>
        public Vector3i(Vector3i v1)
        {
            this._x = v1._x;
            this._y = v1._y;
            this._z = v1._z;
        }

        /// <summary>
        /// Components are stored unchecked in the order x, y, z, matching the [x, y, z] format.
        /// </summary>
        public Vector3i(int x, int y, int z)
        {
            this._x = x;
            this._y = y;
            this._z = z;
        }

        /// <summary>
        /// The first value of the <c>Vector3i</c>.
        /// </summary>
        public int X { get { return this._x; } set { this._x = value; } }

        /// <summary>
        /// The second value of the <c>Vector3i</c>.
        /// </summary>
        public int Y { get { return this._y; } set { this._y = value; } }

        /// <summary>
        /// The third value of the <c>Vector3i</c>.
        /// </summary>
        public int Z { get { return this._z; } set { this._z = value; } }
    }
}
