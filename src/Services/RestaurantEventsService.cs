/*
 * A hosted service that, on start, gathers several Rx subscriptions into one CompositeDisposable
 * so they can be ended together. It subscribes to restaurant and terminal change feeds from
 * RestaurantInfoManager. It records a logout audit and a logon audit whenever the current user
 * changes. When restaurant or terminal properties change, it reconfigures the API service and then
 * records an audit. StopAsync and Dispose both dispose the composite, which ends every
 * subscription added in StartAsync.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Services.Cfg;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;

namespace Brarovo.Front.Api.MivoZo.Services;
internal class RestaurantEventsService(
    ICachedAPIRequestService apiService,
    IEfstaFactory efstaFactory
) : IHostedService, IDisposable
{
    private readonly ICachedAPIRequestService _apiService = apiService;
    private readonly IEfstaFactory _efstaFactory = efstaFactory;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    private readonly ILog _log = PluginContext.Log;
    #region IHostedService
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _log.StartMethod();
        _subscriptions.Add(RestaurantInfoManager.SubscribeRestaurantChanges());
        _subscriptions.Add(RestaurantInfoManager.SubscribeTerminalChanges());
        // Scan pairs each new user with the one before, starting from (null, null). For users A,
        // then B, then null, it yields (null,A) for a logon of A, then (A,B) for a logout of A and
        // a logon of B, then (B,null) for a logout of B only.
        _subscriptions.Add(PluginContext.Notifications.CurrentUserChanged
            .Scan((PreviousUser: null as IUser, CurrentUser: null as IUser), (users, currentUser) =>
                (users.CurrentUser, currentUser))
            .Subscribe(users =>
            {
                // The Scan state still advances when audits are skipped here, so a skipped user
                // change is never replayed later.
                if (_efstaFactory.CashRegisterInstance is null) return;
                if (users.PreviousUser is not null)
                    _apiService.RegisterAudit(AuditEvent.UserLogout, users.PreviousUser, users.PreviousUser.Name);
                if (users.CurrentUser is not null)
                    _apiService.RegisterAudit(AuditEvent.UserLogon, users.CurrentUser, users.CurrentUser.Name);
            }));
        // Request sending TCP and TaxId changes requires reconfiguration.
        _subscriptions.Add(RestaurantInfoManager.RestaurantPropertiesChanged
            .Select(_ => Unit.Default)
            .Merge(RestaurantInfoManager.TerminalPropertiesChanged
            .Select(_ => Unit.Default))
            .Subscribe(_ =>
            {
                // Each emission of either merged stream runs both calls once, and the
                // configuration is refreshed before the audit is registered.
                _apiService.Configure();
                _apiService.RegisterAudit(AuditEvent.RestaurantPropertiesChanged);
            }));
        _log.FinishMethod();
        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken cancellationToken)
    {
        // CompositeDisposable tolerates repeated disposal, so calling StopAsync and then Dispose
        // is harmless.
        _subscriptions.Dispose();
        return Task.CompletedTask;
    }
    #endregion
    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
