/*
 * Tells whether one text element is an emoji, by the Unicode emoji data of NeoSmart.Unicode.
 */
namespace Emoji
{
    public static class EmojiSource
    {
        public static bool isEmoji(string text)
        {
            return !string.IsNullOrEmpty(text) && NeoSmart.Unicode.Emoji.IsEmoji(text);
        }
    }
}
