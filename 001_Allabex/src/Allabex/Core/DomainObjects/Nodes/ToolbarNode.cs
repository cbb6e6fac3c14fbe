namespace Allabex.Core.DomainObjects.Nodes
{
    public enum UINodeStyle
    {
        Button,
        Separator,
        OptionButton,
        RadioButton
    }

    /// <summary>
    /// Доступность пункта: DontCare - пункт недоступен пользователю.
    /// </summary>
    public enum AccessMask
    {
        DontCare,
        Allow
    }

    /// <summary>
    /// Пункт навигации (меню, панели инструментов).
    /// </summary>
    public interface INavigationItem
    {
        UINodeStyle NodeStyle { get; }
        string Code { get; }
        string Name { get; }

        /// <summary>
        /// Доступ к пункту (1 - отмечен/доступен).
        /// </summary>
        int Access { get; }
    }

    /// <summary>
    /// Кнопка панели инструментов объекта.
    /// </summary>
    public class ToolbarNode : INavigationItem
    {
        public string OriginalCode { get; set; }
        public string GateCode { get; set; }

        public string Code
        {
            get { return OriginalCode; }
        }

        public string Name { get; set; }
        public string Image { get; set; }

        /// <summary>
        /// Действие кнопки в веб-клиенте (JS или XML функций).
        /// </summary>
        public string PluginNameWeb { get; set; }
        public UINodeStyle NodeStyle { get; set; }

        /// <summary>
        /// Биты прав объекта, нужные кнопке.
        /// </summary>
        public int Access { get; set; }
        public AccessMask Mask { get; set; }
    }
}
