using audit_logs.Services.Interfaces;

namespace audit_logs.Services
{
    public class DeepCopyService: IDeepCopyService
    {
        public async Task<T> DeepCopyAsync<T>(T source)
        {
            return await Task.Run(() =>
            {
                if (source == null)
                    throw new ArgumentNullException(nameof(source), "The source object cannot be null.");

                // Shallow copy only, as in the service; nested objects are shared with the source.
                var copyField = typeof(T).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                return (T)copyField.Invoke(source, null);

            });
        }
    }
}
