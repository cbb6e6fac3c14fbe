namespace WebBudget
{
    /// <summary>
    /// Разбор КБК из назначения платежа в новом режиме: разбор выполняет сервер
    /// (процедура dbo.aps_kbk_parse, заполняющая #aps_kbk), здесь строится скрипт её вызова.
    /// </summary>
    public class RazborKBK
    {
        /// <summary>
        /// Скрипт разбора назначения платежа записи link; пустое назначение - пустая строка.
        /// </summary>
        public string GetScriptsForSqlServer(string purpose, int link)
        {
            if (Utils.IsStringEmpty(purpose))
            {
                return string.Empty;
            }
            return string.Format("EXEC dbo.aps_kbk_parse @cText = '{0}', @nLink = {1}", purpose.Replace("'", "''"), link);
        }
    }
}
