/*
 * Keeps error code strings as constants, so callers compare against one shared literal.
 */
namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal static class EfstaErrorCode
    {
        /// <summary>
        /// #errEkasaClosedDayRequired
        /// </summary>
        public const string ErrEkasaClosedDayRequired = "#errEkasaClosedDayRequired";
    }
}
