using Mongo2Go;
using MongoDB.Driver;
using audit_logs;
using NUnit.Framework;
namespace audit_test.Repository
{

    /// <summary>
    /// Second setup fixture in the same namespace; NUnit gives no fixed order between it and
    /// IntegrationDb.
    /// </summary>
    [SetUpFixture]
    [Category("Integration")]
    public class IntegrationDbReal
    {

        /// <summary>
        /// Typed as IMongoClient, unlike IntegrationDb.Client, so any client implementation can be
        /// assigned.
        /// </summary>
        public static IMongoClient Client { get; private set; }
        public static IMongoDatabase Database { get; private set; }

      
        [OneTimeSetUp]
        public void InitIntegrationTests()
        {
 
        }



        [OneTimeTearDown]
        public void TeardownIntegrationTests()
        {

        }
    }

}
