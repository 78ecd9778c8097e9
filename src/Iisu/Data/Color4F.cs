namespace Iisu.Data
{
    /// <summary>
    /// Provides a scalar type for storing colors
    /// </summary>
    public struct Color4F
    {
        /// <summary>
        /// Initializes a new instance of the Color4F from another Color4F 
        /// </summary>
        public Color4F(Color4F c1)
        {
            _r = c1._r; 
            _g = c1._g; 
            _b = c1._b; 
            _a = c1._a;
        }

        /// <summary>
        /// Initializes a new instance of the Color4F struct using RGBA values.
        /// </summary>
        public Color4F(float r, float g, float b, float a)
        {
            // Components are stored as given, with no clamping to any range.
            _r = r;
            _g = g;
            _b = b;
            _a = a;
        }

        /// <summary>
        /// Red component.
        /// </summary>
        public float R
        {  
            // Color4F is a value type, so setting a component on a copy, such as one read from a
            // list or a property, changes only that copy.
            get { return _r; }
            set { _r = value; }
        }

        /// <summary>
        /// Green component.
        /// </summary>
        public float G
        {
            get { return _g; }
            set { _g = value; }
        }

        /// <summary>
        /// Blue component.
        /// </summary>
        public float B
        {
            get { return _b; }
            set { _b = value; }
        }

        /// <summary>
        /// Alpha component.
        /// </summary>
        public float A
        {
            get { return _a; }
            set { _a = value; }
        }

        /// <summary>
        /// Set Color4F with red, green, blue and alpha components.
        /// </summary>
        public void Set(float r, float g, float b, float a) { _r=r;_g=g;_b=b;_a=a; }

        /// <summary>
        /// Returns the string representation of this Color4F.
        /// </summary>
        /// <returns>A string containing 4 value separated by a space : "R G B A"</returns>
        public override string ToString()
        {
            // Culture en-US without user overrides keeps "." as the decimal separator whatever the
            // machine culture; for example, (1, 0.5, 0, 1) gives "1 0.5 0 1".
            return string.Format(new System.Globalization.CultureInfo("en-US", false), "{0} {1} {2} {3}", _r, _g, _b, _a);
        }

		private float _r;
		private float _g;
		private float _b;
		private float _a;

    }

}
