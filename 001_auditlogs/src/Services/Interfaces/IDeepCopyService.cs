namespace audit_logs.Services.Interfaces;
public interface IDeepCopyService
{
    /// <summary>
    /// Returns a copy of the source object.
    /// </summary>
    Task<T> DeepCopyAsync<T>(T source);
}
