/*
 * Tracks cash and total income for each numbered session in CashRegisterStates. Reading a session
 * that has no row creates and saves one, carrying over the cash of the highest-numbered stored
 * session; total income is not carried over. CreateOrUpdateCashRegisterState always goes through
 * GetCashRegisterState, so a missing session is seeded before the deltas are added.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations
{
    internal class CashRegisterStateOperator : StorageOperator, ICashRegisterStateOperator, IDisposable
    {
        public CashRegisterState GetCashRegisterState(int sessionNumber)
        {
            var result = Context.CashRegisterStates.FirstOrDefault(x => x.Session == sessionNumber);

            if (result == null)
            {
                // On an empty table this is an unsaved fallback with zero cash, so the first
                // session starts with zero cash.
                var lastState = GetLastCashRegisterState();
                result = new CashRegisterState
                         {
                             Session = sessionNumber,
                             Cache = lastState?.Cache ?? decimal.Zero
                         };
                Context.CashRegisterStates.Add(result);
                Context.SaveChanges();
            }

            return result;
        }

        public CashRegisterState GetLastCashRegisterState()
        {
            // The highest Session value wins; with rows for sessions 3 and 7, session 7 is
            // returned.
            var result = Context.CashRegisterStates.OrderByDescending(s => s.Session).FirstOrDefault();
            if (result == null)
            {
                // The fallback is never added to the context, so it is never saved.
                result = new CashRegisterState();
                result.Cache = decimal.Zero;
                result.TotalIncome = decimal.Zero;
            }
            return result;
        }

        public CashRegisterState CreateOrUpdateCashRegisterState(int sessionNumber, decimal deltaCash, decimal deltaTotalIncome)
        {
            var result = GetCashRegisterState(sessionNumber);
            // The deltas are added to the stored values. For example, a stored Cache of 100 with
            // deltaCash -30 becomes 70.
            result.Cache += deltaCash;
            result.TotalIncome += deltaTotalIncome;
            Context.SaveChanges();
            return result;
        }
    }
}
