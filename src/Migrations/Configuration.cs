namespace Brarovo.Front.Api.MivoZo.Migrations
{
	using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using DAL;

    /// <summary>
    /// Migration settings for the plugin's own database context.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<PluginDbContext>
    {
		public Configuration()
        {
            // Schema changes are applied only through explicit migration classes such as
            // AddPrepaymentTransactions.
            AutomaticMigrationsEnabled = false;
            // Entity Framework keys the migration history rows by this value, so changing it makes
            // the existing history look like another context's.
            ContextKey = "Brarovo.Front.Api.MivoZo.DAL.PluginDbContext";
        }

        /// <summary>
        /// Runs after every migration to the latest version; it is empty, so no data is seeded.
        /// </summary>
        protected override void Seed(PluginDbContext context)
		{
            //  This method will be called after migrating to the latest version.

            //  You can use the DbSet<T>.AddOrUpdate() helper extension method 
            //  to avoid creating duplicate seed data.
        }
    }
}
