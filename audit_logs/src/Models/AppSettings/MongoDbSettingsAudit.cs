using System.Security.AccessControl;

namespace audit_logs.Models.AppSettings
{
    /// <summary>
    /// Connection details for the database that stores audit entries.
    /// Connection settings that are bound from the "MongoDbAudit" configuration section.
    /// </summary>
    public class MongoDbSettingsAudit
    {
        public string ConnectionString { get; set; } = null!;
        public string DatabaseName { get; set; } = null!;
    }
}
