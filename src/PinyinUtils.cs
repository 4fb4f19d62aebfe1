/*
 * Builds a sort key by replacing each Chinese character with its first pinyin reading from the
 * converter library and keeping other characters unchanged.
 */
using Microsoft.International.Converters.PinYinConverter;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiChangSheng.FlagMod
{
    public static class PinyinUtils
    {
        public static string GetPinYin(string text)
        {
            return string.Join(string.Empty, text.Select(e =>
            {
                if (ChineseChar.IsValidChar(e))
                {
                    var chineseChar = new ChineseChar(e);
                    ReadOnlyCollection<string> list = chineseChar.Pinyins;
                    if (list.Count > 0)
                    {
                        // Characters with several readings always use the first one, so a given
                        // character always yields the same key.
                        return list[0];
                    }
                }
                return e.ToString();
            }));
        }
    }
}
