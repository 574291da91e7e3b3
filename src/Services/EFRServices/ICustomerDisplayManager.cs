/*
 * Takes a sequence of receipt position lines to show on the customer display.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal interface ICustomerDisplayManager
    {
        void ShowLines(IEnumerable<PositionLine> lines);
    }
}
