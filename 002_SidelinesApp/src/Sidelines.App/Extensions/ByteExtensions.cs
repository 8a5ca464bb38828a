/*
 * Formats a byte as decimal text padded to a fixed width, with zeros on the left by default.
 */
namespace Sidelines.App.Extensions
{
    public static class ByteExtensions
    {
        public static string Width(this byte b, int width, bool padRight = false, char paddingChar = '0')
        {
            // For example, 5 with width 2 gives "05", while 200 stays "200" because shorter widths
            // leave the text unchanged.
            return padRight ? b.ToString().PadRight(width, paddingChar) : b.ToString().PadLeft(width, paddingChar);
        }
    }
}
