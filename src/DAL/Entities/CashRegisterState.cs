/*
 * Stores money figures for a session as one row keyed by the session number: a cash amount and a
 * total income amount.
 */
using System.ComponentModel.DataAnnotations;

namespace Brarovo.Front.Api.MivoZo.DAL.Entities
{
    internal class CashRegisterState
    {
        public CashRegisterState()
        {
        }

        [Key]
        public int Session { get; set; }

        [Required]
        public decimal Cache { get; set; }

        [Required]
        public decimal TotalIncome { get; set; }
    }
}
