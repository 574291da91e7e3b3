/*
 * Persists one cached operation as a type tag plus its data string, with an integer key as the
 * row's identity.
 */
using System.ComponentModel.DataAnnotations;

namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    internal sealed class CachedOperationEntityItem
    {
        /// <summary>
        /// The constructors never set Index, so new rows rely on the database to generate it.
        /// </summary>
        [Key]
        public int Index
        {
            get;
            set;
        }

        public CachedOperationType OperationType
        {
            get;
            set;
        }

        public string OperationData
        {
            get;
            set;
        }

        public CachedOperationEntityItem()
        {
        }

        public CachedOperationEntityItem(CachedOperationType operationType, string operationData)
        {
            OperationType = operationType;
            OperationData = operationData;
        }
    }
}
