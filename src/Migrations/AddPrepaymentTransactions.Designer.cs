namespace Brarovo.Front.Api.MivoZo.Migrations {

    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    

    [GeneratedCode("EntityFramework.Migrations", "6.5.1")]
    public sealed partial class AddPrepaymentTransactions : IMigrationMetadata
    {

        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPrepaymentTransactions));
        
        string IMigrationMetadata.Id
        {
            get { return "202607241502063_AddPrepaymentTransactions"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
