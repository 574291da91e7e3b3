/*
 * Turns an order into receipt position lines, builds lines for a prepayment amount, and creates
 * resolution lines for earlier advance lines, numbered from a given starting position.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal interface IPositionLineFactory
    {
        IEnumerable<PositionLine> GetPositionLines(IOrder order);

        List<PositionLine> GetPrepaymentPositionLines(IOrder order, decimal prepaymentAmount);

        List<PositionLine> CreatePrepaymentResolutionLines(IEnumerable<PositionLine> advanceLines, int startingPositionNumber);
    }
}
