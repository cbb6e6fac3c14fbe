/*
 * Holds one setting control of a report form: its link, name, display order, control type, SQL
 * parameter code, source, chosen value and save flag. The main constructor normalises the three
 * period dates, reads the control row and then parses the property rows with SetSqueryProperty or
 * SetQueryProperty. Both parsers match rows by trimmed, upper-cased prop_code. They pass value
 * strings through CalcValue, which turns named date placeholders of a DATEBOX control into
 * concrete dates built from the stored period dates. The fill flag is raised at the end of
 * construction; after that, property calls take a value only when the save flag is set.
 */
using System;
using System.Data;
using ReportProject;

namespace Allabex.Reports
{
    [Serializable]
    public class ReportCommonControl
    {
        /// <summary>
        /// False until the main constructor has applied the property rows. While it is false the
        /// parsers accept every value row; afterwards they accept one only when m_nastr_save is
        /// true.
        /// </summary>
        public bool fill = false;

        public int m_link; // линк контрола
        public int m_selected_link; //Линк выбранного варианта контрола (комбобоксы и радиокнопки)
        public string m_name; // Название контрола
        public int m_orders; // Порядок вывода
        public string m_nastr_type; // тип значения, такие как ЧС, ччч.чч, п чч.чч.сс, Строка, ШИНА, ОР В
        public string m_nastr_code; // наименование целевого регистра в SQL-выражении для контрола
        public string m_nastr_control; // тип контрола
        public string m_nastr_source; // источник, если этот контрол будет использоваться в качестве вопроса при выборке данных из базы или условия запроса
        public string m_nastr_value; // Выбранное значение
        public bool m_nastr_save = false; // Признак необходимости сохранения информации при генерировании выборки из системы
        public bool m_enabled = true; // Признак необходимости отображения контрола

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; } 
        }
        /// <summary>
        /// Kept in dotted day-first form, because CalcValue either returns these strings as they
        /// are or parses them with Convert.ToDateTime.
        /// </summary>
        private string m_dateBegin; // Дата начала периода
        private string m_dateEnd; // Дата конца периода
        private string m_dateCalc; // Дата расчета

        public ReportCommonControl(DataRow control, DataRow[] controlProperties, bool squeryType, string dateBegin, string dateEnd, string dateCalc)
        {
            // Параметры по датам
            m_dateBegin = dateBegin;
            // A date with no '.' is treated as year-month-day and converted with
            // CustomDateTime.ConvertToDMYP. All three dates must be non-null, since IndexOf is
            // called on each one before any other check.
            if (m_dateBegin.IndexOf('.') == -1)
            {
                m_dateBegin = CustomDateTime.ConvertToDMYP(m_dateBegin, CustomDateTime.DF.YMD);
            }
            m_dateEnd = dateEnd;
            if (m_dateEnd.IndexOf('.') == -1)
            {
                m_dateEnd = CustomDateTime.ConvertToDMYP(m_dateEnd, CustomDateTime.DF.YMD);
            }
            m_dateCalc = dateCalc;
            if (m_dateCalc.IndexOf('.') == -1)
            {
                m_dateCalc = CustomDateTime.ConvertToDMYP(m_dateCalc, CustomDateTime.DF.YMD);
            }

            // The dates are already stored even when this early return leaves the control
            // unfilled, with fill still false.
            if (control == null || controlProperties == null || controlProperties.Length == 0)
            {
                Logger.Error("Данные по контролу отчета незаполнены!");
                return;
            }

            m_link = Convert.ToInt32(control["link"]); // линк контрола
            // Starts equal to the control link. SetSqueryProperty replaces it with the link_up of
            // the value row it picks.
            m_selected_link = Convert.ToInt32(control["link"]); // линк выбранного варианта контрола
            m_name = control["name"].ToString(); // Название контрола
            m_orders = Convert.ToInt32(control["orders"]); // Порядок вывода

            // squeryType selects which prop_code family is read: SQUERY_* rows or QUERY_NASTR_*
            // rows.
            if (squeryType)
            {
                SetSqueryProperty(controlProperties, false);
            }
            else
            {
                SetQueryProperty(controlProperties);
            }
            fill = true;
        }
        
        /// <summary>
        /// Sets only the link and leaves fill false, so a later parser call accepts a value row
        /// whatever the save flag is.
        /// </summary>
        public ReportCommonControl(int link)
        {
            m_link = link;
        }

        public void SetQueryProperty(DataRow[] controlProperties)
        {
            // Rows are handled in list order, and a later row with the same prop_code overwrites
            // an earlier one.
            foreach (DataRow property in controlProperties)
            {
                // Значение
                if (property["prop_code"].ToString().Trim().ToUpper() == "QUERY_NASTR_SQLPARAM")
                {
                    // Every '@' is removed, so "@dDate" is stored as "dDate".
                    m_nastr_code = property["value"].ToString().Replace("@", ""); // имя переменной используемой в запросах
                }
                // Источник
                if (property["prop_code"].ToString().Trim().ToUpper() == "QUERY_NASTR_SOURCE")
                {
                    m_nastr_source = property["value"].ToString();
                }
                // Тип контрола
                if (property["prop_code"].ToString().Trim().ToUpper() == "QUERY_NASTR_CONTROL")
                {
                    m_nastr_control = property["value"].ToString();
                }
                // Сохранено
                if (m_nastr_save || !fill)
                {
                    // Выбранное значение
                    if (property["prop_code"].ToString().Trim().ToUpper() == "QUERY_NASTR_VALUE")
                    {
                        // This branch is reached during construction, where fill is false. Later
                        // it is reached only after a save flag of "1" has been read, possibly from
                        // an earlier row of this same loop. CalcValue reads m_nastr_control, so
                        // the control-type row must already have been read, in this call or an
                        // earlier one.
                        m_nastr_value = CalcValue(property["value"].ToString());
                    }
                }
                if (property["prop_code"].ToString().Trim().ToUpper() == "QUERY_NASTR_SAVE")
                {
                    m_nastr_save = property["value"].ToString().Trim() == "1";
                }
            }
        }

        private string CalcValue(string value)
        {
            string retValue = value;
            // Placeholders are replaced only for DATEBOX controls, compared after trimming and
            // upper-casing; any other value passes through unchanged. The checks run one after
            // another on the current retValue, and a replaced value is a date string that matches
            // none of the later names.
            if (m_nastr_control.ToUpper().Trim() == "DATEBOX")
            {
                if (retValue == "Расчетная дата")
                {
                    // Расчетная дата
                    retValue = m_dateCalc;
                }
                // The current date comes from the machine clock and the current culture's short
                // date format, not from the stored dates.
                if (retValue == "Текущая дата")
                {
                    // Текущая дата
                    retValue = DateTime.Now.ToShortDateString();
                }
                if (retValue == "Начало периода" || retValue == "Начало расч. периода" || retValue == "Начальная дата")
                {
                    // Начало периода
                    retValue = m_dateBegin;
                }
                if (retValue == "Конец периода" || retValue == "Конец расч. периода" || retValue == "Конечная дата")
                {
                    // Конец периода
                    retValue = m_dateEnd;
                }
                if (retValue == "Начало расч. месяца")
                {
                    // Начало расчетного месяца
                    retValue = m_dateCalc;
                    // Keeps the month and year of the calculation date and sets the day to 1. For
                    // example, 15.03.2024 builds "01.3.2024", which parses to 1 March 2024. The
                    // string is day-first, so parsing relies on the current culture reading
                    // day.month.year.
                    retValue = Convert.ToDateTime(String.Format("01.{0}.{1}", Convert.ToDateTime(retValue).Month, Convert.ToDateTime(retValue).Year)).ToShortDateString();
                }
                if (retValue == "Конец расч. месяца")
                {
                    // Конец расчетного месяца
                    retValue = m_dateCalc;
                    String sMonth = Convert.ToDateTime(retValue).Month.ToString();
                    String sYear = Convert.ToDateTime(retValue).Year.ToString();
                    DateTime resultDate = DateTime.Now;
                    // The month number has no leading zero, which matches case labels such as "3"
                    // and "11". Months 1, 3, 5, 7, 8, 10 and 12 get day 31; months 4, 6, 9 and 11
                    // get day 30.
                    switch (sMonth)
                    {
                        case "1": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "3": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "5": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "7": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "8": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "10": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "12": resultDate = Convert.ToDateTime("31." + sMonth + "." + sYear);
                            break;
                        case "4": resultDate = Convert.ToDateTime("30." + sMonth + "." + sYear);
                            break;
                        case "6": resultDate = Convert.ToDateTime("30." + sMonth + "." + sYear);
                            break;
                        case "9": resultDate = Convert.ToDateTime("30." + sMonth + "." + sYear);
                            break;
                        case "11": resultDate = Convert.ToDateTime("30." + sMonth + "." + sYear);
                            break;
                        case "2":
                            // February gets 29 days when the year divided by 4 has no fraction.
                            // For example, 2024/4 = 506 equals its rounding and gives 29.2.2024,
                            // while 2023/4 = 505.75 gives 28.
                            if (Convert.ToInt32(sYear) / 4d == Math.Round(Convert.ToInt32(sYear) / 4d))
                                resultDate = Convert.ToDateTime("29." + sMonth + "." + sYear);
                            else
                                resultDate = Convert.ToDateTime("28." + sMonth + "." + sYear);
                            break;
                    }
                    retValue = resultDate.ToShortDateString();
                }
                if (retValue == "Начало года")
                {
                    // Начало года
                    retValue = m_dateCalc;
                    retValue = Convert.ToDateTime(String.Format("01.01.{0}", Convert.ToDateTime(retValue).Year)).ToShortDateString();
                }
                if (retValue == "Конец года")
                {
                    // Конец года
                    retValue = m_dateCalc;
                    // As with the year start, only the year of the calculation date is kept.
                    retValue = Convert.ToDateTime(String.Format("31.12.{0}", Convert.ToDateTime(retValue).Year)).ToShortDateString();
                }
                if (retValue == "Предыдущий день")
                {
                    // Предыдущий день
                    DateTime dt = Convert.ToDateTime(m_dateCalc);
                    // One day before the stored calculation date, not before today.
                    retValue = dt.AddDays(-1).ToShortDateString();
                }
            }
            return retValue;
        }

        /// <summary>
        /// userValue decides whether value rows with a filled users column are considered. When it
        /// is false, only rows whose users column is DBNull can supply a value.
        /// </summary>
        public void SetSqueryProperty(DataRow[] controlProperties, bool userValue)
        {
            string value = null;
            int squeryLinkUp = -1;
            foreach (DataRow property in controlProperties)
            {
                // Тип
                if (property["prop_code"].ToString().Trim().ToUpper() == "SQUERY_FIELD_SQLTYPE")
                {
                    m_nastr_type = property["value"].ToString();
                }
                // Источник
                if (property["prop_code"].ToString().Trim().ToUpper() == "SQUERY_NASTR_SOURCE")
                {
                    m_nastr_source = property["value"].ToString();
                }
                // Код выборки
                if (property["prop_code"].ToString().Trim().ToUpper() == "SQUERY_NASTR_CODE")
                {
                    m_nastr_code = property["value"].ToString().Replace("@", "");
                }
                // Объект
                if (property["prop_code"].ToString().Trim().ToUpper() == "SQUERY_NASTR_OBJECT")
                {
                    m_nastr_control = property["value"].ToString();
                }
                // Сохранено
                if (m_nastr_save || !fill)
                {
                    // Выбранное значение
                    if (property["prop_code"].ToString().Trim().ToUpper() == "SQUERY_NASTR_VALUE" && (property["users"] == DBNull.Value || userValue))
                    {
                        // The first eligible row sets the value, and a later row replaces it only
                        // if its users column is filled and not "0". With userValue true, a common
                        // row "A" followed by a user row "B" with users 5 yields "B". The reverse
                        // order keeps "B" as well, because the common row's users column is
                        // DBNull.
                        if (String.IsNullOrEmpty(value) || (property["users"] != DBNull.Value && property["users"].ToString().Trim() != "0"))
                        {
                            value = CalcValue(property["value"].ToString());
                            // The link_up of the chosen row is kept so it can become the selected
                            // link; it must convert to an integer.
                            squeryLinkUp = Convert.ToInt32(property["link_up"]);
                        }
                    }
                }
                if (property["prop_code"].ToString().Trim().ToUpper() == "SQUERY_NASTR_SAVE")
                {
                    m_nastr_save = property["value"].ToString().Trim() == "1";
                }
            }
            // The fields change only when a value row was chosen; otherwise the earlier value and
            // selected link stay as they were.
            if (value != null)
                m_nastr_value = value;
            if (squeryLinkUp != -1)
                m_selected_link = squeryLinkUp;
        }
        #region Get\Set
        public int Orders()
        {
            return m_orders;
        }
        public int Link()
        {
            return m_link;
        }
        public int SelectedLink()
        {
            return m_selected_link;
        }
        public String Name()
        {
            return m_name;
        }
        public string ControlType()
        {
            return m_nastr_control;
        }
        public string Code()
        {
            return m_nastr_code;
        }
        /// <summary>
        /// Settable from outside, so a value can be copied from one control to another, as
        /// SqueryUnionOperations does.
        /// </summary>
        public string Value
        {
            get { return m_nastr_value; }
            set { m_nastr_value = value; } 
        }
        public string Source()
        {
            return m_nastr_source;
        }
        public bool Save()
        {
            return m_nastr_save;
        }
        #endregion
    }
}
