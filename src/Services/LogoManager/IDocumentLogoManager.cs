/*
 * Supplies the header and footer logo images for documents as raw bytes.
 */
namespace Brarovo.Front.Api.MivoZo.Services.LogoManager
{
    internal interface IDocumentLogoManager
    {
        byte[] FooterLogo { get; }

        byte[] HeaderLogo { get; }
    }
}
