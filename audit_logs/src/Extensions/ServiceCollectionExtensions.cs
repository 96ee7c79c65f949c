/*
 * Registers the audit module with dependency injection: settings bound from the "MongoDbAudit"
 * configuration section, one repository shared for the app's lifetime, and copy and audit services
 * created once per scope.
 */
using audit_logs.Models.AppSettings;
using audit_logs.Repositories;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services;
using audit_logs.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace audit_logs.Extensions;
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAuditServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<MongoDbSettingsAudit>(configuration.GetSection("MongoDbAudit"));
        
        services.AddSingleton<IAuditRecordRepository, AuditRecordRepository>();
        
        services.AddScoped<IDeepCopyService, DeepCopyService>();
        services.AddScoped<IAuditService, AuditService>();
        // The audit service reads the caller's IP address from the current request.
        services.AddHttpContextAccessor();

        // Returning the same collection lets the caller chain further registrations.
        return services;
    }
}
