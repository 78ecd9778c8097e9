/*
 * Stores an RGBA colour as four bytes declared in R, G, B, A order, which fixes the packed layout
 * described in the summary. Components are read and written through properties, or all at once
 * through Set. The copy constructor gives the same result as plain struct assignment.
 */
using Iisu.PInvoke.Interop;
using System.Globalization;

namespace Iisu.Data
{
    /// <summary>
    /// Packed struct equivalent to C++'s Color4C = Vector4uc.
    /// </summary>
    public struct Color4C
    {
        byte _r;
        byte _g;
        byte _b;
        byte _a;
        public Color4C(Color4C c1)
        {
            this._r = c1._r;
            this._g = c1._g;
            this._b = c1._b;
            this._a = c1._a;
        }
        public Color4C(byte r, byte g, byte b, byte a)
        {
            this._r = r;
            this._g = g;
            this._b = b;
            this._a = a;
        }

        /// <summary>
        /// R component.
        /// </summary>
        public byte R
        {
            get { return _r; }
            set { _r = value; }
        }
        /// <summary>
        /// G component.
        /// </summary>
        public byte G
        {
            get { return _g; }
            set { _g = value; }
        }
        /// <summary>
        /// B component.
        /// </summary>
        public byte B
        {
            get { return _b; }
            set { _b = value; }
        }
        public byte A
        {
            get { return _a; }
            set { _a = value; }
        }

        /// <summary>
        /// Set color4c.
        /// </summary>
        /// <param name="r">red component</param>
        /// <param name="g">green component</param>
        /// <param name="b">blue component</param>
        /// <param name="a">alpha component</param>
        public void Set(byte r, byte g, byte b, byte a)
        {
            _r = r;
            _g = g;
            _b = b;
            _a = a;
        }

        public override string ToString()
        {
            // en-US formatting gives one fixed layout on every machine: the four components
            // separated by spaces, so opaque red prints as "255 0 0 255".
            CultureInfo bValue = new CultureInfo("en-US", false);
            return string.Format(bValue, "{0} {1} {2} {3}", _r, _g, _b, _a);
        }
    }
}
