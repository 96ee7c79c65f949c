using Mongo2Go;
using MongoDB.Driver;
using audit_logs;
using NUnit.Framework;

namespace audit_test.Repository
{

    /// <summary>
    /// Setup fixture for the audit_test.Repository namespace; its one-time setup runs before any
    /// fixture there.
    /// </summary>
    [SetUpFixture]
    [Category("Integration")]
    public class IntegrationDb
    {

        /// <summary>
        /// Static setters are private, so only this class assigns them, and tests read null until
        /// setup fills them.
        /// </summary>
        public static MongoDbRunner Runner { get; private set; }
        public static MongoClient Client { get; private set; }
        public static IMongoDatabase Database { get; private set; }

        public static string DatabaseName { get; private set; }

        [OneTimeSetUp]
        public void InitIntegrationTests()
        {

        }



        /// <summary>
        /// Runs once after every fixture in the namespace has finished.
        /// </summary>
        [OneTimeTearDown]
        public void TeardownIntegrationTests()
        {

        }
    }

}
