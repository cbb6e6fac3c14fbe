/*
 * Spells out amounts and dates in Russian for print templates. ЧИСЛОПРОП splits a sum into rubles
 * and kopecks, Words breaks a number into three-digit groups from billions down, Triad spells each
 * group, and Plural picks the noun form for a count. The digit word tables are indexed by digit
 * value and hold ten entries each; the month table holds twelve.
 */
using System;
using System.Text;

namespace Allabex.Core.Functions
{
    /// <summary>
    /// Функции шаблонов печати: сумма и дата прописью.
    /// </summary>
    public static class TemplateFunctions
    {
        private static readonly string[] Units = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] UnitsFemale = { "", "одна", "две", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] Teens = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
        private static readonly string[] Tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
        private static readonly string[] Hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };
        private static readonly string[] MonthsGenitive = { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };

        /// <summary>
        /// Сумма прописью: "сто двадцать три рубля 45 копеек".
        /// </summary>
        /// <param name="capital">Первая буква прописная</param>
        /// <param name="currency">С названиями рублей и копеек (иначе - только число прописью)</param>
        /// <param name="kopecksInDigits">Копейки цифрами (иначе - прописью)</param>
        public static string ЧИСЛОПРОП(double sum, bool capital, bool currency, bool kopecksInDigits)
        {
            // Works in whole kopecks: the absolute value times 100 is rounded with Math.Round
            // (midpoint to even) before splitting. For example, -123.45 gives total 12345, rubles
            // 123 and kopecks 45, and the sign is added separately.
            long total = (long)Math.Round(Math.Abs(sum) * 100);
            long rubles = total / 100;
            int kopecks = (int)(total % 100);
            var text = new StringBuilder(sum < 0 ? "минус " : string.Empty);
            // Words returns an empty string for zero, so zero rubles is written out explicitly.
            text.Append(rubles == 0 ? "ноль" : Words(rubles, false));
            if (currency)
            {
                // Example: 123 rubles and 45 kopecks give "сто двадцать три рубля сорок пять
                // копеек", or "... рубля 45 копеек" with kopecksInDigits. Kopecks use feminine
                // units, as in "одна копейка".
                text.Append(' ').Append(Plural(rubles, "рубль", "рубля", "рублей"));
                text.Append(' ').Append(kopecksInDigits ? kopecks.ToString("00") : (kopecks == 0 ? "ноль" : Words(kopecks, true)));
                text.Append(' ').Append(Plural(kopecks, "копейка", "копейки", "копеек"));
            }
            string result = text.ToString().Trim();
            // Only the first character is upper-cased, so "минус ..." becomes "Минус ...".
            return capital && result.Length > 0 ? char.ToUpper(result[0]) + result.Substring(1) : result;
        }

        /// <summary>
        /// Дата прописью: режим 0 - "05 марта 2024 г.", 2 - "05.03.24", 4 - "05.03.2024".
        /// </summary>
        public static string ДАТАПРОП(DateTime date, int mode)
        {
            // Any mode other than 2 or 4, including 0, gets the long form with the month name in
            // the genitive case.
            switch (mode)
            {
                case 2: return date.ToString("dd.MM.yy");
                case 4: return date.ToString("dd.MM.yyyy");
                default: return string.Format("{0:00} {1} {2} г.", date.Day, MonthsGenitive[date.Month - 1], date.Year);
            }
        }

        /// <summary>
        /// Walks three-digit groups from billions (divisor 10^9) down to units and skips zero
        /// groups. The thousands group always uses feminine units, and the units group does only
        /// when female is set; for example, 2001 gives "две тысячи один".
        /// </summary>
        private static string Words(long number, bool female)
        {
            string[][] scales =
            {
                new[] { "", "", "" },
                new[] { "тысяча", "тысячи", "тысяч" },
                new[] { "миллион", "миллиона", "миллионов" },
                new[] { "миллиард", "миллиарда", "миллиардов" }
            };
            var result = new StringBuilder();
            long divisor = 1000000000;
            for (int scale = 3; scale >= 0; scale--, divisor /= 1000)
            {
                int triad = (int)(number / divisor % 1000);
                if (triad == 0) continue;
                result.Append(Triad(triad, scale == 1 || (scale == 0 && female))).Append(' ');
                if (scale > 0) result.Append(Plural(triad, scales[scale][0], scales[scale][1], scales[scale][2])).Append(' ');
            }
            return result.ToString().Trim();
        }

        private static string Triad(int number, bool female)
        {
            var parts = new StringBuilder(Hundreds[number / 100]);
            int rest = number % 100;
            if (rest >= 10 && rest < 20)
                parts.Append(' ').Append(Teens[rest - 10]);
            else
                parts.Append(' ').Append(Tens[rest / 10]).Append(' ').Append((female ? UnitsFemale : Units)[rest % 10]);
            // Splitting and rejoining removes the empty pieces left by zero hundreds, tens or
            // units, so 40 becomes "сорок" with no stray spaces.
            return string.Join(" ", parts.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Looks at the last two digits: 11-19 take the "many" form; otherwise the last digit
        /// decides (1 gives one, 2-4 give few, anything else gives many). So 21 gives "рубль", 111
        /// gives "рублей" and 23 gives "рубля".
        /// </summary>
        private static string Plural(long number, string one, string few, string many)
        {
            long n = number % 100;
            if (n >= 11 && n <= 19) return many;
            switch (n % 10)
            {
                case 1: return one;
                case 2: case 3: case 4: return few;
                default: return many;
            }
        }
    }
}
