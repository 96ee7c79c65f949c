using MongoDB.Driver;
using audit_logs.Models.AppSettings;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

namespace audit_logs.Utils
{
    public static class MongoDbHostBuilderExtension
    {
        public static IHostBuilder UseMongo(this IHostBuilder hostBuilder)
        {
            // Registered as a singleton, so one client and database handle serve the whole app.
            hostBuilder.ConfigureServices((ctx, serviceBuilder) => 
                serviceBuilder.AddSingleton(provider => GetMongoDB(provider.GetService<IOptions<MongoDbSettingsAudit>>())));

            return hostBuilder;
        }
        public static IMongoDatabase GetMongoDB(IOptions<MongoDbSettingsAudit> dbSettings)
        {

            // Host is used as the connection string and Database as the database name; the
            // settings must be registered, or Value throws on the null options.
            var mongoClient = new MongoClient(dbSettings.Value.Host);
            var mongoDb = mongoClient.GetDatabase(dbSettings.Value.Database);

            return mongoDb;

        }
        public static void ConfigureMongoDbConventions()
        {
        }
    }
}
