/*
 * Produces a new Configuration derived from the one currently in effect.
 */
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal interface IConfigurationFactory
    {
        Configuration CreateConfiguration(Configuration currentConfiguration);
    }
}
