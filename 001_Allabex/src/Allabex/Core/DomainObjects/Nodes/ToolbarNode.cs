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
    }

    /// <summary>
    /// Кнопка панели инструментов объекта.
    /// </summary>
    public class ToolbarNode : INavigationItem
    {
        public string OriginalCode { get; set; }
        public string GateCode { get; set; }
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
