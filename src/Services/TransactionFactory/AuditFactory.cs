/*
 * Builds an Audit DTO from an AuditEvent, formatting its description and copying the operator's
 * code and name.
 */
using System;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.TransactionFactory;

internal sealed class AuditFactory : IAuditFactory
{
    /// <summary>
    /// Description is a composite format string filled from descriptionParams. A null user leaves
    /// both operator fields null.
    /// </summary>
    public Audit CreateAudit(AuditEvent auditEvent, IUser? user, params object[] descriptionParams) =>
        new Audit
        {
            Code = auditEvent.Code,
            Title = auditEvent.Title,
            Dsc = String.Format(auditEvent.Description, descriptionParams),
            DateTime = auditEvent.DateTime,
            OperatorId = user?.Code,
            OperatorName = user?.Name
        };
}
