/*
 * Serves AjaxPro calls from the dictionary form. Page_Load logs the call, turns off response
 * caching and registers the page type so client script can reach its static methods.
 * TestDictionaryInput checks a value typed into a document field against the dictionary bound to
 * that field: it reads the field's attributes from the document schema, loads the dictionary and
 * matches the value on the dictionary's OPEN_CODE column. On a single match it returns the
 * requested columns of that row joined by carets; otherwise it returns one of the words NO_CHECK,
 * EMPTY or WRONG, and errors go back through ErrorManager.ErrorAJAX. SaveInCache_String hands a
 * list of strings to WBCache.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AjaxPro;
using System.Text;
using System.Data.SqlClient;

namespace WebBudget
{
	/// <summary>
	/// Страница вывова формы справочника с использованием отдельных страниц A_Navigator
	/// ControlAncestor.aspx,A_ControlTree.aspx,A_ControlList.aspx,A_Selector.aspx
	/// </summary>
	public class A_FormAjaxes : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			#region log4net
		
			Logger.Info("Вызов окна справочника.");

			#endregion
			
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormAjaxes));
		}

        #region вспомогательные функции, вызываемые из клиентских скриптов

        /// <summary>
        /// Функция для проверки введеного в поле хранения кода справочника значения
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string TestDictionaryInput(string documentCode, string dictionaryCode, string controlID, string controlValue, string dictFieldList
            , string ParamNames, string ParamValues, string ParamRelations, string ParamKey, string callerRN, string bUseRefNastr)
        {
            try
            {
                if (Utils.IsStringEmpty(documentCode))
                {
                    throw new Exception("Код документа не задан.");
                }

                if (Utils.IsStringEmpty(dictionaryCode))
                {
                    throw new Exception("Код справочника не задан.");
                }

                if (Utils.IsStringEmpty(controlID))
                {
                    throw new Exception("Код контрола не задан.");
                }

                // Single quotes are doubled because the value is later placed inside quoted
                // DataTable.Select filters.
                controlValue = controlValue != null ? controlValue.Replace("'", "''") : controlValue;

                FormSchema documentSchema;
                try
                {
                    documentSchema = FormSchema.GetSchema(documentCode);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Ошибка загрузки схемы документа {0}. \r\n {1}", documentCode, ex.Message));
                }
				// A field can be found either by its object code or by its data field name.
				string filter = string.Format("[OBJ_CODE] = '{0}' OR [FIELD_DATA] = '{0}'", controlID);
            	DataRow[] rows;
				try
				{
                    rows = documentSchema.EditFields.Select(filter);
                }
				catch (Exception ex)
				{
					throw new Exception(string.Format("Ошибка получения FIELD_KEY для {0}. \r\n{1}", controlID, ex.Message));
				}

				if (rows.Length == 0)
                {
                    throw new Exception(string.Format("Не обнаружены аттрибуты контрола {0} в схеме документа {1}.", controlID, documentCode));
                }

                if (Utils.IsStringEmpty(rows[0]["FIELD_KEY"]))
                {
                    // у поля не установлен атрибут FIELD_KEY - вызов справочника запрещен
                    return "NO_CHECK";
                }
                
                // The value, links, client filter and query are left empty, so LoadDictionary gets
                // no restriction from the typed value; the match is done in memory below.
                DictionaryParametrs dictionaryParams = new DictionaryParametrs();
                dictionaryParams.DictionaryCode = dictionaryCode;
                dictionaryParams.ControlValue = "";
                dictionaryParams.SelectedLinks = "";
                dictionaryParams.ClientFilter = "";
                dictionaryParams.Query = "";
                dictionaryParams.CallerCode = documentCode;
                dictionaryParams.CallerRN = callerRN;
                dictionaryParams.ParamNames = ParamNames;
                dictionaryParams.ParamValues = ParamValues;
                dictionaryParams.ParamRelations = ParamRelations;
                dictionaryParams.ParamKey = ParamKey;
                dictionaryParams.bUseRefNastr = bUseRefNastr;

                DataTable dict = DictionaryManager.LoadDictionary(dictionaryParams);
            	FormSchema dictionarySchema;
            	try
				{
                    dictionarySchema = FormSchema.GetSchema(dictionaryCode);
                }
				catch (Exception ex)
				{
					throw new Exception(string.Format("Ошибка загрузки схемы справочника{0}. \r\n {1}", dictionaryCode, ex.Message));
				}
				// OPEN_CODE names the dictionary column that the typed value is compared with.
				string openCode = dictionarySchema.ValueInSchemaProperties("OPEN_CODE");

                if (Utils.IsStringEmpty(openCode))
                {
                    throw new Exception(string.Format("Не определен OPEN_CODE в схеме справочника {0}.", dictionaryCode));
                }
            	
				// If neither branch below sets a filter, for example with a non-numeric value
				// against an integer column, Select with an empty filter returns every row. The
				// count checks then give EMPTY, the only row, or WRONG.
				filter = "";
				
            	Type openCodeType = null;
				if (dict != null && dict.Columns.Contains(openCode)) 
				{
					openCodeType = dict.Columns[openCode].DataType;
				}

				// Integer columns get an exact match and string columns a substring LIKE; any
				// other column type keeps the empty filter.
				if (Utils.IsNumber(controlValue))
                {
                    if (openCodeType == typeof(Int16) ||
                        openCodeType == typeof(Int32) ||
                        openCodeType == typeof(Int64) ||
                        openCodeType == typeof (Byte))
                    {
                        filter = string.Format("[{0}]={1}", openCode, controlValue.Trim());
                    }
                }
                if (openCodeType == typeof(String))
                {
                    filter = string.Format("[{0}] like '%{1}%'", openCode, controlValue.Trim());
                }

				DataRow[] rows2;
				try
				{
                    rows2 = dict.Select(filter);
                }
				catch (Exception ex)
				{
					throw new Exception(string.Format("Ошибка при фильтрации справочника. \r\n {0} \r\n {1}", filter, ex.Message));
				}
				
            	if (rows2.Length == 0)
                {
                    return "EMPTY";
                }
                // A substring match can hit several rows: typing 12 finds 12, 112 and 120, and if
                // exactly one row equals 12, that row is taken instead.
                if (rows2.Length != 1 && openCodeType == typeof(String))
                {
                    DataRow[] exactRows = dict.Select(string.Format("[{0}] = '{1}'", openCode, controlValue.Trim()));
                    if (exactRows.Length == 1)
                    {
                        rows2 = exactRows;
                    }
                }
                if (rows2.Length != 1)
                {
                    return "WRONG";
                }
                //нашли только одно значение - заполним поля в документе

                dictFieldList = dictFieldList.Replace("hackhereisneedclosecode", dictionaryParams.CloseCode);
                dictFieldList = dictFieldList.Replace("hackhereisneedopencode", openCode);

                string[] fieldArray = dictFieldList.Replace(" ", "").Split(new char[] { ',' });

                System.Text.StringBuilder sb = new StringBuilder();
                // Each requested field gives one caret-terminated segment, which is empty when the
                // column is absent or its value is empty, so positions match the client's list.
                // For "A, B, X" with A = 5, B empty and no column X, the result is 5^^^.
                foreach (string fld in fieldArray)
                {
                    if (dict.Columns.Contains(fld))
                    {
                        if (!Utils.IsStringEmpty(rows2[0][fld]))
                        {
                            sb.AppendFormat("{0}^", rows2[0][fld]);
                        }
                        else
                        {
                            sb.Append("^");
                        }
                    }
                    else
                    {
                        sb.Append("^");
                    }
                }

            	return sb.ToString();
            }
            catch (Exception ex)
            {
                // Every failure, including the validation exceptions above, is rethrown in the
                // form built by ErrorManager.ErrorAJAX.
                throw ErrorManager.ErrorAJAX(ex);
            }
        }

		/// <summary>
		/// Функция записи в кеш списка ссылок (используется при выборе в справочнике)
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void SaveInCache_String(ArrayList strs, string refs)
		{
			// Passes the list and refs to WBCache.Set; nothing is returned to the caller.
			WBCache.Set(strs, refs);
		}

        #endregion
	}
}
