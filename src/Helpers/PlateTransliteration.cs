/*
 * Converts between Latin letters and the Cyrillic letters that look the same, and checks whether a
 * string holds only characters allowed in a plate. The static constructor builds three tables
 * once: upper Latin to upper Cyrillic, lower Latin to lower Cyrillic, and Cyrillic of both cases
 * to lower Latin. The plate checks accept digits, letters from either side of the first table, and
 * an extra Latin set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrideTo.IPRecord.Main.Helpers
{
    public static class PlateTransliteration
    {
        private static Dictionary<char, char> _latdict = new Dictionary<char, char>();
        private static Dictionary<char, char> _latdictLower = new Dictionary<char, char>();
        private static Dictionary<char, char> _rusdicttolower = new Dictionary<char, char>();
        /// <summary>
        /// Extra Latin letters that IsCorrectChar accepts beyond the look-alike pairs. They are
        /// stored uppercase because that method uppercases before testing.
        /// </summary>
        private static HashSet<char> _kaz_additional_letters = new HashSet<char>("FLNRSUVWZ".ToCharArray());
        /// <summary>
        /// Matches any string that begins with '+'. The pattern has no end anchor and its \d* may
        /// match nothing, so characters after the plus are not checked.
        /// </summary>
        private static Regex phoneNumberRegex = new Regex(@"^[+]\d*");
        static PlateTransliteration()
        {
            //upper
            _latdict.Add('A', 'А');
            _latdict.Add('B', 'В');
            _latdict.Add('C', 'С');
            _latdict.Add('D', 'Д');
            _latdict.Add('E', 'Е');
            _latdict.Add('H', 'Н');
            _latdict.Add('K', 'К');
            _latdict.Add('M', 'М');
            _latdict.Add('O', 'О');
            _latdict.Add('P', 'Р');
            _latdict.Add('T', 'Т');
            _latdict.Add('X', 'Х');
            _latdict.Add('Y', 'У');

            _latdictLower.Add('a', 'а');
            _latdictLower.Add('b', 'в');
            _latdictLower.Add('c', 'с');
            _latdictLower.Add('d', 'д');
            _latdictLower.Add('e', 'е');
            _latdictLower.Add('h', 'н');
            _latdictLower.Add('k', 'к');
            _latdictLower.Add('m', 'м');
            _latdictLower.Add('o', 'о');
            _latdictLower.Add('p', 'р');
            _latdictLower.Add('t', 'т');
            _latdictLower.Add('x', 'х');
            _latdictLower.Add('y', 'у');


            _rusdicttolower.Add('А', 'a');
            _rusdicttolower.Add('В', 'b');
            _rusdicttolower.Add('С', 'c');
            _rusdicttolower.Add('Д', 'd');
            _rusdicttolower.Add('Е', 'e');
            _rusdicttolower.Add('Н', 'h');
            _rusdicttolower.Add('К', 'k');
            _rusdicttolower.Add('М', 'm');
            _rusdicttolower.Add('О', 'o');
            _rusdicttolower.Add('Р', 'p');
            _rusdicttolower.Add('Т', 't');
            _rusdicttolower.Add('Х', 'x');
            _rusdicttolower.Add('У', 'y');

            _rusdicttolower.Add('а', 'a');
            _rusdicttolower.Add('в', 'b');
            _rusdicttolower.Add('с', 'c');
            _rusdicttolower.Add('д', 'd');
            _rusdicttolower.Add('е', 'e');
            _rusdicttolower.Add('н', 'h');
            _rusdicttolower.Add('к', 'k');
            _rusdicttolower.Add('м', 'm');
            _rusdicttolower.Add('о', 'o');
            _rusdicttolower.Add('р', 'p');
            _rusdicttolower.Add('т', 't');
            _rusdicttolower.Add('х', 'x');
            _rusdicttolower.Add('у', 'y');

        }

        /// <summary>
        /// Each pass replaces one Latin letter everywhere. No Cyrillic value is also a Latin key,
        /// so the order of passes doesn't matter. Example: AB123 becomes Cyrillic А and В followed
        /// by 123. Lowercase and unmapped letters are kept.
        /// </summary>
        public static string Lat2Rus(string str)
        {
            foreach (KeyValuePair<char, char> p in _latdict)
            {
                str = str.Replace(p.Key, p.Value);
            }
            return str;
        }

        public static string Lat2RusLower(string str)
        {
            foreach (KeyValuePair<char, char> p in _latdictLower)
            {
                str = str.Replace(p.Key, p.Value);
            }
            return str;
        }

        /// <summary>
        /// Reverses only the uppercase table, so lowercase Cyrillic passes through unchanged.
        /// </summary>
        public static string Rus2Lat(string str)
        {
            foreach (KeyValuePair<char, char> p in _latdict)
            {
                str = str.Replace(p.Value, p.Key);
            }
            return str;
        }
        /// <summary>
        /// Folds Cyrillic look-alikes of both cases to lowercase Latin. Latin input is not
        /// lowercased, so Cyrillic Ак12 gives ak12 but Latin AK12 stays as it is.
        /// </summary>
        public static string Rus2LatLower(string str)
        {
            foreach (KeyValuePair<char, char> p in _rusdicttolower)
            {
                str = str.Replace(p.Key, p.Value);
            }
            return str;
        }

        /// <summary>
        /// Uppercases first so one check covers both cases. For example, 'к' becomes 'К', which is
        /// among the table's values; 'f' becomes 'F', which is in the extra set; 'g' matches
        /// nothing and fails.
        /// </summary>
        public static bool IsCorrectChar(char sym)
        {
            if (char.IsDigit(sym)) return true;
            char simup = char.ToUpper(sym);
            if (_latdict.Keys.Contains(simup)) return true;
            if (_latdict.Values.Contains(simup)) return true;
            if (_kaz_additional_letters.Contains(simup)) return true;
            return false;
        }

        /// <summary>
        /// Null or blank input fails. A string starting with '+' passes at once. Otherwise every
        /// character must pass IsCorrectChar, so a space, as in "A 123", fails.
        /// </summary>
        public static bool IsCorrectPlate(string platestr)
        {
            if (string.IsNullOrWhiteSpace(platestr)) return false;
            if (phoneNumberRegex.IsMatch(platestr)) return true;
            foreach (var ch in platestr)
            {
                if (!IsCorrectChar(ch)) return false;
            }
            return true;
        }
    }
}
