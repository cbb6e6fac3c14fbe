/*
 * Provides lookup data for reports: two constants, a table of region counts per federal district
 * keyed by a doubled district name, and a reader that finds a region's district in a filters file.
 * Both lookups report a miss with a sentinel: -1 for an unknown district key, and an empty string
 * for an unknown region or any read failure.
 */
using System;
using System.Text;
using System.Collections;

namespace Allabex.Reports
{
    public static class WebReportsData
    {
        public const int month = 8;
        /// <summary>
        /// Evaluates at compile time to 8 * 10 + 3 = 83, so changing month changes this count too.
        /// </summary>
        public const int countRegions = WebReportsData.month * 10 + 3;

        /// <summary>
        /// Возвращает кол-во реиогнов в ФО по его имени.
        /// </summary>
        /// <param name="keyFO">Ключ ФО.</param>
        /// <returns></returns>
        public static double GetCountRegionInFO(string keyFO)
        {            
            // The table is rebuilt on every call. Keys must match exactly, including the repeated
            // district name, because Hashtable compares strings case-sensitively by default. A
            // null keyFO makes ContainsKey throw ArgumentNullException.
            Hashtable countFO = new Hashtable();
            countFO.Add("Дальневосточный ФО Дальневосточный ФО", 9d);
            countFO.Add("Приволжский ФО Приволжский ФО", 14d);
            countFO.Add("Северо-Западный ФО Северо-Западный ФО", 11d);
            countFO.Add("Сибирский ФО Сибирский ФО", 12d);
            countFO.Add("Уральский ФО Уральский ФО", 6d);
            countFO.Add("Центральный ФО Центральный ФО", 18d);
            countFO.Add("Южный ФО Южный ФО", 13d);


            if (countFO.ContainsKey(keyFO))
            {
                return (double)countFO[keyFO];
            }
            return -1;
        }

        /// <summary>
        /// Возвращает название ФО по названию региона.
        /// </summary>
        /// <param name="regionName">Название региона.</param>
        /// <returns></returns>
        public static string GetFO(string regionName)
        {
            string strFO = "";
            try
            {
                System.IO.StreamReader reader = new System.IO.StreamReader(WebReports.GetPatchFilters() + @"ФО-Регион.xml",
                System.Text.Encoding.GetEncoding("windows-1251"));
                string s = "";
                using (reader)
                while (!reader.EndOfStream)
                {
                    // Each record takes three lines. The first is trimmed and then discarded. The
                    // region drops its first 7 and last 8 characters, so a 20-character line keeps
                    // characters 7 to 11. The district drops its first 8 and last 9.
                    s = reader.ReadLine();
                    s = s.Substring(6, s.Length - 13);
                    s = reader.ReadLine();
                    string region = s.Substring(7, s.Length - 15);
                    s = reader.ReadLine();
                    string fo = s.Substring(8, s.Length - 17);

                    // strFO is set only for the matching record, so a region that is not found
                    // returns an empty string.
                    if (region == regionName)
                    {
                        strFO = fo;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // A missing file, a line too short for its Substring, or a file ending mid-record
                // (ReadLine returns null) all end here.
                return "";
            }
            return strFO;
        }
    }
}
