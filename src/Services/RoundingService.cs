using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;

namespace Brarovo.Front.Api.MivoZo.Services;

/// <summary>
/// Rounds tips
/// </summary>
internal class RoundingService : IHostedService
{
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    #region IHostedService

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _subscriptions.Add(PluginContext.Operations.RegisterCustomRoundingHandler(Round));

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _subscriptions.Dispose();

        return Task.CompletedTask;
    }
    #endregion
    /// <summary>
    /// Rounds an order sum using custom rounding for efsta
    /// </summary>
    private decimal Round(IOrder order)
    {
        // A negative sum would give a negative remainder below, and none of the switch arms handle
        // that, so such orders are rejected here.
        if (order.ResultSum < 0)
            throw new NotSupportedException(EfstaResources.NegativeOrderSumNotSupported);

        // Rounds to a whole unit first and keeps the difference as the tip; for example 1234.40
        // gives 1234 - 1234.40 = -0.40.
        decimal rawTips = Math.Round(order.ResultSum, 0, MidpointRounding.AwayFromZero) - order.ResultSum;
        // If any payment is not cash, only the whole-unit rounding applies and the nearest-five
        // step is skipped.
        if (order.Payments.Any(p => p.Type.Kind != PaymentTypeKind.Cash))
            return rawTips;

        /// CASH only
        int lastDigit = (int)((order.ResultSum + rawTips) % 10);
        // Moves the whole sum to the nearest 0 or 5. For example, 1233 has last digit 3 and gets
        // +2, giving 1235, while 1238 gets +2, giving 1240. The default arm cannot be reached
        // because the sum is never negative.
        var result = lastDigit switch
        {
            0 or 1 or 2 => -lastDigit,
            3 or 4 or 5 or 6 or 7 => 5 - lastDigit,
            8 or 9 => 10 - lastDigit,
            _ => 0
        };
        // The result is a delta added to ResultSum, not the new total: 1234 ends in 4 and gets +1,
        // so 1234.40 gets -0.40 + 1 = 0.60 and becomes 1235.
        return result + rawTips;
    }
}
