/*
 * Declares async HTML-to-PDF conversion through a Gotenberg endpoint, returning the PDF bytes.
 */
namespace ValdeRel.Utilities;

public interface IPdfGeneratorService
{
    Task<byte[]> GeneratePdfAsync(string gotenbergUrl, string htmlContent, PdfOptions? options = null);
}
