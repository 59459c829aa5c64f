// Stand-in for CMS_CORE_Library.SupportFunctions, outside code that can't be had:
// only the member that CandiesController calls.
namespace CMS_CORE_Library
{
    public static class SupportFunctions
    {
        //A serial of up to 4 ASCII characters packed in an int, the first character in the highest byte
        public static string ConvertIntToAsciiString(int value)
        {
            var text = "";
            for (int shift = 24; shift >= 0; shift -= 8)
            {
                var character = (char)((value >> shift) & 0xff);
                if (character != '\0') text += character;
            }
            return text;
        }
    }
}
