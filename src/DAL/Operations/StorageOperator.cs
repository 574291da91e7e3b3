/*
 * Gives each operator its own new database context, which Dispose releases, so an operator should
 * be disposed after use.
 */
using System;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations
{
    internal abstract class StorageOperator : IDisposable
    {
        protected PluginDbContext Context { get; }

        protected StorageOperator()
        {
            Context = new PluginDbContext();
        }

        public void Dispose()
        {
            Context.Dispose();
        }
    }
}
