/*
 * Concatenates formula parts. Text between matching quotes is copied literally, spaces and plus
 * signs included; text outside quotes is trimmed and emitted at each '+' or opening quote. For
 * 'sh_' + 1 + '.xlt', "sh_" is copied, " 1 " is trimmed to "1" and ".xlt" is copied, giving
 * sh_1.xlt. An unclosed quote keeps the rest of the formula literally.
 */
using System.Text;

namespace Allabex.Core.Repmaker.Compiler
{
    /// <summary>
    /// Вычисление строковых формул шаблонов: конкатенация через "+" строковых констант в
    /// кавычках (' или ") и прочих частей как есть, например 'sh_' + 1 + '.xlt' -> sh_1.xlt.
    /// </summary>
    public static class CalcFormula
    {
        public static string CalculateString(object context, string formula)
        {
            if (string.IsNullOrEmpty(formula)) return string.Empty;
            var result = new StringBuilder();
            var part = new StringBuilder();
            char quote = '\0';
            foreach (char c in formula)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    else result.Append(c);
                }
                else if (c == '\'' || c == '"')
                {
                    result.Append(part.ToString().Trim());
                    part.Clear();
                    quote = c;
                }
                else if (c == '+')
                {
                    result.Append(part.ToString().Trim());
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            return result.Append(part.ToString().Trim()).ToString();
        }
    }
}
