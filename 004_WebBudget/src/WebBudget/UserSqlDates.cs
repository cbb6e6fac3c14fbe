/*
 * Keeps a user's working dates as YMD strings: the current date, the period start and end, the
 * list period choice and a daily-change flag. Each value is read lazily from user settings and
 * written back whenever it is set. Instance caches a single object under "usd", and the
 * constructor runs only when that cache is empty. When daily change is on and the stored current
 * date is not today, the constructor moves the current date to today and recomputes the period.
 * BusinessPeriod turns the three stored dates into DateTime values.
 */
namespace WebBudget
{
    using Allabex.Meta.DomainObjects;
    using System;

    /// <summary>
    /// Represents per user period properties
    /// </summary>
    public class UserSqlDates
    {
        /// <summary>
        /// Private Construct
        /// </summary>
        private UserSqlDates()
        {
            // Nothing is recalculated unless the flag is "1" and the stored current date differs
            // from today. Because Current is then set to today, later constructions on the same
            // day stop here.
            if (ChangeDateEveryDay != "1") return;
            var today = CustomDateTime.ConvertToYMD(DateTime.Today); // current day - 2001-11-25
            if (today == Current) return;
            Current = today;
            var n = DateTime.Now;
            DateTime begin = n;
            DateTime end = n;
            int m = n.Month;
            int y = n.Year;

            // The first character of ListShowPeriod chooses the period. Week runs from seven days
            // ago to now. Choice 4 leaves Begin and End as stored. Any other unlisted choice sets
            // both to now.
            switch (ListShowPeriod[0])
            {
                case '1': //"Текущий месяц":
                    begin = new DateTime(y, m, 1);
                    // December gets its own branch because month 13 cannot be built. Other months
                    // end the day before the next month's first day.
                    end = m == 12 ? new DateTime(y, 12, 31) : new DateTime(y, (m + 1), 1).AddDays(-1);
                    break;

                case '2': //"Неделя":
                    begin = DateTime.Now.AddDays(-7);
                    break;

                case '4': //"Без ограничения":
                    return;

                case '5': //"Текущий квартал":
                    // Rounds the month down to the first month of its quarter. May gives (4/3)*3+1
                    // = 4, so the period runs from April 1 to June 30. A quarter starting in
                    // October ends on December 31.
                    int month = ((m - 1)/3*3 + 1);
                    begin = new DateTime(y, month, 1);
                    end = month > 9 ? new DateTime(y, 12, 31) : new DateTime(y, (month + 3), 1).AddDays(-1);
                    break;

                case '6': //"Текущий год":
                    begin = new DateTime(y, 1, 1);
                    end = new DateTime(y, 12, 31);
                    break;
            }
            Begin = CustomDateTime.ConvertToYMD(begin);
            End = CustomDateTime.ConvertToYMD(end);
        }

        /// <summary>
        /// Returns a <see cref="UserSqlDates"/>
        /// </summary>
        public static UserSqlDates Instance
        {
            get
            {
                const string ck = "usd";

                // An instance is created and cached only when the cache has none; later calls get
                // the cached one.
                var instance = WBCache.Get(ck) as UserSqlDates;

                if (instance == null)
                {
                    instance = new UserSqlDates();

                    WBCache.Set(instance, ck);
                }

                return instance;
            }
        }

        private string m_current = null;

        /// <summary>
        /// Gets or sets the Current [YMD format] <see cref="UserSqlDates"/>
        /// </summary>
        public string Current
        {
            get
            {
                // The first read loads the value from user settings and keeps it in the field. The
                // setter updates both the field and the stored setting.
                if (m_current != null) return m_current;

                m_current = UsersSettings.GetObjPropValue("NASTR_RASH_DATE", "DATE_VALUE", 0);
                return m_current;
            }

            set
            {
                m_current = value;
                UsersSettings.SetValue("NASTR_RASH_DATE", "DATE_VALUE", value, 0);
            }
        }

        private string m_begin = null;

        /// <summary>
        /// Gets or sets the Begin [YMD format] <see cref="UserSqlDates"/>
        /// </summary>
        public string Begin
        {
            get
            {
                if (m_begin != null) return m_begin;

                m_begin = UsersSettings.GetObjPropValue("NASTR_BEGIN_DATE", "DATE_VALUE", 0);
                return m_begin;
            }

            set
            {
                m_begin = value;
                UsersSettings.SetValue("NASTR_BEGIN_DATE", "DATE_VALUE", value, 0);
            }
        }

        private string m_end = null;

        /// <summary>
        /// Gets or sets the End [YMD format] <see cref="UserSqlDates"/>
        /// </summary>
        public string End
        {
            get
            {
                if (m_end != null) return m_end; 
                 
                m_end = UsersSettings.GetObjPropValue("NASTR_END_DATE", "DATE_VALUE", 0);
                return m_end;
            }

            set
            {
                m_end = value;
                UsersSettings.SetValue("NASTR_END_DATE", "DATE_VALUE", value, 0);
            }
        }

        private string m_listShowPeriod = null;

        /// <summary>
        /// Gets or sets the ListShowPeriod <see cref="UserSqlDates"/>
        /// </summary>
        public string ListShowPeriod
        {
            get
            {
                if (m_listShowPeriod != null) return m_listShowPeriod;

                m_listShowPeriod = UsersSettings.GetObjPropValue("NASTR_SHOW_DOC_SPISOK", "CASE_VALUE", 0);
                return m_listShowPeriod;
            }

            set
            {
                m_listShowPeriod = value;
                UsersSettings.SetValue("NASTR_SHOW_DOC_SPISOK", "CASE_VALUE", value, 0);
            }
        }

        private string m_changeDateEveryDay = null;

        /// <summary>
        /// Gets or sets the ChangeDateEveryDay <see cref="UserSqlDates"/>
        /// </summary>
        public string ChangeDateEveryDay
        {
            get
            {
                if (m_changeDateEveryDay != null) return m_changeDateEveryDay;

                m_changeDateEveryDay = UsersSettings.GetObjPropValue("NASTR_RASH_CHANGE_DATE", "BIT_VALUE", 0);
                return m_changeDateEveryDay;
            }

            set
            {
                m_changeDateEveryDay = value;
                UsersSettings.SetValue("NASTR_RASH_CHANGE_DATE", "BIT_VALUE", value, 0);
            }
        }

        /// <summary>
        /// Gets the <see cref="BusinessPeriodOutcome"/>
        /// </summary>
        public static BusinessPeriodOutcome BusinessPeriod
        {
            get
            {
                // Each stored YMD date is converted to day-month-year text and read back with
                // DateTime.Parse, which uses the current culture.
                return new BusinessPeriodOutcome { 
                    CurrentDate = DateTime.Parse(CustomDateTime.ConvertToDMYP(Instance.Current, CustomDateTime.DF.YMD)),
                    BeginDate = DateTime.Parse(CustomDateTime.ConvertToDMYP(Instance.Begin, CustomDateTime.DF.YMD)),
                    EndDate = DateTime.Parse(CustomDateTime.ConvertToDMYP(Instance.End, CustomDateTime.DF.YMD))
                };
            }
        }
    }
}
