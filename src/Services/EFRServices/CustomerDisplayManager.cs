/*
 * Joins order position lines into one text and shows it on the customer display through the EFR
 * service's LineDisplay call.
 */
using System.Collections.Generic;
using System.Text;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal class CustomerDisplayManager: ICustomerDisplayManager
    {
        private readonly IEfstaAPIService _efstaApiService;

        public CustomerDisplayManager(IEfstaAPIService efstaApiService)
        {
            this._efstaApiService = efstaApiService;
        }

        public void ShowLines(IEnumerable<PositionLine> lines)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Each line adds description, amount and result sum separated by tabs; nothing is
            // inserted between lines.
            foreach (PositionLine line in lines)
            {
                stringBuilder.Append($"{line.Description}\t\t{line.Amount}\t{line.ResultSum}");
            }

            _efstaApiService.LineDisplay(stringBuilder.ToString());
        }
    }
}
