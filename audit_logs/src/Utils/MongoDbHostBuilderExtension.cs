using audit_logs.Repositories.Interfaces;
using audit_logs.Models.AppSettings;
using audit_logs.Repositories;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;
namespace audit_logs.Utils;

public static class MongoDbHostBuilderExtension
{
    /// <summary>
    /// Registers the audit repository as a singleton and the camelCase convention when services are
    /// configured.
    /// The database is registered too, built from the settings when first needed.
    /// </summary>
    public static IHostBuilder UseMongo(this IHostBuilder hostBuilder)
    {
        // Registered as a singleton, so one client and database handle serve the whole app.
        hostBuilder.ConfigureServices((ctx, serviceBuilder) => 
            serviceBuilder.AddSingleton(provider => GetMongoDB(provider.GetService<IOptions<MongoDbSettingsAudit>>())));
            
        hostBuilder.ConfigureServices((hostContext, services) =>
        {
            // Builds a throwaway provider just to read the settings; the value is not used
            // afterwards.
            var dbSettings = services.BuildServiceProvider()
                .GetRequiredService<IOptions<MongoDbSettingsAudit>>();
            services
                .AddSingleton<IAuditRecordRepository, AuditRecordRepository>();

            ConfigureMongoDbConventions();
        });

        
        
        return hostBuilder;
    }


    public static IMongoDatabase GetMongoDB(IOptions<MongoDbSettingsAudit> dbSettings)
    {

        // Each call creates a new MongoClient; callers should keep the returned database rather
        // than call this per request.
        var client = new MongoClient(dbSettings?.Value.ConnectionString);
        return client.GetDatabase(dbSettings?.Value.DatabaseName);
    }

    // Configurar las convenciones de BSON
    public static void ConfigureMongoDbConventions()
    {
        // Convención personalizada
        var conventionPack = new ConventionPack
        {
            new CamelCaseElementNameConvention(), // Nombres de elementos en camelCase

        };

        // Registrar la convención personalizada
        ConventionRegistry.Register("CustomNamingConvention", conventionPack, type => true);
    }
}
