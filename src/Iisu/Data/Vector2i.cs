namespace Iisu.Data
{
    /// <summary>
    /// Represents a vector of two integers using the format [x, y].
    /// </summary>
    /// <seealso cref="Vector3i"/>
    public struct Vector2i
    {
        private int _x;
        private int _y;

        /// <summary>
        /// Copy constructor; because Vector2i is a value type, plain assignment copies it too, so
        /// this only spells the copy out.
        /// </summary>
        public Vector2i(Vector2i v1)
        {
            this._x = v1._x;
            this._y = v1._y;
        }

        /// <summary>
        /// No range check is made; any int, including negative values, is stored as given.
        /// </summary>
        public Vector2i(int x, int y)
        {
            this._x = x;
            this._y = y;
        }

        /// <summary>
        /// The first value of the <c>Vector2i</c>.
        /// </summary>
        public int X { get { return this._x; } set { this._x = value; } }

        /// <summary>
        /// The second value of the <c>Vector2i</c>.
        /// </summary>
        public int Y { get { return this._y; } set { this._y = value; } }
    }
}
