/*
 * Entity Framework 6 context over a SQL Server Compact file, kept in a folder named after this
 * assembly under the host's data-storage directory. The connection string is rebuilt from the
 * combined path on every construction. The constructor registers a migrate-to-latest initializer
 * and creates the database when it does not exist. DBContextConfig, attached through the
 * attribute, registers the SQL CE 4.0 provider services that EF needs to open the file.
 */
using System.Data.Entity;
using System.Data.Entity.SqlServerCompact;
using System.IO;
using System.Reflection;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.Migrations;

namespace Brarovo.Front.Api.MivoZo.DAL
{
    [DbConfigurationType(typeof(DBContextConfig))]
    internal class PluginDbContext : DbContext
    {
        /// <summary>
        /// Max Database Size is in megabytes, and the Default Lock Timeout of 300000 is in
        /// milliseconds, which is five minutes.
        /// </summary>
        private const string ConnectionStringFormat = "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private static string ConnectionString => string.Format(ConnectionStringFormat, DatabaseFileFullPath);
        private static string _storageFolderPath;
        
        private static string DatabaseFileFullPath => Path.Combine(StorageFolderPath, DbFileName);

        private static string StorageFolderPath
        {
            get
            {
                // The folder path is computed once and cached. CreateDirectory runs on every
                // access and does nothing when the folder exists, so a deleted folder is recreated
                // before its path is used.
                if (string.IsNullOrEmpty(_storageFolderPath))
                    _storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
                Directory.CreateDirectory(_storageFolderPath);
                return _storageFolderPath;
            }
        }

        private static string SubFolderName => typeof(PluginDbContext).Assembly.GetName().Name;

        /// <summary>
        /// This is the same assembly as in SubFolderName, so an assembly named X gives a file X.sdf
        /// inside a folder X.
        /// </summary>
        private static string DbFileName => Assembly.GetExecutingAssembly().GetName().Name + ".sdf";

        private static string RootFolderName => PluginContext.Integration.GetDataStorageDirectoryPath();
        public DbSet<PaymentTransactionEntityItem> PaymentTransactions { get; set; }
        public DbSet<CachedOperationEntityItem> CachedOperations { get; set; }
        public DbSet<BillTransactionEntitiyItem> BillOperations { get; set; }
        public DbSet<CashRegisterState> CashRegisterStates { get; set; }
        public DbSet<PrepaymentTransactionEntityItem> PrepaymentTransactions { get; set; }

        public PluginDbContext() : base(ConnectionString)
        {
            // SetInitializer applies to the context type as a whole, not to this instance, and it
            // is set again on each construction.
            Database.SetInitializer<PluginDbContext>( new MigrateDatabaseToLatestVersion<PluginDbContext, Configuration>());
            Database.CreateIfNotExists();
        }
    }

    internal class DBContextConfig : DbConfiguration
    {
        public DBContextConfig()
        {
            SetProviderServices("System.Data.SqlServerCe.4.0",  SqlCeProviderServices.Instance);
        }
    }
}
