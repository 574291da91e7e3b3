// Stand-in for SQL Server Compact's EF6 provider (EntityFramework.SqlServerCompact), which is
// neither served nor runnable here. It hands every call on to Effort's in-memory EF6 provider:
// each database file (the Data Source of the SQL CE connection string) gets one in-memory store
// that lives as long as the process.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using Effort.Provider;

namespace System.Data.Entity.SqlServerCompact
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";

        public static SqlCeProviderServices Instance { get; } = new SqlCeProviderServices();

        private static DbProviderServices Effort => EffortProviderServices.Instance;

        private SqlCeProviderServices()
        {
            EffortProviderConfiguration.RegisterProvider();
            AddDependencyResolver(new SingletonDependencyResolver<IDbConnectionFactory>(new InMemoryConnectionFactory()));
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
            => Effort.GetProviderManifest(manifestToken);

        protected override string GetDbProviderManifestToken(DbConnection connection)
            => Effort.GetProviderManifestToken(connection);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
            => Effort.CreateCommandDefinition(providerManifest, commandTree);

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => Effort.DatabaseExists(connection, commandTimeout, storeItemCollection);

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => Effort.CreateDatabase(connection, commandTimeout, storeItemCollection);

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => Effort.DeleteDatabase(connection, commandTimeout, storeItemCollection);

        /// <summary>
        /// Opens the in-memory store named after the Data Source of a SQL CE connection string.
        /// </summary>
        private sealed class InMemoryConnectionFactory : IDbConnectionFactory
        {
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = nameOrConnectionString };
                return global::Effort.DbConnectionFactory.CreatePersistent((string)builder["Data Source"]);
            }
        }
    }
}
