using Newtonsoft.Json;
using audit_logs.Services.Interfaces;
namespace audit_logs.Services;

/// <summary>
/// Deep copy by JSON round-trip; any failure or null result returns default instead of throwing.
/// </summary>
public class DeepCopyService : IDeepCopyService
{

    /// <summary>
    /// It adds a copy, even if it is extremely heavy, 
    /// it is to facilitate database audit logs
    /// </summary>
    public Task<T?> DeepCopyAsync<T>(T source)
    {
        try
        {
            if (source == null) return Task.FromResult(default(T));

            // Members Newtonsoft cannot serialize are lost, and reference cycles throw and return
            // default.
            string json = JsonConvert.SerializeObject(source);

            T? deserializeObject = JsonConvert.DeserializeObject<T>(json);
            return Task.FromResult(deserializeObject);

        }
        catch (Exception)
        {
            return Task.FromResult<T?>(default);
        }
    }
}
