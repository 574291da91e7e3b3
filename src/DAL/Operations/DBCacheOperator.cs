/*
 * Queues Audit and Configuration objects as JSON rows in CachedOperations, each tagged with its
 * kind. A consumer can check whether any rows are queued, read the row with the lowest Index, and
 * then delete that row by its Index. Each write is saved as soon as it is made.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations
{
    internal class DBCacheOperator : StorageOperator, IDBCacheOperator
    {
        public void CacheOperation<T>(T operation) where T : class
        {
            // The object is serialized before the type check. An unsupported type is still
            // serialized, the check below then throws, and nothing is added to the context.
            var serializedOperation = operation.SerializeToJson(false);

            // An Audit maps to Audit and a Configuration to Configuration; any other type maps to
            // null, which the ?? turns into NotSupportedException. The is checks use the runtime
            // type, so subclasses also match.
            CachedOperationType operationType =
                operation is Audit
                    ? CachedOperationType.Audit
                    : operation is Configuration
                        ? CachedOperationType.Configuration
                        : (CachedOperationType?) null
                    ?? throw new NotSupportedException($"Type {typeof(T)} is not supported.");

            var cachedOperation = new CachedOperationEntityItem(operationType, serializedOperation);

            Context.CachedOperations.Add(cachedOperation);
            Context.SaveChanges();
        }

        public bool ContainsCachedOperations()
            => Context.CachedOperations.Any();

        public CachedOperationEntityItem GetFirstCachedOperation()
            => Context.CachedOperations.OrderBy(item => item.Index).FirstOrDefault();

        public void RemoveCachedOperation(int index)
        {
            var entityToRemove = Context.CachedOperations.FirstOrDefault(item => item.Index == index);
            // An index that is not found does nothing, so removing the same index twice is
            // harmless.
            if (entityToRemove == null)
                return;

            Context.CachedOperations.Remove(entityToRemove);
            Context.SaveChanges();
        }
    }
}
