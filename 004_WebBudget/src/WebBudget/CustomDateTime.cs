/*
 * Converts date strings between four fixed-width layouts listed in DF, and formats DateTime values
 * into three of them. YMD and DMY are eight digits with no separators; YMDP and DMYP are ten
 * characters with dots. The string converters are independent static methods. Each one checks the
 * length and the dot positions for its input layout. It returns an empty string when the input
 * does not fit or when it does not handle that source layout.
 */
using System;
using System.Web;
using Microsoft.Win32;
 
using Allabex.Core.Utils;
using Allabex.Core.DomainObjects;


using Allabex.Core.Serialization;
using Newtonsoft.Json.Linq;

namespace WebBudget
{
    public class CustomDateTime
    {
        public enum DF
        {
            YMD,
            DMY,
            DMYP,
            YMDP
        }

        /// <summary>
        /// Конвертация даты в формат dmy (20042012)
        /// </summary>
        /// <param name="date">Строка даты</param>
        /// <param name="df">Формат исходный</param>
        /// <returns>Дата в заданном формате</returns>
        public static string ConvertToDMY(string date, DF df)
        {
            // DMY input is returned unchanged with no length check. DMYP input is not handled here
            // and falls through to the empty result.
            if (df == DF.DMY) return date;

            if (df == DF.YMD)
            {
                // Example: "20120420" is cut by position into 2012, 04 and 20 and gives
                // "20042012"; any other length gives an empty string.
                if (date.Length != 8) return "";
                var yyyy = date.Substring(0, 4);
                var mm = date.Substring(4, 2);
                var dd = date.Substring(6, 2);

                return string.Format("{0}{1}{2}", dd, mm, yyyy);
            }



            if (df == DF.YMDP)
            {
                // The dotted input must be exactly "yyyy.mm.dd" by position. For example,
                // "2012.04.20" splits into 2012, 04 and 20 and returns "20042012".
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7) return "";
                string[] parts = date.Split('.');

                return string.Format("{0}{1}{2}", parts[2], parts[1], parts[0]);
            }

            return "";
        }

        /// <summary>
        /// Конвертация даты в формат d.m.y (20.04.2012)
        /// </summary>
        /// <param name="date">Строка даты</param>
        /// <param name="df">Формат исходный</param>
        /// <returns>Дата в заданном формате</returns>
        public static string ConvertToDMYP(string date, DF df)
        {
            // DMYP input passes through untouched; DMY input is not handled and yields an empty
            // string.
            if (df == DF.DMYP) return date;

            if (df == DF.YMD)
            {
                if (date.Length != 8) return "";
                var yyyy = date.Substring(0, 4);
                var mm = date.Substring(4, 2);
                var dd = date.Substring(6, 2);

                return string.Format("{0}.{1}.{2}", dd, mm, yyyy);
            }


            if (df == DF.YMDP)
            {
                // Uses the same positional check as ConvertToDMY, so "2012.04.20" becomes
                // "20.04.2012".
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7) return "";
                string[] parts = date.Split('.');

                return string.Format("{0}.{1}.{2}", parts[2], parts[1], parts[0]);
            }

            return "";
        }

        public static string ConvertToDMY(DateTime dt)
        {
            // Pads day and month to two digits. For example, 5 April 2012 gives "05042012".
            return string.Format("{0:D2}{1:D2}{2}", dt.Day, dt.Month, dt.Year);
        }

        public static string ConvertToDMYP(DateTime dt)
        {
            // Pads day and month to two digits. For example, 5 April 2012 gives "05.04.2012".
            return string.Format("{0:D2}.{1:D2}.{2}", dt.Day, dt.Month, dt.Year);
        }

        public static string ConvertToYMD(DateTime dt)
        {
            // Month and day are zero-padded by hand and the year is written as is, so 5 April 2012
            // gives "20120405".
            return string.Format("{0}{1}{2}", dt.Year, dt.Month > 9 ? dt.Month.ToString() : "0" + dt.Month, dt.Day > 9 ? dt.Day.ToString() : "0" + dt.Day);
        }

        public static string ConvertToYMD(string date, DF df)
        {
            // YMD input is returned as is; YMDP input falls through to the empty result.
            if (df == DF.YMD) return date;

            if (df == DF.DMY)
            {
                if (date.Length != 8) return "";
                var dd = date.Substring(0, 2);
                var mm = date.Substring(2, 2);
                var yyyy = date.Substring(4, 4);

                return string.Format("{0}{1}{2}", yyyy, mm, dd);
            }
            if (df == DF.DMYP)
            {
                // The dots must sit at indexes 2 and 5, so "20.04.2012" is cut by position into
                // 20, 04 and 2012 and returns "20120420".
                if (date.Length != 10 || date.IndexOf('.') != 2 || date.LastIndexOf('.') != 5) return "";
                var dd = date.Substring(0, 2);
                var mm = date.Substring(3, 2);
                var yyyy = date.Substring(6, 4);

                return string.Format("{0}{1}{2}", yyyy, mm, dd);
            }
            return "";
        }
    }
}
