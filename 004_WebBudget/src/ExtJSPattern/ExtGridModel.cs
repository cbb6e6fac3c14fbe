/*
 * Describes a grid for the client: its column model, toolbar, size, title, filter text, page size
 * and data source mode. Its static helpers turn a DataTable or DataView into page data, either as
 * JavaScript object-literal text or as a list of row value lists. The column model is built from
 * the table schema in the constructor. Column settings, hidden columns and tab order all go
 * through that column model, and applying column settings also copies their page size into
 * PageSize. Column, filter and sort settings are stored as text files, one path per grid ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace ExtJSPattern
{
    public class ExtGridModel
    {
        private WebBudget.ExtToolBar m_extToolBar;
        private ExtColumnModel m_extColumnModel;
        private object m_arrDATA;
        private string m_height="";
        private string m_width="";
        private string m_title="";
        private string m_proxyURL="";
        private string m_ID="";
        private string m_settsID="";
        private string m_statusBarText = "";
        private string m_strFilterValue = "";
        private string m_listParamsCacheID = "";
        /// <summary>
        /// Zero means "not set yet"; the PageSize getter then loads the value from settings and
        /// caches it here.
        /// </summary>
        private int m_pageSize;
        private bool m_isExistRowNumberer = true;
        /// <summary>
        /// Left unassigned, this is SERVER, because that is the enum's first member (value 0).
        /// </summary>
        public SOURCEMODE m_sourceMode;
        
        public enum SOURCEMODE
        {
            SERVER,
            CLIENT,
            CLIENTPAGING
        };
        
        /// <summary>
        /// Leaves the column model null, so any member that delegates to it needs an instance built
        /// from a DataTable or DataView instead.
        /// </summary>
        public ExtGridModel() { }

        /// <summary>
        /// Builds the columns from the view's underlying Table, so the view's row filter and sort
        /// have no effect on the column model.
        /// </summary>
        public ExtGridModel(DataView dataView)
            : this(dataView.Table)
        {
        }

        public ExtGridModel(DataTable dataTable)
        {
            m_extColumnModel = new ExtColumnModel(dataTable);
        }

        public object ArrData
        {
            get
            {
                return m_arrDATA;
            }
            set
            {
                m_arrDATA = value;
            }
        }

        public List<ExtColumn> ExtColumnModel
        {
            get
            {
                return m_extColumnModel.itemsColumnModel;
            }
        }

        public ExtColumnModel ExtColumnModelOBJ
        {
            get
            {
                return m_extColumnModel;
            }
        }

        public WebBudget.ExtToolBar ExtToolBar
        {
            get
            {
                return m_extToolBar;
            }
            set
            {
                m_extToolBar = value;
            }
        }

        public bool IsExistRowNumberer
        {
            get
            {
                return m_isExistRowNumberer;
            }
            set
            {
                m_isExistRowNumberer = value;
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        public string StatusBarText
        {
            get
            {
                return m_statusBarText;
            }
            set
            {
                m_statusBarText = value;
            }
        }

        public string SettsID
        {
            get
            {
                return m_settsID;
            }
            set
            {
                m_settsID = value;
            }
        }

        public string StrFilterValue
        {
            get
            {
                return m_strFilterValue;
            }
            set
            {
                m_strFilterValue = value;
            }
        }

        public string ListParamsCacheID
        {
            get
            {
                return m_listParamsCacheID;
            }
            set
            {
                m_listParamsCacheID = value;
            }
        }

        /// <summary>
        /// If no size was set, the getter reads a settings value through a domain command and
        /// caches the result. An empty setting gives 20; otherwise Convert.ToInt32 is applied, so
        /// "50" gives 50 and non-numeric text throws. If the setting itself yields 0, the cache
        /// stays 0 and every read repeats the lookup.
        /// </summary>
        public int PageSize
        {
            get
            {
                if (m_pageSize != 0)
                {
                    return m_pageSize;
                }

                Allabex.Core.Data.CommandArguments commandArguments = Allabex.Core.Data.CommandArgumentsBuilder.Create(new object[] { "NASTR_LIST_RECORDS_COUNT", "INT_VALUE" });
                commandArguments.DisableLicensing();
                Allabex.Core.DomainObjects.Settings.ObjProperty objProperty = Allabex.Webservice.Lib.DomainProxy<Allabex.Core.DomainObjects.Settings.ObjProperty>.ExecuteCommand(new Allabex.Core.DomainObjects.DomainCommand<Allabex.Core.DomainObjects.Settings.ObjProperty>(new Allabex.Core.DomainObjects.Adapters.SettingsAdapter().GetValue1), commandArguments);
                m_pageSize = WebBudget.Utils.IsStringEmpty(objProperty.Value) ? 20 : Convert.ToInt32(objProperty.Value);

                return m_pageSize;
            }
            set
            {
                m_pageSize = value;
            }
        }

        public string ProxyURL
        {
            get
            {
                return m_proxyURL;
            }
            set
            {
                m_proxyURL = value;
            }
        }

        public string Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        public string Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }
        /// <summary>
        /// Maps m_sourceMode to a lowercase name for the client. "unknown" can only come from a
        /// value cast outside the three defined members.
        /// </summary>
        public string StoreMode
        {
            get
            {
                switch (m_sourceMode)
                {
                    case SOURCEMODE.CLIENT:
                        return "client";
                    case SOURCEMODE.SERVER:
                        return "server";
                    case SOURCEMODE.CLIENTPAGING:
                        return "clientpaging";
                    default:
                        return "unknown";
                }
            }
        }
        
        /// <summary>
        /// These overloads form a chain that supplies no schema and then XML mode, ending in the
        /// three-argument version.
        /// </summary>
        public void SetColumnsSettings(string stringSettings)
        {
            SetColumnsSettings(stringSettings, null);
        }
        
        public void SetColumnsSettings(string stringSettings, Allabex.Core.DomainObjects.TableSchema tSchema)
        {
            SetColumnsSettings(stringSettings, WebBudget.GridSettings.MODE.XML, tSchema);
        }

        public void SetColumnsSettings(string stringSettings, WebBudget.GridSettings.MODE mode, Allabex.Core.DomainObjects.TableSchema tSchema)
        {
            // The column model applies the settings and returns them. Only the page size is copied
            // back here, and a 0 from the settings makes PageSize fall back to the stored setting
            // on its next read.
            WebBudget.GridSettings gridSettings = m_extColumnModel.SetColumnsSettings(stringSettings, mode, tSchema);
            PageSize = gridSettings.PageSize;
        }

        public void SetHiddenColumns(string columnsNames)
        {
            m_extColumnModel.SetHiddenColumns(columnsNames);
        }
        
        public void SetHiddenColumns(System.Collections.Specialized.StringDictionary columnsNames)
        {
            m_extColumnModel.SetHiddenColumns(columnsNames);
        }

        /// <summary>
        /// Sets each column's order from the TabOrder of the schema control whose ColumnName
        /// matches that column. Controls that are not ControlSchema2, or that name no existing
        /// column, are skipped. A null schema changes nothing. The method returns this, so calls
        /// can be chained.
        /// </summary>
        public ExtGridModel AdjustTabOrderBySchema(WebBudget.FormSchema schema)
        {
            if (schema == null)
            {
                return this;
            }
            for (int i = 0; i < schema.Controls.Count; i++)
            {
                if (schema.Controls[i] is Allabex.Meta.DomainObjects.ControlSchema2)
                {
                    Allabex.Meta.DomainObjects.ControlSchema2 cs = (schema.Controls[i] as Allabex.Meta.DomainObjects.ControlSchema2);
                    ExtColumn ec = m_extColumnModel.ByName(cs.ColumnName);
                    if (ec != null)
                    {
                        // Convert.ToInt32 is used, so TabOrder must hold a value that converts to
                        // an int.
                        ec.order = Convert.ToInt32(cs.TabOrder);
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Генерация параметризируемой Json-переменной, 
        /// в которой хранятся необходимые стронице данные
        /// </summary>
        public static string GetJsonDataPage(System.Data.DataTable dataTable, string strStart, string strLimit)
        {
            // The limit is parsed before the start, so when both are non-numeric the exception
            // names the limit. A null string also fails TryParse and throws.
            int iPageSize;
            if (!Int32.TryParse(strLimit, out iPageSize))
            {
                throw new Exception(string.Format("Не удалось преобразовать [{0}] в int", strLimit));
            }
            int iStart;
            if (!Int32.TryParse(strStart, out iStart))
            {
                throw new Exception(string.Format("Не удалось преобразовать [{0}] в int", strStart));
            }
            return GetJsonDataPage(dataTable, iStart, iPageSize);
        }

        /// <summary>
        /// Same parsing rules as the DataTable overload, then hands off to the DataView page
        /// builder.
        /// </summary>
        public static string GetJsonDataPage(DataView dataView, string strStart, string strLimit)
        {
            int iPageSize;
            if (!Int32.TryParse(strLimit, out iPageSize))
            {
                throw new Exception(string.Format("Не удалось преобразовать [{0}] в int", strLimit));
            }
            int iStart;
            if (!Int32.TryParse(strStart, out iStart))
            {
                throw new Exception(string.Format("Не удалось преобразовать [{0}] в int", strStart));
            }
            return GetJsonDataPage(dataView, iStart, iPageSize);
        }

        /// <summary>
        /// Формирует JSON-строку, построчно заполняя JSON-структуру
        /// необходимыми данными
        /// </summary>
        /// <param name="dataTable">Таблица для выборки данных</param>
        /// <param name="iStart">Строка начальной страницы</param>
        /// <param name="iPageSize">Размер страницы</param>
        public static string GetJsonDataPage(DataTable dataTable, int iStart, int iPageSize)
        {
            // Output is single-quoted JavaScript object text, not strict JSON. Example:
            // "{'total':45, 'rows':[{'id':'7',...},...]}".
            if (dataTable == null)
            {
                throw new Exception("Источник данных NULL");
            }
            // A start of 0 is allowed even on an empty table, which yields "{'total':0, 'rows':[
            // ]}". Any other start must be below the row count: with 10 rows, a start of 10
            // throws.
            if (iStart != 0 && iStart >= dataTable.Rows.Count)
            {
                throw new Exception(string.Format("Начальный индекс превышает размер таблицы [{0}]", iStart));
            }

            int iTotalRows = dataTable.Rows.Count;
            int iColumnsCount = dataTable.Columns.Count;
            // The end index is min(total, start + pageSize). Example: 45 rows, start 40, size 20
            // gives end 45, so rows 40 to 44 are emitted.
            int iEndIndex = iTotalRows < iStart + iPageSize ? iTotalRows : iStart + iPageSize;

            System.Text.StringBuilder sb = new System.Text.StringBuilder("{");
            // 'total' is the full row count, not the page length, so the client can compute the
            // number of pages.
            sb.Append("'total':" + iTotalRows + ",");
            sb.Append(" 'rows':[");

            for (int indexR = iStart; indexR < iEndIndex; indexR++)
            {
                sb.Append("{");
                for (int indexC = 0; indexC < iColumnsCount; indexC++)
                {
                    // The lowered name is used as the output key and also to read the cell. That
                    // read relies on DataColumnCollection matching names case-insensitively when
                    // the match is unambiguous.
                    string cn = dataTable.Columns[indexC].ColumnName.ToLower();
                    // DataType.Name lowered gives "decimal" or "string" for those two types.
                    // Int32, DateTime, Boolean and other types fall to the default branch.
                    string t = dataTable.Columns[indexC].DataType.Name.ToLower();
                    switch (t)
                    {
                        case "decimal":
                            {
                                object val = dataTable.Rows[indexR][cn];

                                // Decimals are written as bare numbers. A comma decimal separator
                                // from the current culture is turned into a dot, so 1234,5 becomes
                                // 1234.5, and values that IsStringEmpty reports as empty become 0.
                                string strVal = !WebBudget.Utils.IsStringEmpty(val) ? val.ToString().Replace(",", ".") : "0";

                                sb.AppendFormat("{0}:{1}", ToJsString(cn), strVal);
                            } break;
                        case "string":
                            {
                                object oo = dataTable.Rows[indexR][cn];
                                // Single quotes inside strings become double quotes before
                                // quoting, and empty values become an empty string.
                                string stringVal = WebBudget.Utils.IsStringEmpty(oo) ? "" : oo.ToString().Replace("'", "\"");
                                sb.AppendFormat("{0}:{1}", ToJsString(cn), ToJsString(stringVal));
                            } break;
                        default:
                            // All other types are written as quoted strings through
                            // Convert.ToString, so numbers and dates use the current culture's
                            // format and DBNull becomes ''.
                            sb.AppendFormat("{0}:{1}", ToJsString(cn), ToJsString(dataTable.Rows[indexR][cn]));
                            break;
                    }
                    sb.Append(indexC == iColumnsCount - 1 ? "" : ",");
                }
                // Rows are separated by commas, and the last row of the page closes without one.
                sb.Append(indexR == iEndIndex - 1 ? "}" : "},");

            }
            // Removes CR, LF and NUL from the whole text, including the bare decimal values that
            // never pass through ToJsString.
            sb.Append(" ]}").Replace("\r", " ").Replace("\n", "").Replace("\0", "");

            return sb.ToString();
        }

        /// <summary>
        /// Формирует JSON-строку, построчно заполняя JSON-структуру
        /// необходимыми данными
        /// </summary>
        /// <param name="dataView">Таблица для выборки данных</param>
        /// <param name="iStart">Строка начальной страницы</param>
        /// <param name="iPageSize">Размер страницы</param>
        public static string GetJsonDataPage(DataView dataView, int iStart, int iPageSize)
        {
            // Same shape as the DataTable version, but rows are counted and indexed through the
            // view, so its filter and sort order apply. Column names and types come from the
            // underlying table.
            if (dataView == null)
            {
                throw new Exception("Источник данных NULL");
            }
            if (iStart != 0 && iStart >= dataView.Count)
            {
                throw new Exception(string.Format("Начальный индекс превышает размер таблицы [{0}]", iStart));
            }

            int iTotalRows = dataView.Count;
            int iColumnsCount = dataView.Table.Columns.Count;
            int iEndIndex = iTotalRows < iStart + iPageSize ? iTotalRows : iStart + iPageSize;

            System.Text.StringBuilder sb = new System.Text.StringBuilder("{");
            sb.Append("'total':" + iTotalRows + ",");
            sb.Append(" 'rows':[");

            for (int indexR = iStart; indexR < iEndIndex; indexR++)
            {
                sb.Append("{");
                for (int indexC = 0; indexC < iColumnsCount; indexC++)
                {
                    string cn = dataView.Table.Columns[indexC].ColumnName.ToLower();
                    string t = dataView.Table.Columns[indexC].DataType.Name.ToLower();
                    switch (t)
                    {
                        case "decimal":
                            {
                                object val = dataView[indexR][cn];

                                string strVal = !WebBudget.Utils.IsStringEmpty(val) ? val.ToString().Replace(",", ".") : "0";

                                sb.AppendFormat("{0}:{1}", ToJsString(cn), strVal);
                            } break;
                        case "string":
                            {
                                object oo = dataView[indexR][cn];
                                string stringVal = WebBudget.Utils.IsStringEmpty(oo) ? "" : oo.ToString().Replace("'", "\"");
                                sb.AppendFormat("{0}:{1}", ToJsString(cn), ToJsString(stringVal));
                            } break;
                        default:
                            sb.AppendFormat("{0}:{1}", ToJsString(cn), ToJsString(dataView[indexR][cn]));
                            break;
                    }
                    sb.Append(indexC == iColumnsCount - 1 ? "" : ",");
                }
                sb.Append(indexR == iEndIndex - 1 ? "}" : "},");

            }
            sb.Append(" ]}");
            return sb.ToString().Replace("\r", " ").Replace("\n", "").Replace("\0", "");
        }
        
        public static List<object> GetArrayData(System.Data.DataTable dataTable)
        {
            return GetArrayData(dataTable, null);
        }

        /// <summary>
        /// Формирует Массив для передачи стринг-хранилищу клиента
        /// </summary>
        public static List<object> GetArrayData(System.Data.DataTable dataTable, ExtColumnModel extColumnModel)
        {
            // A null table gives null instead of throwing. Otherwise every row is returned as one
            // page.
            if (dataTable == null)
            {
                return null;
            }
            return GetArrayData(dataTable, 0, dataTable.Rows.Count, extColumnModel);
        }
        
        /// <summary>
        /// Формирует Массив для передачи стринг-хранилищу клиента c параметризацией
        /// страниц
        /// </summary>
        public static List<object> GetArrayData(System.Data.DataTable dataTable, int iStart, int iPageSize, ExtColumnModel extColumnModel)
        {
            if (dataTable == null)
            {
                return null;
            }
            // Unlike the text builder, this allows a start equal to the row count, which returns
            // an empty list; only a larger start throws.
            if (iStart > dataTable.Rows.Count)
            {
                throw new Exception(string.Format("Начальный индекс превышает размер таблицы [{0}]", iStart));
            }

            int iTotalRows = dataTable.Rows.Count;
            int iColumnsCount = dataTable.Columns.Count;
            int iEndIndex = iTotalRows < iStart + iPageSize ? iTotalRows : iStart + iPageSize;


            List<object> list = new List<object>();
            for (int indexR = iStart; indexR < iEndIndex; indexR++)
            {
                List<object> vals = new List<object>();
                for (int indexC = 0; indexC < iColumnsCount; indexC++)
                {
                    // With a column model, the i-th column's id is used in place of the i-th table
                    // column, so values follow the model's order. The model must then have at
                    // least as many items as the table has columns.
                    string cn = extColumnModel == null ? dataTable.Columns[indexC].ColumnName : extColumnModel.itemsColumnModel[indexC].id;
                    object val = dataTable.Rows[indexR][cn];
                    // NUL characters are removed from string cells, and DBNull is sent to the
                    // client as null.
                    val = val is string ? val.ToString().Replace("\0", "") : val;
                    vals.Add(val == DBNull.Value ? null : val);
                }
                list.Add(vals);
            }
            return list;
        }

        /// <summary>
        /// Получение настроек колонок грида
        /// </summary>
        /// <param name="gridID">Идентификатор(код) грида</param>
        public static string GetColumnsSettings(string gridID)
        {
            // Returns the saved column settings text for the grid. Columns, filters and sorts each
            // have their own path from PathProvider.
            return WebBudget.Utils.GetTextFromFile(WebBudget.PathProvider.Current.GridColumnSettingsPath(gridID));
        }

        public static void SaveCoumnsSettings(string gridID, string value)
        {
            WebBudget.Utils.SaveTextToFile(WebBudget.PathProvider.Current.GridColumnSettingsPath(gridID), value);
        }
        
        public static string GetFilterSettings(string gridID)
        {
            return WebBudget.Utils.GetTextFromFile(WebBudget.PathProvider.Current.GridFilterSettingsPath(gridID));
        }
        
        public static string GetSortSettings(string gridID)
        {
            return WebBudget.Utils.GetTextFromFile(WebBudget.PathProvider.Current.GridSortSettingsPath(gridID));
        }
        
        public static void SaveFilterSettings(string gridID, string value)
        {
            WebBudget.Utils.SaveTextToFile(WebBudget.PathProvider.Current.GridFilterSettingsPath(gridID), value);
        }

        public static void SaveSortSettings(string gridID, string value)
        {
            WebBudget.Utils.SaveTextToFile(WebBudget.PathProvider.Current.GridSortSettingsPath(gridID), value);
        }

        /// <summary>
        /// Convert.ToString turns null and DBNull into "". CR becomes a space, LF and NUL are
        /// removed, and the text is then escaped as a single-quoted JavaScript string. Example:
        /// column name Qty lowered to qty gives 'qty'.
        /// </summary>
        private static string ToJsString(object value)
        {
            string text = Convert.ToString(value).Replace("\r", " ").Replace("\n", "").Replace("\0", "");
            return Newtonsoft.Json.JsonConvert.ToString(text, '\'');
        }

    }
}
