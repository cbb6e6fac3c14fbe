/*
 * Wraps an Infragistics WebCombo as a project control built from a DataRow. The constructor
 * applies fixed script, image, size and font settings, then fills the list by parsing the
 * inherited PseudoDictMethod text. getdictarray fills rows from an inline value#text list, and
 * getdict loads a dictionary through DictionaryManager. GetContent, SetContent, Value and Text
 * work on the selected row's first cell or fall back to the typed display value, and the setters
 * add a row when nothing matches. Draw hooks the client change handler and stores the lost-focus
 * script in a hidden field.
 */
using System;
using System.Data;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;

using Infragistics.WebUI.WebCombo;
using Infragistics.WebUI.UltraWebGrid;
using Allabex.WCF.Common.Functions;

namespace WebBudget
{
    /// <summary>
    /// Описывает контрол справочника, использующийся в данном проекте.
    /// </summary>
    [Serializable]
    public class WWebComboBox : ControlTemplate
    {
        #region construction

        public WWebComboBox(DataRow dataRow)
            : base(dataRow)
        {
            // ThisControl is assigned first, and every setting below casts it back to WebCombo.
            ThisControl = new WebCombo();

            (ThisControl as WebCombo).JavaScriptFileName = "ks_scripts/ig_webcombo3_1.js";
            (ThisControl as WebCombo).JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";

            (ThisControl as WebCombo).DropImage1 = "images/ig/ig_cmboDown1.bmp";
            (ThisControl as WebCombo).DropImage2 = "images/ig/ig_cmboDown2.bmp";
            (ThisControl as WebCombo).DropImageXP1 = "images/ig/ig_cmboDownXP1.bmp";
            (ThisControl as WebCombo).DropImageXP2 = "images/ig/ig_cmboDownXP2.bmp";
            (ThisControl as WebCombo).DropDownLayout.RowSelectors = RowSelectors.Yes;

            (ThisControl as WebCombo).DropDownLayout.ColWidthDefault = Unit.Pixel(100);
            (ThisControl as WebCombo).DropDownLayout.DropdownWidth = Unit.Pixel(145);
            (ThisControl as WebCombo).DropDownLayout.DropdownHeight = Unit.Pixel(200);            
            
            (ThisControl as WebCombo).DropDownLayout.Pager.AllowPaging = false;

            (ThisControl as WebCombo).Editable = true;

            (ThisControl as WebCombo).BorderStyle = BorderStyle.Solid;
            (ThisControl as WebCombo).BorderWidth = Unit.Pixel(1);

            (ThisControl as WebCombo).EnableViewState = false;
            // One FontUnit instance sets 8pt for the box and for the frame, header and row styles
            // of the drop-down.
            FontUnit font = FontUnit.Point(8);
            (ThisControl as WebCombo).Font.Size = font;
            (ThisControl as WebCombo).Font.Name = "Verdana";
            (ThisControl as WebCombo).DropDownLayout.FrameStyle.Font.Size = font;
            (ThisControl as WebCombo).DropDownLayout.FrameStyle.Font.Name = "Verdana";
            (ThisControl as WebCombo).DropDownLayout.HeaderStyle.Font.Size = font;
            (ThisControl as WebCombo).DropDownLayout.HeaderStyle.Font.Name = "Verdana";
            (ThisControl as WebCombo).DropDownLayout.RowStyle.Font.Size = font;
            (ThisControl as WebCombo).DropDownLayout.RowStyle.Font.Name = "Verdana";
            (ThisControl as WebCombo).DropDownLayout.RowStyle.Height = Unit.Pixel(11);

            // пробуем спарсить строку на checkpoint
            string lwr = PseudoDictMethod;

            // Expected text is name#parameterstart#p1#parameterseparator#p2#parameterend#. For
            // example,
            // getdict#parameterstart#'D'#parameterseparator#'N'#parameterseparator#'C'#parameterend#
            // gives the name getdict and three parameters. Without the start marker the split has
            // one piece, and the combo stays empty.
            string[] afterLevel1 = lwr.Split(new string[] { "#parameterstart#" }, StringSplitOptions.None);
            if (afterLevel1.Length == 1)
                return;
            string afterName = afterLevel1[0]; // часть после имени и до параметров
            string[] midParams = afterLevel1[1].Split(new string[] { "#parameterend#" }, StringSplitOptions.None);
            string[] parameters = midParams[0].Split(new string[] { "#parameterseparator#" }, StringSplitOptions.None);
            // Only the name is compared case-insensitively; parameters keep their case. Any other
            // name leaves the combo unfilled.
            switch (afterName.ToLower())
            {
                case "getdictarray":
                    // формат параметров #parameterstart# 'значения'#parameterend#
                    string dictValues = parameters[0].TrimEnd('\'').TrimStart('\'');
                    FillByParse(dictValues);
                    break;
                case "getdict":
                    // запрос должен удовлетворять этой функции, иначе будет эксепшен
                    // формат параметров #parameterstart#DICT_CODE,'display','value','filter'#parameterend#
                    FillByQuery(parameters);
                    break;
            }
            
        }

