using System.Threading.Tasks;

namespace audit_logs.Services.Interfaces
{
    /// <summary>
    /// This produces independent copies so that the state before a change survives later changes.
    /// </summary>
    public interface IDeepCopyService
    {
        /// <summary>
        /// Attention!! This can be a bit slow if large objects are deep copied!
        /// Make sure this is only used for loggin purposes.
        /// Returns a copy of the source object.
        /// </summary>
        Task<T> DeepCopyAsync<T>(T source);
    }
}
