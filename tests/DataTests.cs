/*
 * Checks the data types in isolation: how a Matrix3 indexes its nine floats, and Vector3
 * arithmetic, normalisation and basis generation.
 */
using Iisu.Data;
using Xunit;

namespace Iisu.Tests
{
    public class DataTests
    {
        [Fact]
        public void Matrix3IndexersReadRowMajor()
        {
            Matrix3 m = new Matrix3(new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            Assert.Equal(6f, m[1, 2]);
            // The flat index counts in row-major order, so index 7 is row 2, column 1, which holds
            // 8.
            Assert.Equal(8f, m[7]);
        }

        [Fact]
        public void Vector3ProductsNormalizationAndBasis()
        {
            Assert.Equal(Vector3.ZAxis, Vector3.Cross(Vector3.XAxis, Vector3.YAxis));
            Assert.Equal(32f, Vector3.Dot(new Vector3(1, 2, 3), new Vector3(4, 5, 6)));
            Vector3 v = new Vector3(3, 0, 4);
            // Normalize returns the length before scaling: for (3, 0, 4) that is 5, and the vector
            // becomes (0.6, 0, 0.8).
            Assert.Equal(5f, v.Normalize());
            Assert.Equal(new Vector3(0.6f, 0, 0.8f), v);
            Assert.Throws<System.DivideByZeroException>(() => Vector3.Zero.GetUnit());
            Vector3 u, w;
            // Only orthogonality and a unit w are asserted, so u's length is left unchecked.
            Vector3.GenerateOrthonormalBasis(out u, out w, new Vector3(0, 0, 2));
            Assert.Equal(0f, Vector3.Dot(u, w));
            Assert.Equal(1f, w.GetMagnitude(), 5);
        }
    }
}
