/*
 * Configures the service and registers audit events, optionally tied to a user, with extra
 * parameters passed for the event description.
 */
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.MivoZo.EfstaProtocol;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal interface ICachedAPIRequestService
    {
        void Configure();

        void RegisterAudit(AuditEvent auditEvent, IUser user = null, params object[] descriptionParams);
    }
}
