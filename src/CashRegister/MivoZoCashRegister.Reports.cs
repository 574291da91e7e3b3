/*
 * Produces the end-of-session Z report and the X report through the fiscal service. The Z report
 * registers the cafe session's closure and records an audit with the session's number and opening
 * time. The X report registers a printed custom document for the cashier. Both require a running
 * device and return the current register data.
 */
using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister
    {
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.StartMethod();
            CheckState();

            var session = cafeSession;
            // Without a session from the caller, the register's open session is looked up, and it
            // may still be null.
            if (session is null)
            {
                var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById((Guid)_settings.DeviceId);
                session = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo);
            }

            Transaction trDto = TransactionFactory.CreateCafeSessionClosed();
            var trDtoCompletion = APIService.Register(trDto);
            // Checked before the audit, so a rejected closure records no audit.
            APIService.CheckError(trDtoCompletion.TraC.Result);

            // With no open session the audit is still sent, its number and opening time left blank.
            CachedAPIRequestService.RegisterAudit(AuditEvent.CafeSessionClosed, cashier,
                session?.Number, session?.OpenTime.ToCustomString());

            return GetCashRegisterData();
        }

        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.StartMethod();
            CheckState();

            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);
            // Failures are logged and rethrown unchanged, which keeps their stack trace.
            try
            {
                Transaction trDto = TransactionFactory.PrintCustomDocument(cashier);
                var trDtoCompletion = APIService.Register(trDto);
                APIService.CheckError(trDtoCompletion.TraC.Result);
            }
            catch (Exception exc)
            {
                PluginContext.Log.DebugError("Cannot get X-report markup.", exc);
                throw;
            }

            return GetCashRegisterData();
        }
    }
}
