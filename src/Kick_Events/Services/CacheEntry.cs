namespace Kick_Events.Services
{
    /// <summary>
    /// A value kept in local storage with the moment it stops being valid.
    /// </summary>
    public class CacheEntry<T>
    {
        public T Data { get; set; }
        public DateTimeOffset Expiration { get; set; }
    }
}
