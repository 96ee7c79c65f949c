using System.Dynamic;
using NUnit.Framework;

namespace audit_test
{
    public class Tests
    {
        [SetUp]
        public void Setup()
        {
        }

        [Test]
        public void Test1()
        {
            // Placeholder test that always passes and checks no service behaviour.
            Assert.Pass();
        }
    }
}
