using System;
using System.Text;
using System.Globalization;

namespace Iisu.Data
{
    /// <summary>
    /// Represents a row-major 4x4 float matrix.
    /// </summary>
    public struct Matrix4
    {
        /// <summary>
        /// The cells are sixteen separate fields rather than an array, so the struct holds no
        /// reference and copying it copies every value.
        /// </summary>
        private const int SIZE = 4;

        // cell name
        /*
                  col0  col1   col2   col3
            row0 [ __11  __12  __13   __14  ]
            row1 [ __21  __22  __23   __24  ]
            row2 [ __31  __32  __33   __34  ]
            row3 [ __41  __42  __43   __44  ]
        */

        private float __11;
        private float __12;
        private float __13;
        private float __14;

        private float __21;
        private float __22;
        private float __23;
        private float __24;

        private float __31;
        private float __32;
        private float __33;
        private float __34;

        private float __41;
        private float __42;
        private float __43;
        private float __44;


        #region ...ctors
        /// <summary>
        /// Construct a Matrix4 as a copy of another one.
        /// </summary>
        /// <param name="m1">the Matrix4 to copy</param>
        public Matrix4(Matrix4 m1)
        {
            // A struct constructor must assign every field before calling instance methods, hence
            // the zeroing before SetData.
            __11 = __12 = __13 = __14 =
            __21 = __22 = __23 = __24 =
            __31 = __32 = __33 = __34 =
            __41 = __42 = __43 = __44 = 0;

            for (int y = 0; y < SIZE; ++y)
            {
                for (int x = 0; x < SIZE; ++x)
                {
                    // x and y are passed through in the same order to GetData and SetData, so the
                    // copy is exact whichever axis each names.
                    this.SetData(x, y, m1.GetData(x, y));
                }
            }
        }

        /// <summary>
        /// Construct a Matrix4 from an array of type float[16] (size 16).
        /// </summary>
        /// <param name="content">an array of type float[16] (size 16) containing the initial values for the Matrix4 (row major).</param>
        public Matrix4(float[] content)
        {
            // A null array throws NullReferenceException here, not ArgumentException.
            if (content.Length != 16)
            {
                throw new System.ArgumentException(String.Format("content must be a float[{0}]", 16));
            }

            this.__11 = this.__12 = this.__13 = this.__14 =
            this.__21 = this.__22 = this.__23 = this.__24 =
            this.__31 = this.__32 = this.__33 = this.__34 =
            this.__41 = this.__42 = this.__43 = this.__44 = 0;

            int k = 0;
            for (int y = 0; y < SIZE; ++y)
            {
                for (int x = 0; x < SIZE; ++x)
                {
                    // Fills row by row: content[k] goes to row k / 4, column k % 4, so content[6]
                    // lands in __23.
                    this.SetData(y, x, content[k]);
                    k++;
                }
            }
        }

        #endregion

        #region accessors
        /// <summary>
        /// Access the value of the Matrix4 at row x and column y (both 0-indexed).
        /// </summary>
        /// <param name="x">the row index</param>
        /// <param name="y">the column index</param>
        /// <returns>a float containing the value of the Matrix4 at coords x,y</returns>
        public float this[int x, int y]
        {
            get
            {
                // Both indices are checked here so the private accessors are only reached with
                // values from 0 to 3.
                if ((x < 0) ||
                    (x >= SIZE) ||
                    (y < 0) ||
                    (y >= SIZE))
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                return this.GetData(x, y);
            }
            set
            {
                if ((x < 0) ||
                    (x >= SIZE) ||
                    (y < 0) ||
                    (y >= SIZE))
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                this.SetData(x, y, value);
            }
        }

        /// <summary>
        /// Access the value of the Matrix4 at index i.
        /// The value computed as if it was a float array of size 16:
        ///  0  1  2  3  4  5  6  7  8  9 10 11 12 13 14 15
        /// __11 __12 __13 __14 __21 __22 __23 __24 __31 __32 __33 __34 __41 __42 __43 __44
        /// </summary>
        /// <param name="index">the index</param>
        /// <returns>a float containing the value of the Matrix4 at index i</returns>
        public float this[int index]
        {
            get
            {
                if (index < 0 || index >= 16)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                // index 6 gives row 1, column 2, which is __23, matching the table above.
                int y = (int)(index / 4);
                int x = (int)(index % 4);
                return this.GetData(y, x);
            }
            set
            {
                if (index < 0 || index >= 16)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                int y = (int)(index / 4);
                int x = (int)(index % 4);
                this.SetData(y, x, value);
            }
        }
        #endregion

