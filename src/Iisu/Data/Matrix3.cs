/*
 * Fixed-size 3×3 float matrix whose nine elements sit in separate fields in row-major order, so
 * the sequential layout places them like nine consecutive floats (36 bytes). Every read and write
 * goes through GetData and SetData, which map a row and a column to one field. This holds for the
 * copy and array constructors, both indexers and ToArray. The public indexers check bounds before
 * delegating, and ToString prints the rows with a fixed en-US number format.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

namespace Iisu.Data
{
    /// <summary>
    /// 3x3 matrix of the framework using float
    /// </summary>
    /// <remarks> refer to the unmanaged doc for more information on the matrices conventions of the framework </remarks>
	[StructLayout(LayoutKind.Sequential)]
	public struct Matrix3
    {
        /// <summary>
        /// Default size of the matrix (3x3 size matrix)
        /// </summary>
        private const int SIZE = 3;
        /// <summary>
        /// Field order is memory order: __11, __12, __13 form row 0, so reordering these fields
        /// changes the marshalled layout. A default matrix is all zeros, not the identity.
        /// </summary>
        private float __11, __12, __13, 
                      __21, __22, __23,
                      __31, __32, __33;

        // COPY
        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="m1">matrix to copy</param>
        public Matrix3(Matrix3 m1) : this()
        {
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++)
                    SetData(i, j, m1.GetData(i, j));
        }

        /// <summary>
        /// Constructor from a float array
        /// the matrix is filled line by line from the given array
        /// </summary>
        /// <param name="content">matrix content to copy, expected length = 9</param>
        /// <exception cref="ArgumentException">if content length is not equal to 9</exception>
        public Matrix3(float[] content) : this()
        {
            // A null array throws NullReferenceException here, before the length check; any length
            // other than 9, shorter or longer, is rejected.
            if (content.Length != SIZE * SIZE)
            {
                throw new ArgumentException(string.Format("content must be a float[{0}]", SIZE*SIZE));
            }
            // k walks the array while i walks rows and j walks columns, so content[0..2] becomes
            // row 0, content[3..5] row 1 and content[6..8] row 2; {1,2,3,4,5,6,7,8,9} puts 6 at
            // [1,2].
            int k = 0;
            for (int i = 0; i < SIZE; i++)
                for (int j = 0; j < SIZE; j++)
                    SetData(i, j, content[k++]);
        }

        /// <summary>
        /// Indexer using the coordinates [x, y]
        /// </summary>
        /// <param name="x">line</param>
        /// <param name="y">column</param>
        /// <returns>element at specified coordinates</returns>
        /// <exception cref="ArgumentOutOfRangeException">if x or y is out of bound (x and y must be at least 0 and less than 3)</exception>
        public float this[int x, int y]
        {
            get 
            {
                // x is the row and y the column, each 0, 1 or 2; this check is what keeps the
                // throw in GetData unreachable.
                if (x < 0 || x >= SIZE || y < 0 || y >= SIZE)
                    throw new ArgumentOutOfRangeException();
                return GetData(x, y);
            }
            set
            {
                // The check matters for writes, because SetData ignores an out-of-range position
                // without raising anything.
                if (x < 0 || x >= SIZE || y < 0 || y >= SIZE)
                    throw new ArgumentOutOfRangeException();
                SetData(x, y, value);
            }
        }

        /// <summary>
        /// indexer using the coordinate [index] (O->8)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">if index is out of bound (0-8)</exception>
        public float this[int index]
        {
            get
            {
               if (index < 0 || index >= SIZE * SIZE )
                   throw new ArgumentOutOfRangeException();
                // The row is index divided by 3 and the column is the remainder: index 5 gives row
                // 1, column 2 (__23), and index 7 gives row 2, column 1 (__32).
                int  x = index/SIZE;
                int  y = index%SIZE;
                return GetData(x,y);                
            }
            set
            {
               if (index < 0 || index >= SIZE * SIZE )
                   throw new ArgumentOutOfRangeException();
                int  x = index/SIZE;
                int  y = index%SIZE;
                SetData(x,y,value);                
            }
        }

        /// <summary>
        /// Returns a string that represents this instance.
        ///
        /// The output is a grid of numbers representing the matrix principal:
        /// aa bb cc
        /// dd ee ff
        /// gg hh ii
        ///
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // A fixed en-US culture keeps the decimal separator a dot whatever the thread culture,
            // so 0.5 prints as 0.5 and not 0,5.
            CultureInfo culture = new CultureInfo("en-US", false);

            StringBuilder builder = new StringBuilder();
            // Each element is followed by a space and each row by a newline, so every printed line
            // ends with a trailing space.
            for (int i = 0; i < SIZE; i++)
            {
                for (int j = 0; j < SIZE; j++)
                {
                    builder.Append(string.Format(culture, "{0} ", GetData(i, j)));
                }
                builder.Append("\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts the matrix into a float array
        /// the float array is filled line by line from the given array
        /// </summary>
        /// <returns>an array representing the matrix</returns>
        public float[] ToArray()
        {
            float[] arr = new float[SIZE*SIZE];
            // Uses the flat indexer, so the array comes out row-major and can be passed back to
            // the float[] constructor to rebuild the same matrix.
            for (int i = 0; i < SIZE*SIZE; i++)
            {
                arr[i] = this[i];
            }
            return arr;
        }

        /// <summary>
        /// The outer switch picks the row and the inner switch picks the column.
        /// </summary>
        private float GetData(int x, int y)
        {
            switch (x)
            {
                case 0:
                    switch (y)
                    {
                        case 0:
                            return __11;
                        case 1:
                            return __12;
                        case 2:
                            return __13;
                    }
                    break;
                case 1:
                    switch (y)
                    {
                        case 0:
                            return __21;
                        case 1:
                            return __22;
                        case 2:
                            return __23;
                    }
                    break;
                case 2:
                    switch (y)
                    {
                        case 0:
                            return __31;
                        case 1:
                            return __32;
                        case 2:
                            return __33;
                    }
                    break;                
            }
            throw new ArgumentOutOfRangeException("internal error in Matrix4, internal matrix index is out of bound");
        }

        /// <summary>
        /// Write counterpart of GetData with the same mapping; a position outside 0..2 leaves every
        /// field unchanged.
        /// </summary>
        private void SetData(int x, int y, float val)
        {
            switch (x)
            {
                case 0:
                    switch (y)
                    {
                        case 0:
                            __11 = val;
                            return;
                        case 1:
                            __12 = val;
                            return;
                        case 2:
                            __13 = val;
                            return;                       
                    }
                    break;
                case 1:
                    switch (y)
                    {
                        case 0:
                            __21 = val;
                            return;
                        case 1:
                            __22 = val;
                            return;
                        case 2:
                            __23 = val;
                            return;   
                    }
                    break;
                case 2:
                    switch (y)
                    {
                        case 0:
                            __31 = val;
                            return;
                        case 1:
                            __32 = val;
                            return;
                        case 2:
                            __33 = val;
                            return;
                    }
                    break;
            }
        }
    }
}
