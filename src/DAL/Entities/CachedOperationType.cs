namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    /// <summary>
    /// Kind of operation held in the offline cache for later sending.
    /// </summary>
    public enum CachedOperationType
    {
        /// <summary>
        /// Аудит.
        /// </summary>
        Audit,

        /// <summary>
        /// Настройки.
        /// </summary>
        Configuration
    }
}
