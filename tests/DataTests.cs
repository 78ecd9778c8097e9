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
            Assert.Equal(8f, m[7]);
        }
    }
}
