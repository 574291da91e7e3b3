using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.Exceptions;

namespace Brarovo.Front.Api.MivoZo.Services;

/// <summary>
/// Hosted with the plugin; holds the tax payer number check applied to customer data before it is
/// put on a receipt.
/// </summary>
internal class OrderManager : IHostedService
{
    /// <summary>
    /// Control letters of a DNI or NIE, indexed by the number modulo 23.
    /// </summary>
    private const string DniControlLetters = "TRWAGMYFPDXBNJZSQVHLCKE";

    /// <summary>
    /// Control letters of a CIF, indexed by its control digit.
    /// </summary>
    private const string CifControlLetters = "JABCDEFGHI";

    private static readonly Regex DniFormat = new Regex(@"^\d{8}[A-Z]$");
    private static readonly Regex NieFormat = new Regex(@"^[XYZ]\d{7}[A-Z]$");
    private static readonly Regex CifFormat = new Regex(@"^[ABCDEFGHJNPQRSUVW]\d{7}[0-9A-J]$");

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Checks a Spanish NIF: a DNI (8 digits and a letter), an NIE (X, Y or Z, 7 digits and a
    /// letter) or a company CIF (a letter, 7 digits and a control digit or letter). A wrong control
    /// character gives false; a number of none of these forms throws CheckTaxException.
    /// </summary>
    internal static bool CheckTaxPayerNum(string taxPayerNum)
    {
        var nif = taxPayerNum.ToUpperInvariant();
        if (DniFormat.IsMatch(nif))
            return nif[8] == DniControlLetters[int.Parse(nif.Substring(0, 8)) % 23];

        // The NIE prefix stands for a leading digit: X is 0, Y is 1 and Z is 2.
        if (NieFormat.IsMatch(nif))
            return nif[8] == DniControlLetters[int.Parse("XYZ".IndexOf(nif[0]) + nif.Substring(1, 7)) % 23];

        if (CifFormat.IsMatch(nif))
            return IsValidCifControl(nif);

        throw new CheckTaxException($"NIF '{taxPayerNum}' is neither a DNI (8 digits and a letter), an NIE (X, Y or Z, 7 digits and a letter) nor a CIF (a letter, 7 digits and a control character).");
    }

    /// <summary>
    /// Digits in odd places are doubled and their digits summed, digits in even places are added
    /// as they are; the control digit is what brings the sum to a multiple of ten. Organisations
    /// P, Q, R, S, N and W take the control as a letter, A, B, E and H as a digit, the others
    /// either.
    /// </summary>
    private static bool IsValidCifControl(string cif)
    {
        var sum = cif.Substring(1, 7)
            .Select((c, i) => i % 2 == 0 ? (c - '0') * 2 / 10 + (c - '0') * 2 % 10 : c - '0')
            .Sum();
        var controlDigit = (10 - sum % 10) % 10;
        var control = cif[8];
        var isLetter = control == CifControlLetters[controlDigit];
        var isDigit = control == (char)('0' + controlDigit);

        if ("PQRSNW".IndexOf(cif[0]) >= 0)
            return isLetter;
        if ("ABEH".IndexOf(cif[0]) >= 0)
            return isDigit;
        return isLetter || isDigit;
    }
}
