using System;
using System.Globalization;
using System.Text;

namespace Iisu.Data
{
    /// <summary>
    /// 3x3 float matrix
    /// When using 1 dimensional indices, the matrix must be seen as row involved matrix,
    /// that means that given a float[9], [0, 1, 2] would be the first row of the matrix
    /// and [3, 4, 5] its secont one.
    /// </summary>
    public struct Matrix3
    {
        private const int SIZE = 3;

        private float __11, __12, __13;
        private float __21, __22, __23;
        private float __31, __32, __33;

        #region constructor/destructor

        /// <summary>
        /// All fields are zeroed first because a struct constructor must assign every field before
        /// calling an instance method such as SetData.
        /// </summary>
        public Matrix3(Matrix3 m1)
        {
            __11 = __12 = __13 = __21 = __22 = __23 = __31 = __32 = __33 = 0;
            for (int x = 0; x < Matrix3.SIZE; x++)
            {
                for (int y = 0; y < Matrix3.SIZE; y++)
                {
                    SetData(x, y, m1.GetData(x, y));
                }
            }
        }

        /// <summary>
        /// Fills the matrix row by row: content[i] goes to row i / 3, column i % 3, so content[5]
        /// lands in row 1, column 2 (zero-based). The array length must be exactly 9.
        /// </summary>
        public Matrix3(float[] content)
        {
            if (content.Length != Matrix3.SIZE * Matrix3.SIZE)
                throw new ArgumentException(string.Format("content must be a float[{0}]", Matrix3.SIZE * Matrix3.SIZE));
            __11 = __12 = __13 = __21 = __22 = __23 = __31 = __32 = __33 = 0;

            int i = 0;
            for (int x = 0; x < Matrix3.SIZE; x++)
            {
                for (int y = 0; y < Matrix3.SIZE; y++)
                {
                    SetData(x, y, content[i++]);
                }
            }
        }

        #endregion


        #region Indexer

        /// <summary>
        /// x is the row and y is the column, both zero-based in 0..2.
        /// </summary>
        public float this[int x, int y]
        {
            set
            {
                if (x < 0 || x >= Matrix3.SIZE || y < 0 || y >= Matrix3.SIZE)
                    throw new ArgumentOutOfRangeException();

                SetData(x, y, value);
            }
            get
            {
                if (x < 0 || x >= Matrix3.SIZE || y < 0 || y >= Matrix3.SIZE)
                    throw new ArgumentOutOfRangeException();
                return GetData(x, y);
            }
        }

        /// <summary>
        /// Index is a row based index
        /// (ie if index = 3, it will point onto the second row, first column
        ///       or if index = 1, it will point onto the first row, second column)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public float this[int index]
        {
            set
            {
                if (index < 0 || index >= Matrix3.SIZE * Matrix3.SIZE)
                    throw new ArgumentOutOfRangeException();

                // For example, index 7 gives x = 2, y = 1.
                int x = index / Matrix3.SIZE, y = index % Matrix3.SIZE;
                SetData(x, y, value);
            }
            get
            {
                if (index < 0 || index >= Matrix3.SIZE * Matrix3.SIZE)
                    throw new ArgumentOutOfRangeException();

                int x = index / Matrix3.SIZE, y = index % Matrix3.SIZE;
                return GetData(x, y);
            }
        }
        #endregion

        #region Methods

        public override string ToString()
        {
            // en-US keeps '.' as the decimal separator whatever the current culture. Each value is
            // followed by a space and each row ends with "\n".
            CultureInfo provider = new CultureInfo("en-US", false);
            StringBuilder builder = new StringBuilder();
            for (int x = 0; x < Matrix3.SIZE; x++)
            {
                for (int y = 0; y < Matrix3.SIZE; y++)
                {
                    builder.Append(string.Format(provider, "{0} ", GetData(x, y)));
                }
                builder.Append("\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Convert the matrix in array
        /// </summary>
        /// <returns>A floatArray</returns>
        public float[] ToArray()
        {
            float[] array = new float[Matrix3.SIZE * Matrix3.SIZE];
            for (int i = 0; i < Matrix3.SIZE * Matrix3.SIZE; ++i)
            {
                array[i] = this[i];
            }
            return array;
        }

        /// <summary>
        /// Out-of-range pairs throw here. In SetData they change nothing, so the public indexers
        /// range-check before calling either.
        /// </summary>
        private float GetData(int x, int y)
        {
            if (x == 0)
            {
                if (y == 0) return __11;
                else if (y == 1) return __12;
                else if (y == 2) return __13;
            }
            else if (x == 1)
            {
                if (y == 0) return __21;
                else if (y == 1) return __22;
                else if (y == 2) return __23;
            }
            else if (x == 2)
            {
                if (y == 0) return __31;
                else if (y == 1) return __32;
                else if (y == 2) return __33;
            }
            throw new ArgumentOutOfRangeException("internal error in Matrix4, internal matrix index is out of bound");
        }
        private void SetData(int x, int y, float val)
        {
            if (x == 0)
            {
                if (y == 0) { __11 = val; return; }
                else if (y == 1) { __12 = val; return; }
                else if (y == 2) { __13 = val; return; }
            }
            else if (x == 1)
            {
                if (y == 0) { __21 = val; return; }
                else if (y == 1) { __22 = val; return; }
                else if (y == 2) { __23 = val; return; }
            }
            else if (x == 2)
            {
                if (y == 0) { __31 = val; return; }
                else if (y == 1) { __32 = val; return; }
                else if (y == 2) { __33 = val; return; }
            }
        }
        #endregion
    }
}
