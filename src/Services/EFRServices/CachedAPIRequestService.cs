/*
 * Sends audits and configurations to the EFR service without letting them overtake operations
 * already cached. Each operation is queued behind a non-empty cache, otherwise sent directly. If
 * the send or its error check throws, it is handed to ICacheService for a delayed resend.
 */
using System;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal class CachedAPIRequestService : ICachedAPIRequestService
    {
        private readonly ICacheService _cacheService;
        private readonly IAuditFactory _auditFactory;
        private readonly IConfigurationFactory _configurationFactory;
        private readonly IEfstaAPIService _apiService;

        public CachedAPIRequestService(
            ICacheService cacheService,
            IAuditFactory auditFactory,
            IConfigurationFactory configurationFactory,
            IEfstaAPIService apiService)
        {
            _cacheService = cacheService;
            _auditFactory = auditFactory;
            _configurationFactory = configurationFactory;
            _apiService = apiService;
        }

        /// <summary>
        /// The audit is built once, before the cache check, so the cached and the direct paths
        /// carry the same audit and description parameters.
        /// </summary>
        public void RegisterAudit(AuditEvent auditEvent, IUser user, params object[] descriptionParams)
        {
            var audit = _auditFactory.CreateAudit(auditEvent, user, descriptionParams);
            // True means the audit is queued behind earlier operations; sending it now would put
            // it ahead of them.
            if (_cacheService.CacheIfNotEmpty(audit))
                return;

            try
            {
                var completion = _apiService.SendAudit(audit);
                _apiService.CheckError(completion.AuditC.Result);
            }
            catch (Exception e)
            {
                PluginContext.Log.DebugError("Couldn't send audit. " + e.GetType().FullName + ": " + e.Message);
                // On an empty cache this queues ConnectionLost, then this audit, and starts the
                // retry timer.
                _cacheService.CacheAndDelayIfEmpty(audit);
            }
        }

        /// <summary>
        /// Builds the configuration from the header the service returns, then follows the same
        /// cache-or-send path as RegisterAudit. Reconfigure's result is checked directly, not
        /// through AuditC.
        /// </summary>
        public void Configure()
        {
            Configuration configuration;
            try
            {
                var header = _apiService.GetCurrentConfiguration();
                //если только перед этим не сохраняли настройки, то конфигурация будет отличаться, нужно сохранить её и снова отправить провайдеру
                configuration = _configurationFactory.CreateConfiguration(header);
            }
            catch (Exception e)
            {
                // Without the service's current configuration none can be built; the caller goes
                // on, and the next change sends the data again.
                PluginContext.Log.DebugError("Couldn't get cfg. " + e.GetType().FullName + ": " + e.Message);
                return;
            }
            if (_cacheService.CacheIfNotEmpty(configuration))
                return;

            try
            {
                var configurationCompletion = _apiService.Reconfigure(configuration);
                _apiService.CheckError(configurationCompletion.Result);
            }
            catch (Exception e)
            {
                PluginContext.Log.DebugError("Couldn't send cfg. " + e.GetType().FullName + ": " + e.Message);
                // Cached configurations are replayed later through Reconfigure, in cache order
                // with the audits.
                _cacheService.CacheAndDelayIfEmpty(configuration);
            }
        }
    }
}
