using System.Data;
using System.Web.UI;

namespace WebBudget
{
    /// <summary>
    /// Экранные формы на основе таблицы basises
    /// </summary>
    public class Basises
    {
        /// <summary>
        /// Список контролов относящихся  к этой таблице
        /// </summary>
        DataTable controlList;

        /// <summary>
        /// Коллекция контроллов (Document controls)
        /// </summary>
        FormControls m_controls;

        /// <summary>
        /// Алиас гридов на форме
        /// </summary>
        string m_alias;
        /// <summary>
        /// Конструктор. В нем мы загружаем схему формы создаем список необходимых контролов
        /// </summary>
        public Basises(string alias)
        {
            m_alias = alias;
            FormSchema schema = FormSchema.GetSchema("basises");
            controlList = schema.EditFields;
            // Must run before GetControls below, which builds the controls from controlList, so
            // the grid row has to be in it already.
            AddRecordForGridToSchema();
            m_controls = FormControls.GetControls(controlList, null);
        }

        /// <summary>
        /// Добавляем запись про грид к схеме редактируемых контролов. На данной форме грид входит в состав формы
        /// и поэтому описание грида необходимо добавить. На других формах в редактируемой таблице FORM_CONTROLS грида нет, 
        /// поэтому поднимать его приходится в режиме закладки Вид - Все контролы 
        /// </summary>
        private void AddRecordForGridToSchema()
        {
            // A layout that already has a grid row keeps it, and no second grid is added.
            if (controlList.Select("CLASS_NAME='GRID_CLASS' OR CLASS_NAME='grid_class'").Length > 0)
            {
                return;
            }
            DataRow newRow=controlList.NewRow();
            newRow["obj_code"] = "grid";
            newRow["CLASS_NAME"] = "GRID_CLASS";
            newRow["VISIBLE"] = "2";
            newRow["ATTRIBUTES"] = "style=overflow:hidden;table-layout:fixed;z-index:109;position:relative;left:0px;top:20px;font-family:Verdana;font-size:8pt;\r\n WIDTH=100% \r\n Height=100% \r\n AutoSize=false";
            newRow["FIELD_ALIAS"] = m_alias;
            newRow["ORDERS"] = "100";
            // The values of newRow are added as a fresh row; columns not set here keep the
            // defaults NewRow gave them.
            controlList.Rows.Add(newRow.ItemArray);
        }
        /// <summary>
        /// Метод, рисующий содержимое формы на основе полученного ранее DataTable.
        /// </summary>
        public void Draw(Control container)
        {
            foreach (ControlTemplate item in m_controls)
            {
                // Each control gets the whole collection before it draws, so it can reach the
                // other controls on the form.
                item.DocumentControls = m_controls;
                item.Draw(container);
            }
        }
        /// <summary>
        ///  Метод заполнения грида (грида в элементе, который является дочерним)
        /// </summary>
        public void Fill(DataTable basisTable)
        {
            foreach (WGrid item in m_controls.GridsList)
            {
                // Every grid gets the same table.
                item.Source = basisTable;
            }
        }
    }
}
