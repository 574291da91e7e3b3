/*
 * Builds an Audit object from an audit event, optionally tied to a user and description
 * parameters.
 */
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory
{
    internal interface IAuditFactory
    {
        Audit CreateAudit(AuditEvent auditEvent, IUser user = null, params object[] descriptionParams);
    }
}
