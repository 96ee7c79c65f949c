using audit_logs.Models.AppSettings;
using audit_logs.Repositories.Implementations;
using audit_logs.Repositories.Implementations.Audit;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services.Implementations;
using audit_logs.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace audit_logs.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddAuditServices(this IServiceCollection services, IConfiguration configuration)
        {
            // This binds the "MongoDbSettings" section, so the host configuration must use that
            // exact section name.
            services.Configure<MongoDbSettingsAudit>(configuration.GetSection("MongoDbSettings"));
            // Scoped lifetime gives each request or scope its own repository and service instance.
            services.AddScoped<IAuditRecordRepository, AuditRecordRepository>();
            services.AddScoped<IAuditService, AuditService>();
            return services;
        }
    }
}
