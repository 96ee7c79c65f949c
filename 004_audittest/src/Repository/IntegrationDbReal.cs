using MongoDB.Driver;
using NUnit.Framework;

namespace audit_test.Repository
{
    /// <summary>
    /// This second SetUpFixture in the same namespace also runs for every test; its OneTimeSetUp
    /// only builds a client, which does not connect until first use.
    /// </summary>
    [SetUpFixture]
    [Category("Integration")]
    public class IntegrationDbReal
    {
        /// <summary>
        /// The credential parts of the connection string must be filled in before any test actually
        /// uses this Database.
        /// </summary>
        private const string ConnectionString = "mongodb://<username>:<password>@db.example:27017/?authSource=admin";
        private const string DatabaseName = "AuditPeltenoPlanUciPanel";

        public static IMongoClient Client { get; private set; } = null!;
        public static IMongoDatabase Database { get; private set; } = null!;

        [OneTimeSetUp]
        public void InitIntegrationTests()
        {
            Client = new MongoClient(ConnectionString);
            Database = Client.GetDatabase(DatabaseName);
        }

        [OneTimeTearDown]
        public void TeardownIntegrationTests()
        {
            Client = null!;
            Database = null!;
        }
    }
}
