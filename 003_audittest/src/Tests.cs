using NUnit.Framework;

namespace audit_test
{
    /// <summary>
    /// NUnit fixture whose single test passes unconditionally via Assert.Pass.
    /// </summary>
    public class Tests
    {
        [SetUp]
        public void Setup()
        {
        }

        [Test]
        public void Test1()
        {
            Assert.Pass();
        }
    }
}
