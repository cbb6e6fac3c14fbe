/*
 * Builds two-column string tables, "value" and "text", that hold the items of a form control's
 * combo box. GetData takes the first function of the control's dictionary method and picks a
 * filler by the function's lower-cased name. "getdictarray" parses an inline list from the
 * function's first parameter, and "getdict" reads rows from a dictionary list. A null method, an
 * empty function list or any other name gives the single blank row from Empty. Both fillers also
 * fall back to one blank row when they produce nothing, and they rethrow any failure with the
 * control's object code in the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.ReportGenerator.Service;
using ControlSchema2 = Allabex.Meta.DomainObjects.ControlSchema2;

namespace WebBudget
{
	public class WCombo
	{
		public static DataTable GetData(ControlSchema2 cSchema)
		{
			Functions funcs = cSchema.ControlDictionaryMethod;
			if (funcs == null)
				return Empty();
			if (funcs.Items.Length == 0)
				return Empty();

			FunctionsFunction function = funcs.Items[0];
            switch (function.Name.ToLower())
			{
				case "getdictarray":
					return FillByParse(cSchema);
				case "getdict":
					return FillByQuery(cSchema);
			}

			return Empty();
		}

		public static DataTable Empty()
		{
			// The result holds one row of two empty strings, so callers get a row even when there
			// is nothing to show.
			return new DataTable
					   {
						   Columns = 
						   { 
							 { "value", typeof (string) },
							 { "text", typeof (string) }
						   },
						   Rows = 
						   {
							   new object[] { "", "" }
						   }
					   };
		}

		private static DataTable FillByQuery(ControlSchema2 cSchema)
		{
			try
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("value", typeof(string));
				dt.Columns.Add("text", typeof(string));

				FunctionsFunction function = cSchema.ControlDictionaryMethod.Items[0];
	
				// The parameter's quotes are stripped from both ends and its spaces removed before
				// the split on commas. For example, 'code, name' becomes the fields ["code",
				// "name"].
				string dictFields = XMLParserUserFunction.ParameterValue("cDictFields|DictFields", function).TrimEnd('\'');
				string dictFieldsClear = dictFields.TrimStart('\'').Replace(" ", "");
				var fields = dictFieldsClear.Split(',');

				string useRefNastr = XMLParserUserFunction.ParameterValue("bUseRefNastr", function).TrimEnd('\'');
				string useRefNastrClear = useRefNastr.TrimStart('\'');
				string clientFilter = XMLParserUserFunction.ParameterValue("ClientFilter", function).TrimEnd('\'');
				string clientFilterClear = clientFilter.TrimStart('\'');
				// The object code is unquoted and spaces are removed in the same way. An empty
				// bUseRefNastr gives 0; any other value must parse as an integer, and a failed
				// parse ends in the catch below.
				ListParameters lstParam = new ListParameters
					                          {
						                          ObjectCode = XMLParserUserFunction.ParameterValue("cDict|DictObject", function).TrimEnd('\'').TrimStart('\'').Replace(" ", ""),
						                          BUseRefNastr = Utils.IsStringEmpty(useRefNastrClear) ? 0 : Int32.Parse(useRefNastrClear),
						                          ModeList = ListParameters.MODELIST.DICT,
						                          ClientFilter = clientFilterClear
					                          };
				DictionaryList dictList = new DictionaryList(lstParam);
				DataView dv = dictList.FilteredSource;
				foreach (DataRowView row in dv)
				{
					// With one field, that column supplies both value, trimmed, and text. With two
					// or more fields, value comes from the second field, trimmed, and text from
					// the first, and any further fields are ignored. For example, fields ["name",
					// "id"] give value = row["id"] and text = row["name"].
					dt.Rows.Add(fields.Length == 1 ? row[fields[0]].ToString().Trim() : row[fields[1]].ToString().Trim(), row[fields[0]]);
				}
				if (dt.Rows.Count == 0)
				{
					dt.Rows.Add("", "");
				}
				return dt;
			}
			catch (Exception ex)
			{
				// Only the original message is carried into the new exception; the caught
				// exception is not attached as its inner exception.
				throw new Exception(String.Format("Ошибка при заполнении комбо (wcombo)[{0}]:{1}", cSchema.ObjectCode, ex.Message));
			}
		}

		private static DataTable FillByParse(ControlSchema2 cSchema)
		{

			try
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("value", typeof(string));
				dt.Columns.Add("text", typeof(string));

				FunctionsFunction function = cSchema.ControlDictionaryMethod.Items[0];
	
				// Only the first parameter is read, and its surrounding single quotes are trimmed.
				string dictField = function.Param[0].Value.TrimEnd('\'');
				string dictFieldClear = dictField.TrimStart('\'');
				// Line breaks and tabs are removed before splitting on '@', so an entry may span
				// lines in the schema. For example, 'A#1@B#2' gives the entries "A#1" and "B#2".
				List<string> dataSets = dictFieldClear.Replace("\n", "").Replace("\r", "").Replace("\t", "").Split('@').ToList();


				foreach (var data in dataSets)
				{
					if (Utils.IsStringEmpty(cSchema.KeyColumnName)) // если второй столбец отсутствует , klnm(не ключ), то и первый одновременно является значением и ключом последующего дага
					{
						// Double quotes are removed and only the part before '#' is kept, serving
						// as both value and text. For example, "A#1" gives value "A" and text "A".
						string tmpRow = data.Replace("\"", "").Split('#')[0].Trim();
						dt.Rows.Add(tmpRow, tmpRow);
					}
					else
					{
						// An entry must split into exactly two parts, or it is skipped. For
						// example, "A#1" gives value "1" and text "A", the reverse of their order
						// in the entry.
						string[] tmp = data.Replace("\"", "").Split('#');
						if (tmp.Length != 2)
							continue;
						string tmpData = tmp[0].Trim();
						string tmpRow = tmp[1].Trim();
						dt.Rows.Add(tmpRow, tmpData);
					}

				}


				// If every entry was skipped, a blank row is added, matching the result of Empty.
				if (dt.Rows.Count == 0)
				{
					dt.Rows.Add("", "");
				}
				return dt;
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Ошибка при заполнении комбо (wcombo)[{0}]:{1}", cSchema.ObjectCode, ex.Message));
			}
		}
	}
}
