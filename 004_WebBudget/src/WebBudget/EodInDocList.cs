/*
 * Turns a DataTable of incoming documents into an ExtJS grid model with a toolbar, and does all of
 * it in the constructor. The constructor stores the table and then calls BuildGridModel. That
 * method walks the generated columns and looks up each column's caption and type through the two
 * lookup helpers. From those it picks the renderer, alignment and editability, and it records the
 * hidden '~h_' column as CloseCode. Finally it loads the rows as client-side array data.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using Allabex.Webservice.Lib;
using ExtJSPattern;

namespace WebBudget
{
    public class EodInDocList 
    {
        public EodInDocList(string objCode, string docTitle, DataTable table)
        {
            _data = table;
            _docTitle = docTitle;
            ObjectCode = objCode;
            // BuildGridModel reads _data through the lookup helpers, so the table must be assigned
            // before this call.
            BuildGridModel();
        }

        public string GetColumnTitle(string key)
        {
            // A column missing from the table gets an empty header instead of an exception.
            // Otherwise the result is the column's Caption, which a DataTable returns as the
            // column name when no caption was set.
            if (!_data.Columns.Contains(key)) return string.Empty;

            return _data.Columns[key].Caption;
        }

        public Type GetColumnDataType(string key)
        {
            // Null for an unknown column means none of the type checks in BuildGridModel match, so
            // that column keeps the default renderer.
            if (!_data.Columns.Contains(key)) return null;
            return _data.Columns[key].DataType;
        }

        private void BuildGridModel()
        {
            this.GridModel = new ExtGridModel(_data);
            foreach (ExtColumn column in GridModel.ExtColumnModel)
            {
                string fieldName = column.dataIndex;
                column.header = GetColumnTitle(fieldName);

                //Если разрешено редактировать только поле 'Признак отбора для корректировки'
                column.editable = Utils.IsStringsEqual(fieldName, "checked");
                column.menuDisabled = true;

                //Для отдельных полей привязка рендериров 
                if (GetColumnDataType(fieldName) == typeof(bool) && Utils.IsStringsEqual(fieldName, "checked"))
                {
                    // Only a bool column named 'checked' becomes the checkbox column. A 'checked'
                    // column of another type stays editable but keeps its caption and default
                    // renderer.
                    column.header = "M";
                    column.crenderer = "extColumn_checkboximage";
                    column.imgData = "images/unchecked.gif,images/checked.gif,images/middle.gif";
                    column.align = "center";
                    column.hideable = false;//Поле, которое нельзя скрыть
                }

                if (GetColumnDataType(fieldName) == typeof(DateTime))
                {
                    column.crenderer = "extColumn_datetime";
                    column.format = "d.m.Y";
                    column.align = "right";
                }

                if (GetColumnDataType(fieldName) == typeof(decimal) && !Utils.IsStringsEqual(fieldName, "checked"))
                {
                    column.crenderer = "extColumn_moneybox";
                    column.align = "right";
                }

                //Получить поле, по которому осуществляется выборка данных для корректировки
                if (fieldName.StartsWith("~h_"))
                {
                    column.hidden = true;
                    column.hideable = false;//Поле, которое нельзя скрыть
                    // If several columns start with '~h_', the last one in column order ends up in
                    // CloseCode.
                    this.CloseCode = fieldName;
                }

            }

            //Источник данных для таблицы
            this.GridModel.m_sourceMode = ExtGridModel.SOURCEMODE.CLIENT;
            // The array data is built after the loop, from the column model as configured above.
            this.GridModel.ArrData = ExtGridModel.GetArrayData(_data, this.GridModel.ExtColumnModelOBJ);
            ExtToolBar toolbar = new ExtToolBar();
            // The menu handlers are client-side script calls passed as strings.
            toolbar.AddMenu("IMPORT", "Принять документы", "IMPORT", "Import();");
            toolbar.AddMenu("GALKA", "Инверсия", "GALKA", "GridSelectAllm();");
            this.GridModel.ExtToolBar = toolbar;
            
        }

        private DataTable _data;
        public ExtGridModel GridModel;

        private string _docTitle;
        public string CloseCode;
        public string ObjectCode;
    }
}
