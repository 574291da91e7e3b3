namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    /// <summary>
    /// Operations go to the cache either to start it or to keep queue order behind earlier pending
    /// ones.
    /// </summary>
    internal interface ICacheService
    {
        /// <summary>
        /// Сохраняет операцию в кэш, если он пуст.
        /// </summary>
        void CacheAndDelayIfEmpty<T>(T operation) where T : class;

        /// <summary>
        /// Сохраняет операцию в кэш, если он не пуст.
        /// </summary>
        /// <returns>true, если удалось сохранить операцию</returns>
        bool CacheIfNotEmpty<T>(T operation) where T : class;
    }
}
