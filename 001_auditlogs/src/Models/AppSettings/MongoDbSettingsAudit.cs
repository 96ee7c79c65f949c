namespace audit_logs.Models.AppSettings;
/// <summary>
/// Connection details for the database that stores audit entries.
/// </summary>
public class MongoDbSettingsAudit
{
    public string ConnectionString { get; set; }
    public string DatabaseName { get; set; }
}