        #region Public 

        /// <summary>
        /// return a string representation of the matrix, one row per line, in the form :
        /// __11 __12 __13 __14 (then __21 __22 __23 __24 on the next line, and so on)
        /// </summary>
        /// <returns>a string </returns>
        public override string ToString()
        {
            // A fixed en-US culture keeps '.' as the decimal separator whatever the current
            // culture is.
            CultureInfo enUs = new CultureInfo("en-US", false);
            StringBuilder sb = new StringBuilder();
            for (int y = 0; y < SIZE; y++)
            {
                for (int x = 0; x < SIZE; x++)
                {
                    sb.Append(
                        String.Format(enUs, "{0} ", this.GetData(y, x)));
                }
                // Each row ends in a trailing space and then "\n", including the last row.
                sb.Append("\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same row-major order as the float[] constructor, so new Matrix4(m.ToArray()) reproduces
        /// m.
        /// </summary>
        public float[] ToArray()
        {
            float[] result = new float[16];
            for (int i = 0; i < 16; i++)
            {
                result[i] = this[i];
            }
            return result;
        } 
        #endregion

        #region Private API

        /// <summary>
        /// x is the row and y the column; indices outside 0 to 3 reach the throw at the end.
        /// </summary>
        private float GetData(int x, int y)
        {
            if (x == 0)
            {
                if (y == 0)
                {
                    return __11;
                }
                else if (y == 1)
                {
                    return __12;
                }
                else if (y == 2)
                {
                    return __13;
                }
                else if (y == 3)
                {
                    return __14;
                }
            }
            else if (x == 1)
            {
                if (y == 0)
                {
                    return __21;
                }
                else if (y == 1)
                {
                    return __22;
                }
                else if (y == 2)
                {
                    return __23;
                }
                else if (y == 3)
                {
                    return __24;
                }
            }
            else if (x == 2)
            {
                if (y == 0)
                {
                    return __31;
                }
                else if (y == 1)
                {
                    return __32;
                }
                else if (y == 2)
                {
                    return __33;
                }
                else if (y == 3)
                {
                    return __34;
                }
            }
            else if (x == 3)
            {
                if (y == 0)
                {
                    return __41;
                }
                else if (y == 1)
                {
                    return __42;
                }
                else if (y == 2)
                {
                    return __43;
                }
                else if (y == 3)
                {
                    return __44;
                }
            }

            throw new System.ArgumentOutOfRangeException("internal error in Matrix4, internal matrix index is out of bound");
        }

        /// <summary>
        /// Unlike GetData, out-of-range indices are silently ignored here instead of throwing.
        /// </summary>
        private void SetData(int x, int y, float val)
        {
            if (x == 0)
            {
                if (y == 0)
                {
                    this.__11 = val;
                    return;
                }
                else if (y == 1)
                {
                    this.__12 = val;
                    return;
                }
                else if (y == 2)
                {
                    this.__13 = val;
                    return;
                }
                else if (y == 3)
                {
                    this.__14 = val;
                    return;
                }
            }
            else if (x == 1)
            {
                if (y == 0)
                {
                    this.__21 = val;
                    return;
                }
                else if (y == 1)
                {
                    this.__22 = val;
                    return;
                }
                else if (y == 2)
                {
                    this.__23 = val;
                    return;
                }
                else if (y == 3)
                {
                    this.__24 = val;
                    return;
                }
            }
            else if (x == 2)
            {
                if (y == 0)
                {
                    this.__31 = val;
                    return;
                }
                else if (y == 1)
                {
                    this.__32 = val;
                    return;
                }
                else if (y == 2)
                {
                    this.__33 = val;
                    return;
                }
                else if (y == 3)
                {
                    this.__34 = val;
                    return;
                }
            }
            else if (x == 3)
            {
                if (y == 0)
                {
                    this.__41 = val;
                    return;
                }
                else if (y == 1)
                {
                    this.__42 = val;
                    return;
                }
                else if (y == 2)
                {
                    this.__43 = val;
                    return;
                }
                else if (y == 3)
                {
                    this.__44 = val;
                    return;
                }
            }
        }
        #endregion
    }
}
