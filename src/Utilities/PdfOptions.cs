/*
 * Declares a class with no members, data or behaviour.
 */
namespace ValdeRel.Utilities;

public class PdfOptions
{
}
