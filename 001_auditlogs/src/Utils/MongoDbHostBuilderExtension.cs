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
    /// Registers the database, the audit repository as a singleton and the camelCase convention
    /// when services are configured.
    /// </summary>
    public static IHostBuilder UseMongo(this IHostBuilder hostBuilder)
    {
            
        hostBuilder.ConfigureServices((hostContext, services) =>
        {
            // Registered as a singleton, so one client and database handle serve the whole app;
            // built when first needed, after the settings are bound.
            services.AddSingleton(provider => GetMongoDB(provider.GetService<IOptions<MongoDbSettingsAudit>>()));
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
