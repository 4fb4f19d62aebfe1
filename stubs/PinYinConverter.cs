/*
 * Replacement for the pinyin converter library: a Chinese character's reading comes from the
 * AnyAscii package's transliteration, so each character has one reading.
 */
using System.Collections.ObjectModel;
using AnyAscii;

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        public ChineseChar(char ch)
        {
            Pinyins = new ReadOnlyCollection<string>(new[] { Transliteration.Transliterate(ch.ToString()) });
        }

        public ReadOnlyCollection<string> Pinyins { get; }

        /// <summary>True for a CJK unified ideograph.</summary>
        public static bool IsValidChar(char ch) => ch >= '\u4e00' && ch <= '\u9fff';
    }
}
