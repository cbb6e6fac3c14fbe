/*
 * Maps one metadata row describing a UI element to the matching wrapper control object.
 * CreateControl checks CLASS_NAME first: "grid_class" always gives a grid. Otherwise the trimmed,
 * lower-cased ASPTYPE value picks the control type, and for the text-box types the
 * CONTROL_DICT_METHOD column chooses between two classes. An empty or unknown ASPTYPE returns null
 * instead of throwing, so callers have to handle a null result.
 */
namespace WebBudget
{
    using System;
    using System.Data;

    [Serializable]
    public class ControlBuilder
    {
        /// <summary>
        /// The row must contain CLASS_NAME and ASPTYPE columns, because both are read before any
        /// branch and the DataRow indexer throws for a missing column. A DBNull ASPTYPE becomes an
        /// empty string through ToString.
        /// </summary>
        public static object CreateControl(DataRow dataRow)
        {
            object control;
            string controlClassName = Utils.CellValueToLower(dataRow, "CLASS_NAME");
            string controlASPType = dataRow["ASPTYPE"].ToString().Trim().ToLower();
            // A row without a class name is rejected with an exception, while a missing ASPTYPE
            // only yields null.
            if (Utils.IsStringEmpty(controlClassName))
            {
                throw new Exception("Значение CLASS_NAME не определено.");
            }
            // The grid check comes before any ASPTYPE test, so a grid_class row becomes a WGrid
            // whatever its ASPTYPE holds.
            if (controlClassName == "grid_class")
            {
                control = new WGrid(dataRow);
            }
            else
            {
                if (Utils.IsStringEmpty(controlASPType))
                {
                    control = null;
                }
                else
                {
                    // Comparison is on the lower-cased, trimmed value, so " TextBox " matches
                    // "textbox".
                    switch (controlASPType)
                    {
                        // All seven gc_ kinds share WGridColumn, and all three rc_ kinds share
                        // WRelControl.
                        case "gc_image":
                        case "gc_numeric":
                        case "gc_textbox":
                        case "gc_moneybox":
                        case "gc_combobox":
                        case "gc_datetime":
                        case "gc_checkbox":
                            control = new WGridColumn(dataRow);
                            break;
                        case "rc_textbox":
                        case "rc_textedit":
                        case "rc_datetime":
                            control = new WRelControl(dataRow);
                            break;
                        case "groupbox":
                            control = new WGroupBox(dataRow);
                            break;
                        case "panel":
                            control = new WPanel(dataRow);
                            break;
                        case "webdatetimeedit":
                            control = new WDateEdit(dataRow);
                            break;
                        case "tabcontrol":
                            control = new WTab(dataRow);
                            break;
                        case "tabgrid":
                            control = new WTabGrid(dataRow);
                            break;
                        case "webfilechooser":
                            control = new WFileChooser(dataRow);
                            break;
                        case "webdatechooser":
                            control = new WDateChooser(dataRow);
                            break;
                        case "webnumericedit":
                            control = new WNumericBox(dataRow);
                            break;
                        case "webmaskedit":
                            control = new WMaskEdit(dataRow);
                            break;
                        case "checkbox":
                            control = new WCheckBox(dataRow);
                            break;
                        case "label":
                            control = new WLabel(dataRow);
                            break;
                        case "button":
                            control = new WButton(dataRow);
                            break;
                        case "hr":
                            control = new WLineHR(dataRow);
                            break;
                        case "vr":
                            control = new WLineVR(dataRow);
                            break;
                        case "dropdownlist":
                        case "combobox":
                            control = new WComboBox(dataRow);
                            break;
                        case "webtextbox":
                        case "webtextedit":
                        case "textbox":
                            {
                                // A non-empty dictionary method gives WWebTextBox; an empty one
                                // gives the plain WTextBox. This applies to all three text-box
                                // ASPTYPE values.
                                if (!(Utils.IsStringEmpty(dataRow["CONTROL_DICT_METHOD"])))
                                {
                                    control = new WWebTextBox(dataRow);
                                }
                                else
                                {
                                    control = new WTextBox(dataRow);
                                }
                                break;
                            }
                        // Unrecognised types are not an error here; they come back as null.
                        default:
                            control = null;
                            break;
                    }
                }
            }
            return control;
        }
    }
}
