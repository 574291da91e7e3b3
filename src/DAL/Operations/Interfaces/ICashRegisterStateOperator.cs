/*
 * Reads and changes cash register state records by session number, or takes the latest one; since
 * it extends IDisposable, its owner must dispose it.
 */
using System;
using Brarovo.Front.Api.MivoZo.DAL.Entities;

namespace Brarovo.Front.Api.MivoZo.DAL.Operations.Interfaces
{
    internal interface ICashRegisterStateOperator : IDisposable
    {
        CashRegisterState CreateOrUpdateCashRegisterState(int sessionNumber, decimal deltaCash, decimal deltaTotalIncome);
        CashRegisterState GetCashRegisterState(int sessionNumber);
        CashRegisterState GetLastCashRegisterState();
    }
}