        /// <summary>
        /// Parameters are: 0 dictionary code, 1 display column list, 2 value column list, and
        /// optionally 3 client filter and 4 bUseRefNastr. Optional ones that are absent become
        /// empty strings.
        /// </summary>
        private void FillByQuery(string[] parameters)
        {
            try
            {
                // заполняем по параметрам
                string dictionaryCode = parameters[0].TrimEnd('\'').TrimStart('\'');
                // Spaces are removed before splitting on commas, so 'NAME, CODE' gives NAME and
                // CODE.
                string columnName = parameters[1].TrimEnd('\'').TrimStart('\'').Replace(" ", "");
                string[] arrName = columnName.Split(',');
                string valueName = parameters[2].TrimEnd('\'').TrimStart('\'').Replace(" ", "");
                string[] arrValue = valueName.Split(',');
                DictionaryParametrs dictParams = new DictionaryParametrs() 
                        { DictionaryCode = dictionaryCode, ControlValue = "", SelectedLinks = "", 
                        ClientFilter = parameters.Length >= 4 ? parameters[3].TrimEnd('\'').TrimStart('\'') : "", 
                        bUseRefNastr = parameters.Length >= 5 ? parameters[4].TrimEnd('\'').TrimStart('\'') : "",
                        Query = "", CallerCode = "" 
                    };
                
                // Rows are loaded, then filtered with the same parameter object, and the filtered
                // table is the one bound to the combo.
                DataTable dt = DictionaryManager.LoadDictionary(dictParams);
                // фильтруем строки справочника
                dt = DictionaryManager.FilterRecords(dictParams, dt);
                DataTable dictTable = new DataTable();
                dictTable.Columns.Add("value", typeof(string));
                dictTable.Columns.Add("text", typeof(string));
                foreach (DataRow row in dt.Rows)
                {
                    dictTable.Rows.Add(row[arrName[0]], row[arrName[0]]);
                }
                WebCombo webCombo = ThisControl as WebCombo;
                if (dt != null)
                {
                    webCombo.DataSource = dt;
                    webCombo.DataBind();
                }
            }
            catch (System.Exception ex)
            {
                // The failure is logged with the control's ToString text and rethrown, so the
                // constructor fails as well.
                string failMsg = string.Format("Ошибка при заполнении комбо (wwebcombobox)[{0}]", ToString());
                Allabex.WCF.Common.Functions.Logger.Error(failMsg, ex);
                throw;
            }
        }

