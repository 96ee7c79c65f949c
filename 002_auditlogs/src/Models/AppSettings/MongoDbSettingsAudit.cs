using System.Security.AccessControl;

namespace audit_logs.Models.AppSettings
{
    /// <summary>
    /// Connection settings that are bound from the "MongoDbSettings" configuration section.
    /// </summary>
    public class MongoDbSettingsAudit
    {
        public string ConnectionString { get; set; } = null!;
        public string DatabaseName { get; set; } = null!;
    }
}
