using MongoDB.Driver;
using Mongo2Go;
using audit_logs.Utils;
using MongoDB.Bson;
using NUnit.Framework;

namespace audit_test.Repository
{
    /// <summary>
    /// As a namespace-level SetUpFixture, it starts one embedded MongoDB for every test in
    /// audit_test.Repository and disposes of it after all of them have run.
    /// Setup fixture for the audit_test.Repository namespace; its one-time setup runs before any
    /// fixture there.
    /// </summary>
    [SetUpFixture]
    [Category("Integration")]
    public class IntegrationDb
    {
        private const int TimeoutInSeconds = 60;
        /// <summary>
        /// Static setters are private, so only this class assigns them, and tests read null until
        /// setup fills them.
        /// </summary>
        public static IMongoDatabase Database { get; private set; } = null!;
        private static MongoDbRunner _runner = null!;
        private static MongoClient _client = null!;

        public static MongoDbRunner Runner => _runner;
        public static MongoClient Client => _client;
        public static string DatabaseName { get; private set; } = "IntegrationTestDb";

        [OneTimeSetUp]
        public void InitIntegrationTests()
        {
            // Wait blocks because OneTimeSetUp here is synchronous, and it must finish before the
            // client is built.
            StartMongoDbRunner().Wait();

            // Conventions have to be registered before any serialization takes place, so this
            // happens before the first client is used.
            MongoDbHostBuilderExtension.ConfigureMongoDbConventions();

            _client = new MongoClient(_runner.ConnectionString);
            Database = _client.GetDatabase(DatabaseName);
        }

        private static async Task StartMongoDbRunner()
        {
            // Start MongoDB using Mongo2Go
            _runner = MongoDbRunner.Start();

            DateTime startTime = DateTime.UtcNow;

            // Mongo2Go may return before the server accepts connections, so it is pinged every 500
            // ms for up to 60 seconds.
            while (DateTime.UtcNow - startTime < TimeSpan.FromSeconds(TimeoutInSeconds))
            {
                try
                {
                    MongoClient testClient = new(_runner.ConnectionString);

                    var adminDb = testClient.GetDatabase("admin");

                    await adminDb.RunCommandAsync((Command<BsonDocument>)"{ping:1}");

                    return;
                }
                catch
                {
                    // Any failure is treated as "not ready yet"; the real error is discarded and
                    // only the timeout below is reported.
                    await Task.Delay(500);
                }
            }

            // The runner is disposed of before throwing so that a server that never answered does
            // not keep its process running.
            _runner?.Dispose();
            throw new TimeoutException("Timeout while starting MongoDB server.");
        }

        /// <summary>
        /// Runs once after every fixture in the namespace has finished.
        /// </summary>
        [OneTimeTearDown]
        public void TeardownIntegrationTests()
        {
            _runner?.Dispose();
            _runner = null;
            _client = null;
            Database = null;
        }



    }
}
