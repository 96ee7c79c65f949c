using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using Mongo2Go;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using audit_logs.Repositories;
using NUnit.Framework;

namespace audit_test.Repository
{
    /// <summary>
    /// Second setup fixture in the same namespace; NUnit gives no fixed order between it and
    /// IntegrationDb.
    /// It serves a database holding the three records of the JSON file beside the tests.
    /// </summary>
    [SetUpFixture]
    [Category("Integration")]
    public class IntegrationDbReal
    {
        /// <summary>
        /// The server comes from this setting (an environment variable); where it is absent, the
        /// fixture starts its own runner.
        /// </summary>
        private const string ConnectionStringSetting = "AUDIT_TEST_MONGODB";
        private const string DatabaseName = "AuditPeltenoPlanUciPanel";
        private static MongoDbRunner _runner;

        /// <summary>
        /// Typed as IMongoClient, unlike IntegrationDb.Client, so any client implementation can be
        /// assigned.
        /// </summary>
        public static IMongoClient Client { get; private set; }
        public static IMongoDatabase Database { get; private set; }

        [OneTimeSetUp]
        public void InitIntegrationTests()
        {
            var connectionString = new ConfigurationBuilder().AddEnvironmentVariables().Build()[ConnectionStringSetting];
            if (string.IsNullOrEmpty(connectionString))
            {
                _runner = MongoDbRunner.Start();
                connectionString = _runner.ConnectionString;
            }
            Client = new MongoClient(connectionString);
            Database = Client.GetDatabase(DatabaseName);

            // The JSON file's records replace whatever the repository's collection held.
            var collectionName = new AuditRecordRepository(Database).GetCollectionName();
            Database.DropCollection(collectionName);
            var records = BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "Repository", "audit_records.json")));
            Database.GetCollection<BsonDocument>(collectionName).InsertMany(records.Select(r => r.AsBsonDocument));
        }

        [OneTimeTearDown]
        public void TeardownIntegrationTests()
        {
            _runner?.Dispose();
            _runner = null;
            Client = null!;
            Database = null!;
        }
    }
}
