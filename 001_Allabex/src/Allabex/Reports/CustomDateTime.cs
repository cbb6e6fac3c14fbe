/*
 * Converts date strings between eight-digit layouts and ten-character dotted layouts, and formats
 * DateTime values into them. Each string converter returns its input unchanged when the source
 * layout already matches the target. Otherwise it checks only length and dot positions before
 * slicing at fixed offsets, and it returns an empty string for a bad length or an unhandled source
 * layout. Digits and calendar values are never validated.
 */
using System;

namespace Allabex.Reports
{
    public class CustomDateTime
    {
        /// <summary>
        /// Layouts the converters handle: YMD and DMY are eight characters, and YMDP and DMYP are
        /// ten characters with dots, as the length and dot checks below require.
        /// </summary>
        public enum DF
        {
            YMD,
            DMY,
            DMYP,
            YMDP
        }

        /// <summary>
        /// Reorders to eight-character day-month-year. DMYP input is not handled and yields an
        /// empty string. Example: YMD 20240305 becomes 05032024.
        /// </summary>
        public static string ConvertToDMY(string date, DF df)
        {
            if (df == DF.DMY)
                return date;
            else if (df == DF.YMD)
            {
                if (date.Length != 8)
                    return "";
                else
                {
                    string year = date.Substring(0, 4);
                    string month = date.Substring(4, 2);
                    string day = date.Substring(6, 2);

                    return String.Format("{0}{1}{2}", day, month, year);
                }
            }
            else if (df == DF.YMDP)
            {
                // The dots must sit at indexes 4 and 7, so 2024.03.05 passes and splits into three
                // parts. The other characters are not checked.
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7)
                    return "";
                else
                {
                    string[] datep = date.Split('.');
                    return string.Format("{0}{1}{2}", datep[2], datep[1], datep[0]);
                }
            }
            else
                return "";
        }

        /// <summary>
        /// Works like ConvertToDMY but joins the parts with dots. DMY input falls to the final
        /// branch and yields an empty string. Example: YMDP 2024.03.05 becomes 05.03.2024.
        /// </summary>
        public static string ConvertToDMYP(string date, DF df)
        {
            if (df == DF.DMYP)
                return date;
            else if (df == DF.YMD)
            {
                if (date.Length != 8)
                    return "";
                else
                {
                    string year = date.Substring(0, 4);
                    string month = date.Substring(4, 2);
                    string day = date.Substring(6, 2);

                    return String.Format("{0}.{1}.{2}", day, month, year);
                }
            }
            else if (df == DF.YMDP)
            {
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7)
                    return "";
                else
                {
                    string[] datep = date.Split('.');
                    return string.Format("{0}.{1}.{2}", datep[2], datep[1], datep[0]);
                }
            }
            else
                return "";
        }

        public static string ConvertToDMY(DateTime dt)
        {
            // Day and month are padded to two digits, so 5 March 2024 gives 05032024.
            return string.Format("{0:00}{1:00}{2}", dt.Day, dt.Month, dt.Year);
        }

        public static string ConvertToDMYP(DateTime dt)
        {
            // Day and month are padded to two digits, so 5 March 2024 gives 05.03.2024, the
            // ten-character DMYP the string overloads expect.
            return string.Format("{0:00}.{1:00}.{2}", dt.Day, dt.Month, dt.Year);
        }


        /// <summary>
        /// Pads month and day by hand, so 5 March 2024 gives 20240305. The year is written
        /// unpadded.
        /// </summary>
        public static string ConvertToYMD(System.DateTime dt)
        {
            return string.Format("{0}{1}{2}",
                dt.Year, dt.Month > 9 ? dt.Month.ToString() : "0"+dt.Month, dt.Day > 9 ? dt.Day.ToString() : "0"+dt.Day); 

        }

        /// <summary>
        /// Reorders DMY or DMYP into eight-character YMD. YMDP input is not handled and yields an
        /// empty string. Example: DMYP 05.03.2024 is sliced at 0, 3 and 6 into 20240305.
        /// </summary>
        public static string ConvertToYMD(string date, DF df)
        {
            if (df == DF.YMD)
                return date;
            else if (df == DF.DMY)
            {
                if (date.Length != 8)
                    return "";
                else
                {
                    string day = date.Substring(0, 2);
                    string month = date.Substring(2, 2);
                    string year = date.Substring(4, 4);
                    
                    return String.Format("{0}{1}{2}", year, month, day);
                }
            }
            else if (df == DF.DMYP)
            {
                // The dots must be at indexes 2 and 5, which matches the output of ConvertToDMYP.
                if (date.Length != 10 || date.IndexOf('.') != 2 || date.LastIndexOf('.') != 5)
                    return "";
                else
                {
                    string day = date.Substring(0, 2);
                    string month = date.Substring(3, 2);
                    string year = date.Substring(6, 4);

                    return String.Format("{0}{1}{2}", year, month, day);
                }
            }
            else
                return "";
        }




    }
}
