namespace Allabex.Repmaker
{
    /// <summary>
    /// Настройки отчёта в формате HTML: заголовок документа, ширина таблицы в процентах от ширины
    /// экрана и ширина экрана в точках.
    /// </summary>
    public class HtmlSettings
    {
        public string DocumentTitle = "";
        public int ScalableWidth = 100;
        public int ScreenWidth;
    }
}
