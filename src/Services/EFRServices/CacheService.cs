/*
 * Keeps outgoing audits and configurations in the storage's cache while the EFR service cannot be
 * reached, and replays them in cache order once it answers again. Callers first ask
 * CacheIfNotEmpty, so nothing overtakes entries already queued. When a direct send fails, they
 * call CacheAndDelayIfEmpty, which puts a ConnectionLost audit ahead of the first entry and starts
 * a retry timer. Each retry probes the service and sends ConnectionRestored, then, under syncObj,
 * wraps the replay in SyncStarted and SyncEnded audits, removing each entry only after it is
 * accepted. A failed probe only reschedules; a failure during replay also caches a new
 * ConnectionLost audit.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.MivoZo.DAL;
using Brarovo.Front.Api.MivoZo.DAL.Entities;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Services.TransactionFactory;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal sealed class CacheService : ICacheService, IDisposable
    {
        private readonly IStorage _storage;
        private readonly IAuditFactory _auditFactory;
        private readonly IEfstaAPIService _efstaAPIService;

        /// <summary>
        /// Wait between a failed attempt and the next check, 10 seconds.
        /// </summary>
        private readonly TimeSpan checkPeriod = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Cancelled by Dispose: a cancelled delay never runs its continuation, and a check that is
        /// already queued returns at its first step.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Serializes the emptiness checks, the caching and the whole replay, so no two callers
        /// both see an empty cache and each start a retry chain.
        /// </summary>
        private readonly object syncObj = new object();

        public CacheService(
            IStorage storage,
            IAuditFactory auditFactory,
            IEfstaAPIService efstaAPIService)
        {
            _storage = storage;
            _auditFactory = auditFactory;
            _efstaAPIService = efstaAPIService;

            lock (syncObj)
            {
                // CacheIfNotEmpty only queues and never schedules anything, so operations left in
                // storage at construction need this immediate check to ever be sent.
                if (_storage.ContainsCachedOperations())
                {
                    PluginContext.Log.DebugWarn($"{nameof(CacheService)}. Cached operations list is not empty. Calling {nameof(CheckConnectionAndResendCache)}...");
                    Task.Run(CheckConnectionAndResendCache, cts.Token).RethrowExceptionToMainThread();
                }
            }
        }

        /// <summary>
        /// Returns true after queuing the operation behind the existing entries, which keeps the
        /// send order. Returns false and stores nothing when the cache is empty, and the caller
        /// must then send the operation itself. It relies on the retry started when the first entry
        /// was cached.
        /// </summary>
        public bool CacheIfNotEmpty<T>(T operation)
        where T : class
        {
            lock (syncObj)
            {
                if (_storage.ContainsCachedOperations())
                {
                    PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(CacheIfNotEmpty)}. Cache {operation.GetType().Name} operation.");
                    _storage.CacheOperation(operation);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always caches the operation. Only on an empty cache does it first queue ConnectionLost
        /// and then schedule one retry. Example: with an empty cache, a failed audit A leaves
        /// [ConnectionLost, A] and a check in 10 seconds; a second failure B only adds B.
        /// </summary>
        public void CacheAndDelayIfEmpty<T>(T operation)
        where T : class
        {
            lock (syncObj)
            {
                // Read once, before caching, because after CacheOperation the cache is never empty
                // and both checks need the earlier state.
                var firstCachedOperation = !_storage.ContainsCachedOperations();
                if (firstCachedOperation)
                {
                    CacheConnectionLost();
                }
                PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(CacheAndDelayIfEmpty)}. Cache {operation.GetType().Name} operation.");
                _storage.CacheOperation(operation);
                if (firstCachedOperation)
                {
                    ScheduleResend();
                }
            }
        }

        /// <summary>
        /// Runs outside the lock, on the retry task. ResendCache runs only when both the probe and
        /// the direct ConnectionRestored audit succeed; either failure just waits another
        /// checkPeriod.
        /// </summary>
        private void CheckConnectionAndResendCache()
        {
            if (cts.IsCancellationRequested)
                return;

            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Try to connect to EFR.");
            try
            {
                // The returned state is not used; any exception from this call counts as "no
                // connection".
                _efstaAPIService.GetEfrState(false);

                var audit = _auditFactory.CreateAudit(AuditEvent.ConnectionRestored);
                try
                {
                    var completion = _efstaAPIService.SendAudit(audit);
                    // CheckError runs inside the try, so whatever it throws is handled the same
                    // way as a failed send.
                    _efstaAPIService.CheckError(completion.AuditC.Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.DebugError($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Send Audit ({AuditEvent.ConnectionRestored}) failed. {e.GetType().FullName}: {e.Message}");
                    ScheduleResend();
                    return;
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.DebugError($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Couldn't connect to EFR. {e.GetType().FullName}: {e.Message}");
                ScheduleResend();
                return;
            }

            ResendCache();
        }

        /// <summary>
        /// Holds syncObj for the whole replay, so CacheIfNotEmpty and CacheAndDelayIfEmpty block
        /// until it ends and new operations queue behind the cached ones. SyncStarted is sent
        /// directly, never cached.
        /// </summary>
        private void ResendCache()
        {
            PluginContext.Log.StartMethod(string.Empty);

            lock (syncObj)
            {
                var syncStarted = _auditFactory.CreateAudit(AuditEvent.SyncStarted);
                try
                {
                    var syncStartedCompletion = _efstaAPIService.SendAudit(syncStarted);
                    _efstaAPIService.CheckError(syncStartedCompletion.AuditC.Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.DebugError($"{nameof(CacheService)}.{nameof(ResendCache)}. Send Audit ({AuditEvent.SyncStarted}) failed. {e.GetType().FullName}: {e.Message}");
                    // The cached entries stay as they were. A fresh ConnectionLost is added to the
                    // cache, and the next retry starts the replay over.
                    CacheConnectionLost();
                    ScheduleResend();
                    return;
                }

                var cached = _storage.GetFirstCachedOperation() ?? throw new InvalidOperationException($"The very first cached operation to resend must be not null.");
                // Each pass handles the current first entry, removes it, then re-reads the first
                // one. Example: [ConnectionLost #1, audit #2, configuration #3] sends and removes
                // #1, #2 and #3, and the null read ends the loop.
                do
                {
                    switch (cached.OperationType)
                    {
                        case CachedOperationType.Audit:
                        {
                            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(ResendCache)}. Trying to resend {CachedOperationType.Audit} ({cached.Index}).");
                            var audit = cached.OperationData.TryDeserialize<Audit>(false);
                            try
                            {
                                var auditCompletion = _efstaAPIService.SendAudit(audit);
                                _efstaAPIService.CheckError(auditCompletion.AuditC.Result);
                            }
                            catch (Exception e)
                            {
                                PluginContext.Log.DebugError($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Audit} ({cached.Index}) failed. {e.GetType().FullName}: {e.Message}");
                                // The failed entry is not removed, so the next retry resends it
                                // before anything queued after it; a ConnectionLost audit joins
                                // the cache to mark the new outage.
                                CacheConnectionLost();
                                ScheduleResend();
                                return;
                            }

                            // Removed only after the send and CheckError both succeed, so a
                            // failure leaves the entry to be sent again.
                            _storage.RemoveCachedOperation(cached.Index);
                            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Audit} ({cached.Index}) completed.");
                            break;
                        }
                        case CachedOperationType.Configuration:
                        {
                            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(ResendCache)}. Trying to resend {CachedOperationType.Configuration} ({cached.Index}).");
                            var configuration = cached.OperationData.TryDeserialize<Configuration>(false);
                            try
                            {
                                var configurationCompletion = _efstaAPIService.Reconfigure(configuration);
                                _efstaAPIService.CheckError(configurationCompletion.Result);
                            }
                            catch (Exception e)
                            {
                                PluginContext.Log.DebugError($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Configuration} ({cached.Index}) failed. {e.GetType().FullName}: {e.Message}");
                                CacheConnectionLost();
                                ScheduleResend();
                                return;
                            }

                            _storage.RemoveCachedOperation(cached.Index);
                            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Configuration} ({cached.Index}) completed.");
                            break;
                        }
                        default:
                            // Only Audit and Configuration entries can be replayed; any other type
                            // throws.
                            throw new InvalidEnumArgumentException(nameof(cached.OperationType), (int) cached.OperationType, typeof(CachedOperationType));
                    }
                } while ((cached = _storage.GetFirstCachedOperation()) != null);

                // Reached only once the cache has been read as empty.
                var syncEnded = _auditFactory.CreateAudit(AuditEvent.SyncEnded);
                try
                {
                    var syncEndedCompletion = _efstaAPIService.SendAudit(syncEnded);
                    _efstaAPIService.CheckError(syncEndedCompletion.AuditC.Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.DebugError($"{nameof(CacheService)}.{nameof(ResendCache)}. Send Audit ({AuditEvent.SyncEnded}) failed. {e.GetType().FullName}: {e.Message}");
                    CacheConnectionLost();
                    PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{nameof(ResendCache)}. Cache Audit ({AuditEvent.SyncEnded}).");
                    // Cached after the new ConnectionLost, so the next successful replay still
                    // delivers it.
                    _storage.CacheOperation(syncEnded);
                    ScheduleResend();
                }
            }
        }

        /// <summary>
        /// CallerMemberName puts the calling method's name into the log line. Both callers hold
        /// syncObj while the audit is cached.
        /// </summary>
        private void CacheConnectionLost([CallerMemberName] string methodName = null)
        {
            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{methodName}. Cache Audit ({AuditEvent.ConnectionLost}).");
            var connectionLost = _auditFactory.CreateAudit(AuditEvent.ConnectionLost);
            _storage.CacheOperation(connectionLost);
        }

        /// <summary>
        /// The check runs as a continuation after checkPeriod. OnlyOnRanToCompletion skips it when
        /// Dispose has cancelled the delay.
        /// </summary>
        private void ScheduleResend([CallerMemberName] string methodName = null)
        {
            PluginContext.Log.DebugInfo($"{nameof(CacheService)}.{methodName}. Schedule {nameof(CheckConnectionAndResendCache)}...");
            Task.Delay(checkPeriod, cts.Token)
                .ContinueWith(_ => CheckConnectionAndResendCache(), TaskContinuationOptions.OnlyOnRanToCompletion)
                .RethrowExceptionToMainThread();
        }

        public void Dispose()
        {
            // Stops pending delays and makes any check that starts later return at once; the cache
            // itself is left in storage.
            cts.Cancel();
        }
    }
}
