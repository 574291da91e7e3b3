/*
 * Store of pending operations of any reference type: add one, check whether any exist, read the
 * first, remove by index.
 */
using Brarovo.Front.Api.MivoZo.DAL.Entities;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces
{
    internal interface IDBCacheOperator
    {
        void CacheOperation<T>(T operation) where T : class;
        bool ContainsCachedOperations();
        CachedOperationEntityItem GetFirstCachedOperation();
        void RemoveCachedOperation(int index);
    }
}
