/*
 * Holds a 4x4 float matrix as sixteen separate fields stored row by row, so the field order
 * matches a row-major float[16]. Both indexers check bounds and then go through GetData and
 * SetData, which map a row and column pair onto one named field. The array constructor, ToArray
 * and ToString all walk rows in the outer loop and columns in the inner loop, so an array
 * round-trips through the struct unchanged. Plain assignment already copies all sixteen values, as
 * for any struct.
 */
using System;
using Iisu.PInvoke.Interop;
using System.Globalization;
using System.Text;

namespace Iisu.Data
{
    /// <summary>
    /// Row major matrix4.
    /// </summary>
    public struct Matrix4
    {
        /// <summary>
        /// SIZE is the row and column count; SIZE * SIZE = 16 is the element count used by the flat
        /// indexer, the array constructor and ToArray.
        /// </summary>
        const int SIZE = 4;
        /// <summary>
        /// Field __RC holds row R, column C, counting from 1, so GetData(x, y) reads __(x+1)(y+1);
        /// for example, GetData(2, 0) returns __31.
        /// </summary>
        float __11;
        float __12;
        float __13;
        float __14;

        float __21;
        float __22;
        float __23;
        float __24;

        float __31;
        float __32;
        float __33;
        float __34;

        float __41;
        float __42;
        float __43;
        float __44;

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="m1">Matrix to copy</param>
        public Matrix4(Matrix4 m1)
        {
            // A struct constructor must assign every field before calling an instance method such
            // as SetData, so all sixteen fields are zeroed first and then overwritten by the copy
            // loop.
            __11 = 0;
            __12 = 0;
            __13 = 0;
            __14 = 0;

            __21 = 0;
            __22 = 0;
            __23 = 0;
            __24 = 0;

            __31 = 0;
            __32 = 0;
            __33 = 0;
            __34 = 0;

            __41 = 0;
            __42 = 0;
            __43 = 0;
            __44 = 0;

            // Copies element by element through GetData and SetData; m1 was passed by value, so
            // later changes to the caller's matrix do not reach this one.
            for (int x = 0; x < SIZE; ++x)
            {
                for (int y = 0; y < SIZE; ++y)
                {
                    SetData(x, y, m1.GetData(x, y));
                }
            }
        }

        /// <summary>
        /// Construct a matrix for an array
        /// </summary>
        /// <param name="content">float[16] that will fill this matrix in row-wise order</param>
        public Matrix4(float[] content)
        {
            // Rejects any array whose length is not 16 before touching fields; a null array throws
            // NullReferenceException from the Length access.
            if (content.Length != SIZE * SIZE)
            {
                throw new ArgumentException(String.Format ("content must be a float[{0}]", (SIZE * SIZE)));
            }

            __11 = 0;
            __12 = 0;
            __13 = 0;
            __14 = 0;

            __21 = 0;
            __22 = 0;
            __23 = 0;
            __24 = 0;

            __31 = 0;
            __32 = 0;
            __33 = 0;
            __34 = 0;

            __41 = 0;
            __42 = 0;
            __43 = 0;
            __44 = 0;

            // index advances once per element with y innermost. So content[0..3] fill row 0,
            // content[4..7] fill row 1, and so on, and content[6] lands in __23.
            int index = 0;
            for (int x = 0; x < SIZE; ++x)
            {
                for (int y = 0; y < SIZE; ++y)
                {
                    SetData(x, y, content[index++]);
                }
            }
        }

        /// <summary>Keyword [] index getter and setter for matrix.</summary>
        public float this[int x, int y]
        {
            get
            {
                // Checking both coordinates here means invalid ones throw
                // ArgumentOutOfRangeException before any field is read or written.
                if ((x < 0) || (x >= SIZE) || (y < 0) || (y >= SIZE))
                {
                    throw new ArgumentOutOfRangeException ();
                }
                return GetData(x, y);
            }
            set
            {
                if ((x < 0) || (x >= SIZE) || (y < 0) || (y >= SIZE))
                {
                    throw new ArgumentOutOfRangeException ();
                }
                SetData(x, y, value);
            }
        }

        /// <summary>Keyword [] index getter and setter for matrix.</summary>
        public float this[int index]
        {
            get
            {
                // The flat index runs from 0 to 15 in row-major order.
                if ((index < 0) || (index >= (SIZE * SIZE)))
                {
                    throw new ArgumentOutOfRangeException ();
                }
                // The row is index / 4 and the column is index % 4: index 6 gives row 1, column 2,
                // which is __23, and index 15 gives __44.
                int x = index / SIZE;
                int y = index % SIZE;
                return GetData(x, y);
            }
            set
            {
                if ((index < 0) || (index >= (SIZE * SIZE)))
                {
                    throw new ArgumentOutOfRangeException ();
                }
                int x = index / SIZE;
                int y = index % SIZE;
                SetData(x, y, value);
            }
        }

