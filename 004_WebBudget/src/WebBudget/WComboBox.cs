/*
 * Wraps an ASP.NET DropDownList as a form control described by a DataRow. The constructor parses
 * the PseudoDictMethod string into a method name and parameters, then fills the list either from
 * an inline '@' and '#' delimited string or from a dictionary table loaded through
 * DictionaryManager. SetContent and the Value and Text setters only select items that already
 * exist, so the list must be filled in the constructor before they are used. Draw renders the list
 * and adds hidden fields holding the change script and the key mapping.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using Infragistics.WebUI.WebDataInput;

namespace WebBudget
{
	/// <summary>
	/// Класс-обертка комбо для формирования представления и взаимодействия с datarow ввода инф об объекте
	/// </summary>
	[Serializable]
	public class WComboBox : ControlTemplate
	{
		/// <summary>
		/// Holds the key set by the base constructor before it is replaced with the "dropdownlist_"
		/// form; Draw names a hidden field after it whose value is the new key.
		/// </summary>
		private string realControlNameFieldKey;

		public WComboBox(DataRow dataRow)
			: base(dataRow)
		{
			ThisControl = new DropDownList();
			(ThisControl as DropDownList).BorderStyle = BorderStyle.Solid;
			(ThisControl as DropDownList).Width = Unit.Pixel(1);
      (ThisControl as DropDownList).EnableViewState = false;
			realControlNameFieldKey = ControlNameFieldKey;
			ControlNameFieldKey = string.Format("dropdownlist_{0}",ControlNameFieldData);

			// Example:
			// getdict#parameterstart#'CODE'#parameterseparator#'NAME,ID'#parameterseparator#'NAME'#parameterend#
			// yields the method name "getdict" and three parameters. Without the start marker the
			// split has one element and the list stays empty.
			string[] split = PseudoDictMethod.Split(new string[] {"#parameterstart#"}, StringSplitOptions.None);
			if (split.Length == 1)
				return;
			string parameterString = split[0];
			string[] split1 = split[1].Split(new string[] {"#parameterend#"}, StringSplitOptions.None);
			string parameters = split1[0];
			string[] strParameters = parameters.Split(new string[] { "#parameterseparator#" }, StringSplitOptions.None);

			// The method name is matched case-insensitively, and any other name leaves the list
			// empty.
			switch (parameterString.ToLower())
			{
				case "getdictarray" :
					string dictValues = strParameters[0].TrimEnd(new char[] { '\'' }).TrimStart(new char[]{'\''});
					FillByParse(dictValues);
					break;
				case "getdict":
					FillByQuery(strParameters);
					break; 
			}			
		}

		private void FillByQuery(string[] parameters)
		{
			try
			{
				string dictCode = parameters[0].TrimEnd(new char[] { '\'' }).TrimStart(new char[] { '\'' });

				// Spaces are removed so that "NAME, ID" splits into two clean field names.
				string strKeyFields = parameters[1].TrimEnd(new char[] { '\'' }).TrimStart(new char[] { '\'' }).Replace(" ", "");
				string[] keyFields = strKeyFields.Split(new char[] { ',' });
				// With two key fields the first is bound as the item text and the second as the
				// item value; with one field only the value field is set.
				bool isKeyType = keyFields.Length == 1; //если один ключ

				string strValueFields = parameters[2].TrimEnd(new char[] { '\'' }).TrimStart(new char[] { '\'' }).Replace(" ", "");
				string[] valueFields = strValueFields.Split(new char[] { ',' });

				// A fourth and a fifth parameter, when present, become the client filter and
				// bUseRefNastr; all other settings are empty strings.
				DictionaryParametrs dictionaryParametrs = new DictionaryParametrs
				{
					DictionaryCode = dictCode,
					ControlValue = "",
					SelectedLinks = "",
					ClientFilter = parameters.Length >= 4 ? parameters[3].TrimEnd(new char[] { '\'' }).TrimStart(new char[] { '\'' }) : "",
					bUseRefNastr = parameters.Length >= 5 ? parameters[4].TrimEnd(new char[] { '\'' }).TrimStart(new char[] { '\'' }) : "",
					Query = "",
					CallerCode = ""
				};

        DropDownList ddl = ThisControl as DropDownList;
				DataTable dt = DictionaryManager.LoadDictionary(dictionaryParametrs);
				// A null table leaves the list empty without raising an error.
				if (dt != null)
				{
					ddl.DataSource = dt;
					if (!isKeyType)
					{
						ddl.DataTextField = keyFields[0];
						ddl.DataValueField = keyFields[1];
					}
					else
					{
						ddl.DataValueField = keyFields[0];
					}
					ddl.DataBind();
				}
			}
			catch (Exception ex)
			{
				// ToString adds the object code, title and dictionary to the log message before
				// the exception is rethrown.
				string strError = string.Format("Ошибка при заполнении комбо [{0}]",ToString());
				Logger.Error(strError, ex);
				throw;
			}
		}

		/// <summary>
		/// Заполняет выпадающий список по определенной строке
		/// </summary>
		/// <param name="dictValues">значения водимые в справочник</param>
		private void FillByParse(string dictValues)
		{
			try
			{				
				// Example: "A#1@B#2" gives items with text A, value 1 and text B, value 2.
				// Segments that do not split into exactly two parts on '#' are skipped.
				string[] keyValue = dictValues.Split(new char[]{'@'});				
				foreach (string s in keyValue)
				{
					// Removes double quotes and the two-character sequences backslash-n and
					// backslash-r, not actual newline characters.
					string strForAdd = s.Replace("\"", "").Replace("\\n", "").Replace("\\r", "");
					string[] pairs = strForAdd.Split(new char[]{'#'});
					if(pairs.Length==2)
					{
						(ThisControl as DropDownList).Items.Add(new ListItem(pairs[0].Trim(),pairs[1].Trim()));
					}
				}				
			}
			catch (Exception ex)
			{
				Logger.Error("Ошибка при заполнении комбо", ex);
				throw;
			}	
		}
				
        /// <summary>
        /// Set controal content
        /// </summary>
        /// <param name="controlContent">Content for control</param>
		public override void SetContent(ControlContent controlContent)
		{
			//Value-первичен
			if (!Utils.IsStringEmpty(controlContent.Value))
			{
				DropDownList ddl = ThisControl as DropDownList;

				// Value takes priority over text; a value with no matching item leaves the
				// selection unchanged and does not fall back to the text.
				string strValue = controlContent.Value.ToString();
				ListItem li = ddl.Items.FindByValue(strValue);

				if (li != null)
					ddl.SelectedIndex = ddl.Items.IndexOf(li);
			}
			else if (!Utils.IsStringEmpty(controlContent.Text))
			{
				DropDownList ddl = ThisControl as DropDownList;

				string strValue = controlContent.Text;
				// The text is trimmed before the exact text match.
				ListItem li = ddl.Items.FindByText(strValue.Trim());
				
				if (li != null)
					ddl.SelectedIndex = ddl.Items.IndexOf(li);
			}
		}

		public override ControlContent GetContent()
		{
			DropDownList ddl = ThisControl as DropDownList;
			ListItem li = ddl.SelectedItem;

			if (li != null)
				return new ControlContent(li.Text, li.Value);
			// Returns null when no item is selected, as with an empty list.
			return null;		
		}

		public override string ToString()
		{
			return string.Format(" [Код: {0}][Наименование: {1}] [Словарь: {2}]", ObjCode, Title, DictionaryCode);
		}

		public override void Draw(Control placeHolder)
		{			
			(ThisControl as DropDownList).Height = Unit.Pixel(20);
			base.Draw(placeHolder);
      (ThisControl as DropDownList).Attributes["onchange"] = "cmbx_OnChanged('" + ControlNameFieldData + "');return false;";

			//Устанавливаем значение Java-метода контрола
			string js1 = XMLParserUserFunction.PseudoFunctions(ControlLostFocus);
			// Turns the pseudo markers into call syntax, so
			// f#parameterstart#a#parameterseparator#b#parameterend# becomes f(a,b); it is stored
			// in a hidden field named from ControlNameFieldData, the same name the onchange
			// handler passes.
			js1 = js1.Replace("#parameterstart#","(").Replace("#parameterend#",")").Replace("#parameterseparator#",",");
			Utils.CreateHiddenField(string.Format("{0}_cmbx_OnChanged",ControlNameFieldData), js1, placeHolder.Controls);
			//устанавливаем Id для выбора контрола во враппере
			Utils.CreateHiddenField("dropdownlist_" + realControlNameFieldKey, ControlNameFieldKey, placeHolder.Controls);
		
		}

		public override object Value
		{
			get
			{
				DropDownList ddl = ThisControl as DropDownList;
				ListItem li = ddl.SelectedItem;
				if (li != null)
					return li.Value;
				return null;				
			}
			set
			{
				// A null assignment keeps the current selection.
				if (value == null)
					return;
				DropDownList ddl = ThisControl as DropDownList;
				ListItem li = ddl.Items.FindByValue(value.ToString());
				if (li != null)
					ddl.SelectedIndex = ddl.Items.IndexOf(li);
			}
		}

		public override string Text
		{
			get
			{
				DropDownList ddl = ThisControl as DropDownList;
				ListItem li = ddl.SelectedItem;
				if (li != null)
					return li.Text;
				return null;			
			}
			set
			{
				DropDownList ddl = ThisControl as DropDownList;
				// Unlike SetContent, the text is matched without trimming.
				ListItem li = ddl.Items.FindByText(value);
				if (li != null)
					ddl.SelectedIndex = ddl.Items.IndexOf(li);
			}
		}
	}	
}
