using AjaxPro;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using System.Web.SessionState;
using Infragistics.WebUI.UltraWebNavigator;
using System.Data.SqlClient;
using WebBudget;
namespace SaveLoadDocs
{
    /// <summary>
    /// Класс копирования datagrid в шаблон.
    /// </summary>
    public class chbxTempl : System.Web.UI.ITemplate
    {
        /// <summary>
        /// Each cell built from this template holds one unnamed CheckBox.
        /// </summary>
        public chbxTempl()
        {
        }
        /// <summary>
        /// Создание элементов.
        /// </summary>
        /// <param name="container">Конроллер-владелец.</param>
        public void InstantiateIn(System.Web.UI.Control container)
        {
            CheckBox box = new CheckBox();
            container.Controls.Add(box);
        }
        /// <summary>
        /// Нажатие на кнопку чб.
        /// </summary>
        /// <param name="sender">Кто вызвал событие (кнопка).</param>
        /// <param name="e">Не используемые внешние данные.</param>
        private void b_Click(object sender, System.EventArgs e)
        {
            Button b = sender as Button;
            // The TextBox is assumed to be the first control in the button's parent.
            TextBox t = b.Parent.Controls[0] as TextBox;
            string s = t.Text;
        }
        /// <summary>
        /// Копирование в элемент.
        /// </summary>
        /// <param name="sender">Кто вызвал событие (текстбокс).</param>
        /// <param name="e">Не используемые внешние данные.</param>
        private void tb_DataBinding(object sender, System.EventArgs e)
        {
            TextBox t = sender as TextBox;
            System.Web.UI.Control g = t.NamingContainer;
            // Every bound TextBox receives the fixed text "Name", whatever the data item holds.
            t.Text = "Name";
        }
    }
}
