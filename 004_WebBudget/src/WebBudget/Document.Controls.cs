using System;
using System.Data;
using System.Linq;
using System.Web.UI;

namespace WebBudget
{
    /// <summary>
    /// Документ как форма из серверных элементов управления (IForm): элементы строятся по строкам
    /// полей схемы объекта, рисуются в контейнер страницы и заполняются данными документа.
    /// </summary>
    public partial class Document : IForm
    {
        private FormSchema m_fieldsSchema;
        private FormControls m_formControls;

        /// <summary>
        /// Схема объекта строками полей и свойствами (по ней строятся элементы формы)
        /// </summary>
        FormSchema IForm.Schema
        {
            get { return m_fieldsSchema ?? (m_fieldsSchema = FormSchema.GetSchema(Code)); }
        }

        FormControls IForm.Controls
        {
            get
            {
                if (m_formControls == null)
                    m_formControls = FormControls.GetControls(((IForm)this).Schema.EditFields, this);
                return m_formControls;
            }
        }

        ExtToolBar IForm.extToolBar
        {
            get { return ExtToolbar; }
            set { ExtToolbar = value; }
        }

        private FormControls FormControls
        {
            get { return ((IForm)this).Controls; }
        }

        /// <summary>
        /// Данные документа загружаются и остаются в нём (кешируются вместе с документом)
        /// </summary>
        public void CacheData()
        {
            m_data = Data;
        }

        /// <summary>
        /// Штамп документа, полученный при чтении, в колонку stamp первой таблицы данных
        /// </summary>
        void IForm.CorrectDocumentStamValue()
        {
            DataTable first = Data.Values.Tables.Count < 2 ? null : Data.Values.Tables[1];
            if (first != null && first.Rows.Count > 0 && first.Columns.Contains("stamp"))
                FormData.SetValueToDataRow(first.Rows[0], "stamp", Data.DocEditOutcome.Stamp);
        }

        /// <summary>
        /// Рисует элементы формы в контейнер
        /// </summary>
        public void Draw(Control container)
        {
            foreach (ControlTemplate ct in FormControls)
            {
                ct.DocumentControls = FormControls;
                ct.Draw(container);
            }
        }

        /// <summary>
        /// Заполняет элементы формы данными документа: поля - первой строкой своей таблицы, таблицы - всей таблицей
        /// </summary>
        public void Fill()
        {
            foreach (ControlTemplate ct in FormControls)
            {
                if (ct is WGrid)
                {
                    (ct as WGrid).Source = Data.CurrentTable(ct.Alias);
                    continue;
                }
                if (ct is WGridColumn || Utils.IsStringEmpty(ct.FieldData) || Utils.IsStringEmpty(ct.Alias))
                    continue;
                object text = Data.GetValue(ct.FieldData, ct.Alias);
                object value = Utils.IsStringEmpty(ct.FieldKey) ? text : Data.GetValue(ct.FieldKey, ct.Alias);
                ct.SetContent(new ControlContent(Convert.ToString(text), value));
            }
        }

        /// <summary>
        /// Содержимое одного элемента формы (не таблицы): в элемент и в данные документа
        /// </summary>
        public void SaveNoGridOneControl(string objCode, string text, object value)
        {
            ControlTemplate ct = FormControls[objCode] as ControlTemplate;
            if (ct == null)
                throw new Exception(string.Format("Не найден элемент формы [{0}]", objCode));
            ControlContent content = new ControlContent(text, value);
            ct.SetContent(content);
            Data.SetContent(content, ct);
        }

        /// <summary>
        /// Коды закладок формы через запятую
        /// </summary>
        public static string TabIDs(FormControls controls)
        {
            return string.Join(",", controls.TabsList.Cast<ControlTemplate>().Select(ct => ct.ObjCode).ToArray());
        }

        /// <summary>
        /// Таблицы формы: код:порядок таблицы данных, через точку с запятой
        /// </summary>
        public static string FullGridIDsInfo(Document document)
        {
            return string.Join(";", document.FormControls.GridsList.Cast<WGrid>().Select(grid => string.Format("{0}:{1}", grid.ObjCode, grid.Alias)).ToArray());
        }

        /// <summary>
        /// Id полей формы на странице через запятую
        /// </summary>
        public static string ControlIDs(FormControls controls)
        {
            return string.Join(",", controls.Cast<ControlTemplate>().Where(ct => !Utils.IsStringEmpty(ct.FieldData) && !(ct is WGridColumn)).Select(ct => ct.ControlNameFieldData).ToArray());
        }
    }
}