        /// <summary>
        /// Convert in human readable string
        /// </summary>
        /// <returns>Matrix as string</returns>
        public override String ToString()
        {
            // Formatting with en-US keeps the decimal separator a period whatever the machine's
            // culture. Each value, including the last in a row, is followed by a space, and each
            // row ends with a newline.
            CultureInfo bValue = new CultureInfo("en-US", false);
            StringBuilder str = new StringBuilder ();
            for (int x = 0; x < SIZE; ++x)
            {
                for (int y = 0; y < SIZE; ++y)
                {
                    str.Append(String.Format(bValue, "{0} ", GetData(x, y)));
                }
                str.Append ("\n");
            }

            return str.ToString ();
        }

        /// <summary>
        /// Convert the float[16] this matrix represents
        /// </summary>
        /// <returns>float[16] matrix content</returns>
        public float[] ToArray()
        {
            // Reads through the flat indexer, so element i of the result equals this[i], in the
            // order the array constructor expects.
            float[] val = new float[SIZE * SIZE];
            for (int i = 0; i < (SIZE * SIZE); ++i)
            {
                val[i] = this[i];
            }

            return val;
        }

        /// <summary>
        /// Maps a row and column pair to its field by nested comparisons; any pair outside 0 to 3
        /// falls through to the exception below.
        /// </summary>
        private float GetData(int x, int y)
        {
            if (x == 0)
            {
                if(y == 0)
                {
                    return this.__11;
                }
                if(y == 1)
                {
                    return this.__12;
                }
                if(y == 2)
                {
                    return this.__13;
                }
                if(y == 3)
                {
                    return this.__14;
                }
            }
            else if(x == 1)
            {
                if(y == 0)
                {
                    return this.__21;
                }
                if(y == 1)
                {
                    return this.__22;
                }
                if(y == 2)
                {
                    return this.__23;
                }
                if(y == 3)
                {
                    return this.__24;
                }
            }
            else if (x == 2)
             {
                if(y == 0)
                {
                    return this.__31;
                }
                if(y == 1)
                {
                    return this.__32;
                }
                if(y == 2)
                {
                    return this.__33;
                }
                if(y == 3)
                {
                    return this.__34;
                }
            }
            else if (x == 3)
            {
                if(y == 0)
                {
                    return this.__41;
                }
                if(y == 1)
                {
                    return this.__42;
                }
                if(y == 2)
                {
                    return this.__43;
                }
                if(y == 3)
                {
                    return this.__44;
                }
            }
            // Reached only when x or y is outside 0 to 3.
            throw new ArgumentOutOfRangeException("internal error in Matrix4, internal matrix index is out of bound");
        }

        /// <summary>
        /// Writes val into the field for the row and column pair, using the same mapping as
        /// GetData, and returns as soon as the field is set.
        /// </summary>
        private void SetData(int x, int y, float val)
        {
            if (x == 0)
            {
                if(y== 0)
                {
                    this.__11 = val;
                    return;
                }
                if(y == 1)
                {
                    this.__12 = val;
                    return;
                }
                if(y == 2 )
                {
                    this.__13 = val;
                    return;
                }
                if(y == 3)
                {
                    this.__14 = val;
                    return;
                }
            }
            else if (x == 1)
            {
                if(y == 0)
                {
                    this.__21 = val;
                    return;
                }
                if(y ==  1)
                {
                    this.__22 = val;
                    return;
                }
                if(y == 2)
                {
                    this.__23 = val;
                    return;
                }
                if(y == 3)
                {
                    this.__24 = val;
                    return;
                }
            }
            else if (x == 2)
             {
                if(y == 0)
                {
                    this.__31 = val;
                    return;
                }
                if(y == 1)
                {
                    this.__32 = val;
                    return;
                }
                if(y == 2)
                {
                    this.__33 = val;
                    return;
                }
                if(y == 3)
                {
                    this.__34 = val;
                    return;
                }
            }
            else if (x == 3)
            {
                if(y == 0)
                {
                    this.__41 = val;
                    return;
                }
                if(y == 1)
                {
                    this.__42 = val;
                    return;
                }
                if(y == 2)
                {
                    this.__43 = val;
                    return;
                }
                if(y == 3)
                {
                    this.__44 = val;
                    return;
                }
            }
        }
    }
}