        /// <summary>
        /// устаревшая функция, пока сохраняем
        /// </summary>
        /// <param name="dictValues"></param>
        private void FillByParse(string dictValues)
        {
            // Entries are separated by '@', each written as "value"#"text". For example,
            // "1"#"One"@"2"#"Two"@ adds rows 1/One and 2/Two.
            try
            {
                //формат записи "value"#"text"@
                string[] values = dictValues.Split("@".ToCharArray());

                WebCombo webCombo = ThisControl as WebCombo;
                // A single column keyed value holds both parts: the cell Value gets the first
                // part, and its Text gets the second.
                webCombo.Columns.Add("value", "Значения");
                webCombo.Columns[0].Key = "value";

                foreach (string keypair in values)
                {
                    string[] pair = keypair.Replace("\"", "").Split("#".ToCharArray());
                    // Entries that do not split into exactly two parts are skipped. This includes
                    // the empty piece after a trailing '@' and any entry with an extra '#'.
                    if (pair.Length == 2)
                    {
                        webCombo.Rows.Add();
                        UltraGridCell cell = webCombo.Rows[webCombo.Rows.Count - 1].Cells[0];

                        cell.Value = pair[0];
                        cell.Text = pair[1];
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The error is logged and rethrown, as in FillByQuery.
                Allabex.WCF.Common.Functions.Logger.Error("Ошибка при заполнении комбо (wwebcombobox)", ex);
                throw;
            }
        }

        #endregion

        #region overriden methods

        /// <summary>
        /// Returns the selected row's first-cell text and value. With no selection, both come from
        /// the typed DisplayValue.
        /// </summary>
        public override ControlContent GetContent()
        {
            var combo = ThisControl as WebCombo;

            UltraGridRow selected = combo.SelectedRow;
            if (selected != null)
            {
                return new ControlContent(selected.Cells[0].Text, selected.Cells[0].Value);
            }
            else
            {
                return new ControlContent(combo.DisplayValue, combo.DisplayValue);
            }
        }

        /// <summary>
        /// Empty text changes nothing. Otherwise the row with matching text is selected, and
        /// unknown text is appended as a new row whose value and text are equal, then selected.
        /// </summary>
        public override void SetContent(ControlContent controlContent)
        {
            if (!Utils.IsStringEmpty(controlContent.Text))
            {
                var combo = ThisControl as WebCombo;
                var text = controlContent.Text;
                UltraGridCell cell = combo.FindByText(text);
                if (cell != null)
                {
                    combo.SelectedRow = cell.Row;
                }
                else
                {
                    combo.Rows.Add();
                    UltraGridCell newCell = combo.Rows[combo.Rows.Count - 1].Cells[0];
                    newCell.Value = text;
                    newCell.Text = text;
                    combo.SelectedRow = newCell.Row;
                }
            }
        }

        /// <summary>
        /// The getter prefers the selected row's first-cell value. The setter ignores null and
        /// matches on value.ToString(); an appended row keeps the original object as Value and its
        /// string form as Text.
        /// </summary>
        public override object Value
        {
            get
            {
                var combo = ThisControl as WebCombo;
                UltraGridRow selected = combo.SelectedRow;
                if (selected != null)
                    return selected.Cells[0].Value;
                return combo.DisplayValue;
            }
            set
            {
                if (value != null)
                {
                    var combo = ThisControl as WebCombo;
                    UltraGridCell cell = combo.FindByValue(value.ToString());
                    if (cell != null)
                    {
                        combo.SelectedRow = cell.Row;
                    }
                    else
                    {
                        combo.Rows.Add();
                        UltraGridCell newCell = combo.Rows[combo.Rows.Count - 1].Cells[0];
                        newCell.Value = value;
                        newCell.Text = value.ToString();
                        combo.SelectedRow = newCell.Row;
                    }
                }
            }
        }

        /// <summary>
        /// The getter always returns DisplayValue, even when a row is selected. The setter matches
        /// by text and, when nothing matches, appends a row using the same string for value and
        /// text.
        /// </summary>
        public override string Text
        {
            get
            {
                var combo = ThisControl as WebCombo;
                return combo.DisplayValue;
            }
            set
            {
                var combo = ThisControl as WebCombo;
                UltraGridCell cell = combo.FindByText(value);
                if (cell != null)
                {
                    combo.SelectedRow = cell.Row;
                }
                else
                {
                    combo.Rows.Add();
                    UltraGridCell newCell = combo.Rows[combo.Rows.Count - 1].Cells[0];
                    newCell.Value = value;
                    newCell.Text = value;
                    combo.SelectedRow = newCell.Row;
                }
            }
        }

        public override void Draw(Control placeHolder)
        {
            (ThisControl as WebCombo).Height = Unit.Pixel(20);

            base.Draw(placeHolder);

            // особая обработка для выпадного списка: 
            // выпадной список вызывает событие SelectedChange,
            // события при этом срабатывают в следующем порядке:
            // LostFocus, SelectedChange, "управляемые" события
            // "управляемые" события переопределяют LostFocus
            (ThisControl as WebCombo).ClientSideEvents.AfterSelectChange = "cmbx_OnChanged";
            // ControlLostFocus is passed through PseudoFunctions, then the markers become call
            // syntax. For example, f#parameterstart#a#parameterseparator#b#parameterend# becomes
            // f(a,b).
            string parsedText = XMLParserUserFunction.PseudoFunctions(ControlLostFocus);
            parsedText = parsedText.Replace("#parameterstart#", "(")
                                   .Replace("#parameterend#", ")")
                                   .Replace("#parameterseparator#", ",");
            // The field name is ControlNameFieldData with each '_' replaced by 'x', plus
            // _cmbx_OnChanged; for example, A_B gives AxB_cmbx_OnChanged. The field is added to
            // the same placeholder that the control was drawn into.
            Utils.CreateHiddenField(string.Format("{0}_cmbx_OnChanged", ControlNameFieldData.Replace("_", "x")), parsedText, placeHolder.Controls);
        }

        #endregion overriden methods
    }
}
