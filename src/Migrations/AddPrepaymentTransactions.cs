/*
 * Creates the PrepaymentTransactionEntityItems table, keyed by an auto-incrementing integer Id,
 * with an order Guid and transaction text of up to 4000 characters; Down drops it again.
 */
namespace Brarovo.Front.Api.MivoZo.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddPrepaymentTransactions : DbMigration {
        public override void Up() {
            CreateTable(
                "dbo.PrepaymentTransactionEntityItems",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderId = c.Guid(nullable: false),
                        TransactionInfo = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Dropping the table loses every stored prepayment transaction row.
        /// </summary>
        public override void Down() {
            DropTable("dbo.PrepaymentTransactionEntityItems");
        }
    }
}
