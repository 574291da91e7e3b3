/*
 * Opens the day at the fiscal service when a cafe session opens, and exposes the device's identity
 * and display name. A day already open at the service is logged and accepted. After a successful
 * or tolerated opening, the session's stored pay-in total is reset to zero and the current
 * register data is returned.
 */
using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.MivoZo.Services.EFRServices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    public sealed partial class MivoZoCashRegister : ICashRegister
    {
        /// <summary>
        /// Set once in the constructor and used to find the register info and its cafe session.
        /// </summary>
        public Guid DeviceId { get; }

        public string DeviceName => EfstaResources.CashRegisterName;

        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.StartMethod();
            CheckState();

            // Declared outside the try so the catch can read the completion's error code. When
            // Register itself throws, it stays null and the error is rethrown.
            RootTransactionCompletion trDtoCompletion = null;
            try
            {
                var transaction = TransactionFactory.CreateCafeSessionOpened(cashier);
                trDtoCompletion = APIService.Register(transaction);
                APIService.CheckError(trDtoCompletion.TraC.Result);
            }
            catch (DeviceException)
            {
                // Only a day already open at the service is tolerated; a completion without that
                // error code rethrows the original error.
                if (trDtoCompletion?.TraC?.Result?.ErrorCodeStr == EfstaErrorCode.ErrEkasaClosedDayRequired)
                {
                    PluginContext.Log.DebugWarn("Cash register already has opened day shift");
                }
                else
                {
                    throw;
                }
            }
            ResetSessionPayInAmount();

            return GetCashRegisterData();
        }
    }
}
