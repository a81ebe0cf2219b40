/*
 * Left-pads text with a character; longer text comes back unchanged.
 */
namespace ValdeRel.Services
{
    public static class MitatecService
    {
        public static string AddChars(string text, char ch, int length)
        {
            return text.PadLeft(length, ch);
        }
    }
}
