/*
 * Loads the data of a document opened for editing and prepares its DataSet tables for form use.
 * Load first fetches the edit outcome; if that outcome already holds HTML it is marked as a report
 * and returned as is. Otherwise the schema's aliases are read, and the result tables are renamed
 * by alias and their short columns widened to int. Rows without a key then get negative keys below
 * every existing one. GetValue and SetValue then read and write the first row of a table picked by
 * number or name, with SetValueToDataRow converting values and marking changed rows through an
 * "upd" column. PrepareDataByEditDocSp stores a stored-procedure outcome in the session and
 * returns a protocol file, form attributes and the first record's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allabex.Core.DomainObjects;
using System.Data;
using Allabex.Meta.DomainObjects;
using K = Allabex.Meta.DomainObjects;
using Allabex.Core;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;

namespace WebBudget
{
  public partial class FormData
	{
		/// <summary>
		/// Kept as a field because Load fills it as an out argument, which a property cannot be.
		/// </summary>
		public DocumentEditIdentifier DocEditIdentifier;
		public DocumentEditOutcome DocEditOutcome { get; set; }
		public DataTable AliasTable { get; set; }
	  public List<List<ColumnSchema>> Columns { get; set; }
	  public K.ObjectAliases ObjectAliases { get; set; }
		public bool isReport { get; set; }
	  /// <summary>
	  /// Holds the next unused negative key; it is overwritten by CorrectMinimalValueForLink and
	  /// again by CorrectKeyFieldsValues.
	  /// </summary>
	  public int minimalLinkValue = -1;

    /// <summary>
    /// Uses the document code as the reference code.
    /// </summary>
    public static FormData Load(string code, string link, string mode)
    {
      return Load(code, link, mode, code);
    }

    public static FormData Load(string code, string link, string mode, string refCode, FormSchema schema) 
	  {
			// A null mode is treated as empty, so the "editdsrec_" test cannot throw.
			string q_detector = mode ?? "";
			schema = schema ?? FormSchema.GetDocumentEditSchema(code);
			// Without an edit SQL the document cannot be edited unless the mode starts with
			// "editdsrec_"; a null schema skips this check.
			if (!q_detector.StartsWith("editdsrec_") && schema != null && Utils.IsStringEmpty(schema.Property("SQL_EDIT")))
				throw new Exception("#err#Отсутствует режим редактирования для данного документа");
			return Load(code, link, mode, refCode);
		}

    public static FormData Load(string code, string link, string mode, string refCode)
    {
      FormData formData = new FormData();
      formData.DocEditOutcome = GetDocumentEditOutcome(code, link, mode, refCode, out formData.DocEditIdentifier);
      // An outcome with HTML code is a report: the method returns before the alias table, aliases
      // and columns are set, so they stay null.
      if (formData.DocEditOutcome.HtmlResult != null && !Utils.IsStringEmpty(formData.DocEditOutcome.HtmlResult.HtmlCode)) {
        formData.isReport = true;
        return formData;
      }
      var schema = FormSchema.GetDocumentEditSchema(code);
      formData.AliasTable = UtilsConvert.AliasTableByObjectAliases(schema.Settings.ObjectAliases);
      formData.ObjectAliases = schema.Settings.ObjectAliases;
      // The order matters: HandleTablesNames needs AliasTable, and CorrectKeyFieldsValues needs
      // ObjectAliases and the loaded data.
      formData.Columns = GetColumnsInfo(formData);
      HandleTablesNames(formData);
      CorrectKeyFieldsValues(formData);
      return formData;
    }

    public static List<List<ColumnSchema>> GetColumnsInfo(FormData formData)
    {
      // The cast throws if the outcome is not a SchemableRelationalOutcome; each inner list holds
      // the column schema of one table.
      var dataOutcome = (SchemableRelationalOutcome) formData.DocEditOutcome;
      return dataOutcome.DataSchema.Select(t => t.ToList()).ToList();
    }

    public static void HandleTablesNames(FormData formData)
    {
      DataSet data = formData.DocEditOutcome.Data;
      formData.AliasTable.TableName = "alias";
      foreach(DataRow row in formData.AliasTable.Rows) {
        var calias = row["calias"].ToString();
        var orders = row["orders"].ToString();
        // "orders" is a 1-based table number, so "2" renames Tables[1]; aliases pointing past the
        // last table are skipped.
        var index = Convert.ToInt32(orders) - 1;
        if (data.Tables.Count >= index + 1) {
          var table = data.Tables[index];
          table.TableName = calias.ToLower().Trim();

          // Заменяем тип данных short на int
          for (var i = 0; i < table.Columns.Count; i++) {
            var col = table.Columns[i];
            if (col.DataType == typeof(short)) {
              var colName = col.ColumnName;
              var tempName = string.Format("{0}_temp", colName);
              // The int copy is appended at the end and the original removed, so the widened
              // column moves to the last position.
              table.Columns.Add(tempName, typeof(int));
              foreach (DataRow dr in table.Rows) {
                dr[tempName] = dr[colName];
              }
              table.Columns.Remove(colName);
              table.Columns[tempName].ColumnName = colName;
              // Removing the column shifts the next one into index i, so i is stepped back to
              // check it; the renamed int column is not widened again.
              i--; 
            }
          }
        }
      }
    }
    
    public static void CorrectKeyFieldsValues(FormData formData)
    {
      // Корректировка минимального значения ключа для новых записей
      var min = formData.CorrectMinimalValueForLink();

      // Перебираем таблицы с алиасами, присваиваем каждой новой записи по алиасу отрицательный UID
      foreach (ObjectAliases.Alias alias in formData.ObjectAliases.Aliases) {
        // Order is 1-based; aliases pointing past the last table are skipped.
        if (alias.Order > formData.DocEditOutcome.Data.Tables.Count) continue;
        DataTable table = formData.DocEditOutcome.Data.Tables[alias.Order - 1];
        foreach (DataRow row in table.Rows) {
          if (!Utils.IsStringEmpty(alias.KeyField)) {
            // Empty keys take the current minimum, which then moves down: starting at -3, two new
            // rows get -3 and -4 and minimalLinkValue ends at -5. Existing keys are written back
            // unchanged.
            row[alias.KeyField] = Utils.IsStringEmpty(row[alias.KeyField]) ?  min-- : row[alias.KeyField];
          }
        }
      }
	  formData.minimalLinkValue = min;
    }

    public int CorrectMinimalValueForLink()
    {
      // Starting at 0 keeps the result negative even when all existing keys are positive.
      int min = 0;
      foreach (ObjectAliases.Alias alias in ObjectAliases.Aliases) {
        if (alias.Order > DocEditOutcome.Data.Tables.Count) continue;
        DataTable table = DocEditOutcome.Data.Tables[alias.Order - 1];
        int tmpMin = Utils.MinValueForNewRecord(table, alias.KeyField);
        // The smallest value over all alias tables is kept; for example, -2 and 5 give -2.
        min = tmpMin < min ? tmpMin : min;
      }
      if (ObjectAliases.Tables != null) {
        foreach (ObjectAliases.Table table in ObjectAliases.Tables) {
          if (!Utils.IsStringEmpty(table.KeyField)) {
            DataTable dataTable = DocEditOutcome.Data.Tables[table.Order - 1];
            int tmpMin = Utils.MinValueForNewRecord(dataTable, table.KeyField);
            min = tmpMin < min ? tmpMin : min;
          }
        }
      }
      // Stepping down once gives a value no existing row uses: -2 becomes -3, and 0 becomes -1.
      min--;
	  this.minimalLinkValue = min;
      return min;
    }

    public DataTable CurrentTable(string tableAlias)
    {
      // A numeric alias is a 1-based table number, so "1" returns Tables[0]; any other alias is a
      // table name, such as those set by HandleTablesNames.
      if (Utils.IsNumber(tableAlias)) {
        var index = Convert.ToInt32(tableAlias);
        if (DocEditOutcome.Data.Tables.Count < index)
          throw new Exception(string.Format("Отсутствует таблица данных [{0}]", tableAlias));
        return DocEditOutcome.Data.Tables[index - 1];
      }
      if (!DocEditOutcome.Data.Tables.Contains(tableAlias))
        throw new Exception(string.Format("Отсутствует таблица данных [{0}]", tableAlias));
      return DocEditOutcome.Data.Tables[tableAlias];
    }

    public object GetValue(string fieldKey, string tableAlias)
    {
      // An empty key returns null without looking up the table; a missing table or column throws,
      // and an empty table returns null.
      if (Utils.IsStringEmpty(fieldKey)) return null;
      DataTable table = CurrentTable(tableAlias);
      if (!table.Columns.Contains(fieldKey)) {
        throw new Exception(string.Format("В таблице данных отсутствует колонка данных для значения [{0}] [{1}]",
          fieldKey, tableAlias));
      }
      if (table.Rows.Count == 0) return null;
      return table.Rows[0][fieldKey];
    }

    public void SetValue(object content, string fieldKey, string tableAlias)
    {
      if (Utils.IsStringEmpty(fieldKey)) return;
      DataTable table = CurrentTable(tableAlias);
      if (!table.Columns.Contains(fieldKey)) {
        throw new Exception(string.Format("В таблице данных [{0}] отсутствует колонка [{1}] для значения ", tableAlias,
          fieldKey));
      }
      // An empty table gets one new blank row, so the value always lands in the first row.
      if (table.Rows.Count == 0) {
        table.Rows.Add(table.NewRow());
      }
      SetValueToDataRow(table.Rows[0], fieldKey, content);
    }

    public static void SetValueToDataRow(DataRow row, string nameColumn, object bValue)
    {
      // Unlike SetValue, a missing column is only logged and the value is dropped.
      if (!row.Table.Columns.Contains(nameColumn)) {
        Logger.Error(string.Format("При сохранении значения в таблице [{0}] не найдена колонка [{1}]",
          row.Table.TableName, nameColumn));
        return;
      }

      var currentColumn = row.Table.Columns[nameColumn];
      var typeColumn = currentColumn.DataType;
      try {
        // Changes are tracked only while "upd" is not already 1; both values are compared as
        // strings, and dates are parsed first so differently written dates compare in one format.
        if (row.Table.Columns.Contains("upd") && !Utils.IsStringsEqual(row["upd"], 1)) {
          var curValue = row[currentColumn] != null ? row[currentColumn].ToString() : "";
          var newValue = typeColumn == typeof (DateTime)
            ? (!Utils.IsStringEmpty(bValue) ? Convert.ToDateTime(bValue).ToString() : "")
            : (Convert.ToString(bValue));
          row["upd"] = !Utils.IsStringsEqual(curValue, newValue) ? 1 : row["upd"];
        }
      }
      catch (Exception ex) {
        string s =
          string.Format("Ошибка SetValueToDataRow() при определении UPD (значение [{0}] в колонку [{1} :: {2}] :: {3})",
            bValue, nameColumn, typeColumn, ex);
        Logger.Error(s);
        throw new Exception(s);
      }

      try {
        // Empty values become DBNull for Guid and object columns, an empty string for string
        // columns, and DBNull for every later type.
        if (currentColumn.DataType == typeof (Guid) || currentColumn.DataType == typeof (object)) {
          row[currentColumn] = Utils.IsStringEmpty(bValue) ? DBNull.Value : bValue;
          return;
        }
        if (currentColumn.DataType == typeof (string)) {
          row[currentColumn] = Utils.IsStringEmpty(bValue) ? "" : bValue;
          return;
        }
        if (Utils.IsStringEmpty(bValue)) {
          row[currentColumn] = DBNull.Value;
          return;
        }
        if (typeColumn == typeof (DateTime)) {
          row[currentColumn] = Convert.ToDateTime(bValue);
          return;
        }
        // Integer values are assigned as given and left to the DataRow to convert.
        if (typeColumn == typeof (int) || typeColumn == typeof (short) || typeColumn == typeof (long) ||
            typeColumn == typeof (byte)) {
          row[currentColumn] = bValue;
          return;
        }
        if (typeColumn == typeof (decimal) || typeColumn == typeof (double) || typeColumn == typeof (float)) {
          // Spaces are removed and dots turned into commas, so "1 234.5" becomes "1234,5"; if that
          // fails to convert, commas become dots and it is tried again as "1234.5".
          var value = bValue.ToString().Replace(" ", "").Replace(".", ",");
          try {
            row[currentColumn] = value;
          }
          catch (Exception) {
            value = value.Replace(",", ".");
            row[currentColumn] = value;
          }
        }
      }
      catch (Exception ex) {
        // Errors from either step are logged and rethrown with the value, column name and column
        // type.
        string s = string.Format("Ошибка SetValueToDataRow() значение [{0}] в колонку [{1} :: {2}] :: {3}",
          bValue, nameColumn, typeColumn, ex);
        Logger.Error(s);
        throw new Exception(s);
      }
    }

	public static string[] PrepareDataByEditDocSp(string documentCode, SchemableRelationalOutcome sro) {
		try {
			var outcome = sro.Data;
			if (outcome == null) {
				throw new Exception("Сервер не вернул данные");
			}

			// The outcome is kept in the session under "EditDocSPoutcome" before any check.
			WBCache.Set(sro, "EditDocSPoutcome", WBCache.MODE.INPROC);
			FormSchema schema = Utils.IsStringEmpty(documentCode) ? null : FormSchema.GetDocumentEditSchema(documentCode);
			string sFileProtocol = string.Empty;

			// Too many tables for the schema, no data, or an xmlheader column means the result is
			// rendered as an HTML protocol file. Only the missing schema, empty and xmlheader cases
			// return early; the other cases go on to read the schema as well.
			if (Utils.IsStringEmpty(documentCode) || schema == null || outcome.Tables.Count > schema.Settings.ObjectAliases.Aliases.Count ||
				outcome.Tables.Count == 0 || outcome.Tables[0].Rows.Count == 0 || outcome.Tables[0].Columns.Contains("xmlheader")) {
				CommandArguments arguments = CommandArgumentsBuilder.Create();
				HtmlResult hr = HtmlReportHelper.GetHtmlCode(arguments, outcome);
				string msg_html = Utils.IsStringEmpty(hr.HtmlCode) ? "Не удалось сформировать документ" : hr.HtmlCode;
				sFileProtocol = Utils.CreateFileHtmlProtocol(msg_html);
				// An empty code always gives a null schema and returns here; an outcome that only
				// has more tables than aliases goes on to build attributes and the key as well.
				if (schema == null || outcome.Tables.Count == 0 || outcome.Tables[0].Rows.Count == 0 || outcome.Tables[0].Columns.Contains("xmlheader"))
					return new[]{ sFileProtocol, string.Empty, string.Empty};
			}

			string attrs;
			try {
				attrs = ControlAttributes.GetJSStringFormAttributes(schema.Property("ATTRIBUTES"));
			} catch(Exception ex) {
				throw new Exception(string.Format("Ошибка определения параметров открытия браузера для редактирования документа [{0}]", ex.Message));
			}
			// The returned id is the first alias's key field read from the first row of the first
			// table.
			string keyField = schema.Settings.ObjectAliases.Aliases[0].KeyField;
			string id = outcome.Tables[0].Rows[0][keyField].ToString();

			return new[] { sFileProtocol, attrs ,id};
		} catch(Exception ex) {
			// Every error, including those thrown above, is wrapped with the document code.
			throw ErrorManager.ErrorAJAX(ex, String.Format("Ошибка PrepareDataByEditDocSp({0}...)", documentCode));
		}
	}

    /// <summary>
    /// Load creates the instance empty and fills its members afterwards.
    /// </summary>
    public FormData()
		{
		}
	}
}
