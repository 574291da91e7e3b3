/*
 * Answers the host's query-info request with a new, empty list of supported commands and false as
 * the second argument, the same on every call.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.MivoZo.Extensions;

namespace Brarovo.Front.Api.MivoZo.CashRegister
{
    sealed partial class MivoZoCashRegister
    {
        /// <summary>
        /// Reports no supported commands.
        /// </summary>
        public QueryInfoResult GetQueryInfo()
        {
            PluginContext.Log.StartMethod();
            return new QueryInfoResult(
                new System.Collections.Generic.List<Data.Device.Tasks.SupportedCommand>()
                {
                },
                false);
        }
    }
}
