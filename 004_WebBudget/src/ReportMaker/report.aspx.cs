/*
 * Builds an ASP.NET page that either sends the user on to a print page or lays out the parameter
 * dialog of one report object, identified by the numeric repNum query value. Page_Load sends
 * requests that carry a print value to docPrint. Otherwise, when WBCache has no "ReportControls"
 * entry, repPrint loads the report's objects and properties into myDS, makes sure the user owns a
 * personal filter that matches the report's filter, and builds the title, variant chooser
 * (Panel0), settings (Panel1), selections (Panel2), tree (Panel3), group (Panel4) and the build
 * button, in that order. When the entry exists, changeVariant rebuilds the same layout from the
 * cached DataSet, and picking a variant fires applyVariant, which copies that variant's values
 * into myDS, caches it under "ReportControls" and redirects back. Reports whose object code starts
 * with SQUERY_ take the tp branches with SQUERY_ codes, the rest use QUERY_ codes.
 */
namespace ReportMaker
{
	#region

	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Collections.Specialized;
	using System.Reflection;
	using System.Text;

	#endregion

	/// <summary>
	/// Страница отчета.
	/// </summary>
	public class Report : Page, IRequiresSessionState
	{
		// ReSharper disable InconsistentNaming

		/// <summary>
		/// Элемент управления HtmlForm с именем Form1
		/// </summary>
		protected HtmlForm Form1;
		// ReSharper restore InconsistentNaming

		private int panLength = 600;
		/// <summary>
		/// Layout numbers shared by every panel builder: fontSize is both the title's font size and
		/// the per-character width in centredCaption; btnHeight sizes rows of the selection, tree
		/// and group panels, ctrlHeight rows of the settings panel, and panFreeSpace is added once
		/// per panel, so four settings give a Panel1 of 4*30+15 = 135 px.
		/// </summary>
		private int fontSize = 8;
		private int btnHeight = 30;
		private int panFreeSpace = 15;
		private int ctrlHeight = 30;
		private int maxLength;


		/// <summary>
		/// repNum is the query value passed through sqlNumber and is spliced into almost every SQL
		/// text below; objCode and gateLink are read only to be put back into the redirect address
		/// in applyVariant; variant stays null unless the address carries a variant value.
		/// </summary>
		private string repNum;
		private string objCode;
		private string gateLink;
		private string nameRep;
		private string variant;

		/// <summary>
		/// Filled by exec_m_get_squery_objects or taken from WBCache in changeVariant. Tables[0]
		/// holds report objects (link, link_self, link_state, obj_code, name, orders, users) and
		/// Tables[1] holds their property values (link_up, property, value, users, prop_code); the
		/// builders below read both by these column names.
		/// </summary>
		private DataSet myDS = new DataSet();

		/// <summary>
		/// Paired with SavePageStateToPersistenceMedium: both use the session key
		/// "reportViewState", so the page's view state is kept in server memory and the hidden
		/// view-state field carries none of it.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Retrieve state from session state.
			return Session["reportViewState"];
		}

		/// <summary>
		/// Session.Add replaces a value already stored under the key, so only the last saved page
		/// state is kept.
		/// </summary>
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			// Save view state in session state (memory).
			Session.Add("reportViewState", viewState);
		}

		/// <summary>
		/// Возвращает значение, пригодное для подстановки в запрос как число
		/// </summary>
		/// <param name="value">Исходное значение</param>
		/// <returns>Значение, если оно целое число или пусто, иначе "0"</returns>
		private static string sqlNumber(string value)
		{
			// Null or empty passes through unchanged, which repPrint relies on to tell that
			// Otbor_Okato was not given. Anything long.TryParse accepts is returned as written, so
			// "42" and "-7" pass, while "4a" or "1 or 1" become "0".
			if (string.IsNullOrEmpty(value))
				return value;
			long number;
			if (long.TryParse(value, out number))
				return value;
			return "0";
		}

		/// <summary>
		/// Возвращает значение, пригодное для подстановки в запрос как строка в кавычках
		/// </summary>
		/// <param name="value">Исходное значение</param>
		/// <returns>Значение с удвоенными апострофами</returns>
		private static string sqlText(string value)
		{
			// Doubles each apostrophe so the value can sit inside a quoted SQL literal: "it's"
			// becomes "it''s"; null stays null.
			if (value == null)
				return null;
			return value.Replace("'", "''");
		}

        /// <summary>
        /// Replaces the records of one selection with the closeCode column of every row in ds, then
        /// writes a summary text and a check flag for it. The selection is first mapped to the
        /// current user's copy, so changes land in the personal filter, and the property codes
        /// depend on the kind of report that owns the selection.
        /// </summary>
        private void saveOtbors(string otbor, string closeCode, string openCode , DataSet ds)
        {
            WebBudget.UserID cid = WebBudget.UserID.Current;
            // Walks up two levels: the link_self of otbor gives the owning filter, whose object's
            // code is read; tp here is true when that code does NOT start with SQUERY_, the
            // opposite sense of tp in the other methods.
            string otborObject = WebBudget.SqlCommon.ExecuteScalar(string.Format("select code from s_objects where link=(select object from object_var where link=(select link_self from object_var where link={0}))", otbor));
            bool tp = !otborObject.StartsWith("SQUERY_");
            // count becomes "1" when at least one element was stored and stays "" otherwise; it is
            // the value written to the CHECK property.
            string count = "";
            int i = 0;

            // Needs myDS to be loaded and to have link_state and users columns; a row here is the
            // user's copy of the given selection.
            DataRow[] drTmp = myDS.Tables[0].Select(string.Format("link_state={0} and users={1}",otbor,WebBudget.UserID.Current.UID));

            // Without a user copy the records are written to otbor itself.
            string otbor1 = otbor;

            if (drTmp.Length > 0)
            {
                otbor1 = drTmp[0]["link"].ToString();
            }

            // Clearing first makes the loop below replace the record set rather than add to it.
            WebBudget.NewLib.clearOVR(otbor1);
            int j;
            for (j = 0; j < (ds.Tables[0].Rows.Count); j++)
            {
                // After the loop i equals the row count and j points one past the last row.
                i++;

                WebBudget.NewLib.addOVR(otbor1, ds.Tables[0].Rows[j][closeCode].ToString());
            }
            if (i > 0)
            {
                count = "1";
            }
            // Summary text: no rows gives "Не отобрано", one row gives "Выбрано:" with that row's
            // openCode value, more rows give the count, e.g. three rows give "Отобрано
            // элементов:3".
            string count1 = string.Format("Отобрано элементов:{0}", i);
            if (i == 0)
            {
                count1 = "Не отобрано";
            }
            if (i == 1)
            {
                // j - 1 is the last row, which is the only row when i is 1; sqlText is applied
                // because count1 is later placed inside a quoted SQL literal.
                count1 = string.Format("Выбрано:{0}", sqlText(ds.Tables[0].Rows[j - 1][openCode].ToString()));
            }
            // Each property is upserted: count its rows under otbor1, update when one exists,
            // otherwise insert a row owned by the current user. The QUERY_ codes are used here and
            // the SQUERY_ codes in the else branch.
            if (tp)
            {
                // A missing QUERY_OTBOR_VALUE row makes the count 0, so the insert branch runs.
                int queryValueCount = Convert.ToInt32(WebBudget.SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE')", otbor1)));
                if (queryValueCount != 0)
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')", otbor1, count1));
                }
                else
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'{1}',{2}", otbor1, count1, WebBudget.UserID.Current.UID));
                }
                // The check flag follows the same update-or-insert pattern, storing "1" or "" from
                // count.
                int queryCheckCount = Convert.ToInt32(WebBudget.SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otbor1)));
                if (queryCheckCount != 0)
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otbor1, count));
                }
                else
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK'),'{1}',{2}", otbor1, count, WebBudget.UserID.Current.UID));
                }
            }
            else
            {
                // Same upsert as above with the SQUERY_ property codes, for selections whose
                // owning object code starts with SQUERY_.
                int queryValueCount = Convert.ToInt32(WebBudget.SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otbor1)));
                if (queryValueCount != 0)
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otbor1, count1));
                }
                else
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE'),'{1}',{2}", otbor1, count1, WebBudget.UserID.Current.UID));
                }
                // Check flag for the SQUERY_ case, again "1" or "".
                int queryCheckCount = Convert.ToInt32(WebBudget.SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otbor1)));
                if (queryCheckCount != 0)
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otbor1, count));
                }
                else
                {
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK'),'{1}',{2}", otbor1, count, WebBudget.UserID.Current.UID));
                }
            }
        }

        /// <summary>
        /// Выполняет запрос, который возвращает список объектов и свойств отчета.
        /// </summary>
        /// <param name="repNum">Объект с настройкой отчетов</param>
        /// <param name="tp">Тип запроса:
        /// <list type="bullet">
        ///     <item>Если код объекта отчета начинается с SQUERY_ - выполняется m_get_squery_objects</item>
        ///     <item>Иначе - выполняется M_GET_QUERY_OBJ_PROP</item>
        /// </list></param>
        /// <returns></returns>
        /// <remarks>
        /// 	<para>Источники вызова: report.aspx.cs-\ Report.repPrint</para>
        /// </remarks>
        private static DataSet exec_m_get_squery_objects(string repNum, bool tp)
		{
			// ReSharper disable StringLiteralTypo
			// ReSharper disable StringIndexOfIsCultureSpecific.1
            WebBudget.UserID mUser = WebBudget.UserID.Current;
            // The user id is passed as the second procedure argument, so the returned properties
            // can include the user's own values next to the shared ones.
            string sUser = mUser.UID;
            string sp1;
			
			// Both procedures take the report link and the user id; callers rely on getting at
			// least two tables, objects first and properties second.
			if (tp)
				sp1 = "exec m_get_squery_objects " + repNum + "," + sUser;
			else
				sp1 = "exec M_GET_QUERY_OBJ_PROP " + repNum + "," + sUser;

            // Each call runs the procedure again, which is how repPrint sees rows it has just
            // inserted.
            DataSet myDS = WebBudget.SqlCommon.ExecuteDataSet(sp1);

			// Callers address the tables by index; the name only labels the first table.
			myDS.Tables[0].TableName = "obj";
			return myDS;
			// ReSharper restore StringIndexOfIsCultureSpecific.1
			// ReSharper restore StringLiteralTypo
		}
		/// <summary>
		/// Создает 1 настройку.
		/// </summary>
		/// <param name="link">Ссылка на настройку</param>
		/// <param name="nameNastr">Наименование настройки</param>
		/// <param name="length">Ширина подписи настройки</param>
		/// <param name="prop_name">Свойство с именем параметра</param>
		/// <param name="prop_data">Свойство со значением настройки</param>
		/// <param name="prop_type">Свойство с видом контрола</param>
		/// <param name="prop_source">Свойство с источником значений для списков</param>
		/// <param name="fon">Панель, на которой размещается настройка</param>
		/// <param name="prop_save">Свойство признака сохранения значения</param>
		/// <param name="tp">Признак отчета на запросе SQUERY_</param>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\Report.createCommonControl</para>
		/// </remarks>
		private void createNastr(string link, string nameNastr, int length,
			string prop_name, string prop_data, string prop_type, string prop_source, Control fon, string prop_save, bool tp)
		{
			// Collects one setting's type, value, parameter name and list source from its property
			// rows in myDS.Tables[1], then hands them to create. data starts as null so a missing
			// value row can be told apart from an empty one.
			string type = "";
			string data = null;
			string dataQ = "";
			string name = "";
			string src = "";
			bool saveFlag = false;
			// All property rows of the setting, ordered by property id; when several rows share a
			// property, the last one in this order wins in the loop below.
			DataRow[] tmpDR = myDS.Tables[1].Select(string.Format("link_up='{0}'", link), "property", DataViewRowState.CurrentRows);
			// The save flag is on only when its value is exactly "1"; any other value, or no row,
			// leaves it off.
			DataRow[] drTmp = myDS.Tables[1].Select(string.Format("link_up='{0}' and property={1}", link,prop_save));
			if (drTmp.Length > 0) 
			{
				if (drTmp[0]["value"].ToString() == "1")
					saveFlag = true;
			}

			// Each row is matched against the property ids the caller resolved from object codes,
			// so a setting whose rows use other ids gets empty values.
			foreach (DataRow dr in tmpDR)
			{
				// The control type is upper-cased so create can switch on fixed names such as
				// "CHECKBOX".
				if (dr["property"].ToString().Trim() == prop_type)
					type = dr["value"].ToString().Trim().ToUpper();
				if (dr["property"].ToString().Trim() == prop_data)
				{
					// For SQUERY_ reports a value row without a user is the shared default (dataQ)
					// and a row with a user is the user's saved value (data); other reports always
					// take the row as data.
					if (tp)
						if (dr["users"] == DBNull.Value)
							dataQ = dr["value"].ToString().Trim();
						else
							data = dr["value"].ToString().Trim();
					else
						data = dr["value"].ToString().Trim();
				}
				// The first character of the stored name is dropped to form the control ID, so the
				// stored value needs at least one character.
				if (dr["property"].ToString().Trim() == prop_name)
					name = dr["value"].ToString().Trim().Substring(1);
				if (dr["property"].ToString().Trim() == prop_source)
					src = dr["value"].ToString().Trim();
			}
			// The user's value is kept only when the save flag is set; otherwise the default is
			// shown. For a non-SQUERY_ report dataQ stays "", so a stored value of "5" with the
			// flag off shows an empty field.
			if ((data == null)||(!saveFlag))
			{
			data = dataQ;
			}
			// A line-break label follows each setting so the next one starts on a new row.
			create(type, data, fon, name, nameNastr, length, src);
			// ReSharper disable InconsistentNaming
			WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");
			// ReSharper restore InconsistentNaming
		}
		/// <summary>
		///  Создает 1 настройку
		/// </summary>
		/// <param name="type">Вид настройки</param>
		/// <param name="data">Значение настройки</param>
		/// <param name="fon">Панель, на которой размещается настройка</param>
		/// <param name="name">Идентификатор контрола настройки</param>
		/// <param name="nameNastr">Название настройки</param>
		/// <param name="length">Ширина подписи настройки</param>
		/// <param name="src">Значения, из которых выбирается настройка, через запятую</param>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\ Report.createNastr</para>
		/// </remarks>
		private void create(string type, string data, Control fon, string name, string nameNastr, int length, string src)
		{
			// Width comes from the type and text length, is capped at the panel width and falls
			// back to 100 px for empty text; e.g. a 100-character edit value gives 800, capped to
			// 600. data must not be null.
			int controlLength = getLengthByCtrlTypeAndData(type, data);

			// ReSharper disable StringIndexOfIsCultureSpecific.1
			if (controlLength > panLength)
				controlLength = panLength;

			// Checked after the cap, so any empty value gives 100 px whatever the type.
			if (data.Length == 0)
				controlLength = 100;


			//Проверяем тип контрола
			switch (type)
			{
				//Если это чекбокс
				// ReSharper disable StringLiteralTypo
				case "CHECKBOX":
					{
						// The box is checked only when the value is exactly "Вкл."; every other
						// value leaves it unchecked.
						bool ch = false;
						string str1 = ch.ToString(); //Все по умолчанию не выбрано
						// ReSharper disable StringIndexOfIsCultureSpecific.1
						if (data == "Вкл.")
						{
							bool zch = true;
							str1 = zch.ToString();
						}
						// The checkbox spans the full panel width and shows the setting's caption
						// as its own text, so no separate label is created.
						Control Chb = (Control) WebBudget.ControlWrap.CreateControl(fon, type, string.Format("Width={0}; Text={1};Checked={2}", panLength, nameNastr, str1));
						Chb.ID = name;
					}
					break;
				//Если группа переключателей
				case "OPTIONGROUP":
					{
						// A caption label precedes the radio list, which sits on its own row at
						// panel width.
						WebBudget.ControlWrap.CreateControl(fon, "label", string.Format("Width={0};Text=<br>&nbsp&nbsp{1}", panLength, nameNastr));
						// Items come from the comma-separated source without trimming, so "a, b"
						// yields the items "a" and " b".
						string[] src1 = src.Split(new char[] {','});
						createElem(fon, name, string.Format("Width:{0}px", panLength), typeof (RadioButtonList));
						// createElem adds the list with ID name, which lets FindControl return it
						// here.
						RadioButtonList cb = (RadioButtonList) FindControl(name);
						// Items are added only on the first request; on postbacks the list's items
						// come back from the view state kept in the session.
						if (!IsPostBack)
							foreach (string s in src1)
							{
								cb.Items.Add(s);
								// The item whose text equals the stored value exactly is
								// preselected.
								if (data == s)
									cb.Items[cb.Items.Count - 1].Selected = true;
							}
					}
					break;
				case "COMBOBOX":
					{
						WebBudget.ControlWrap.CreateControl(fon, "label", string.Format("Width={0};Text=<br>&nbsp&nbsp{1}", panLength, nameNastr));
						// Same layout as the radio group, using a drop-down list.
						string[] src1 = src.Split(new char[] {','});

						createElem(fon, name, string.Format("Width:{0}px", panLength), typeof (DropDownList));
						DropDownList combObj = (DropDownList) FindControl(name);

						// As above, items are filled only when the page is not a postback.
						if (!IsPostBack)
						foreach (string s in src1)
						{
							var item = new ListItem(s);
							combObj.Items.Add(item);
							if (data == s)
								combObj.Items[combObj.Items.Count - 1].Selected = true;
						}
					}
					break;
				//Если дата
				case "DATEBOX":
					// Stored keywords are swapped for real dates from the user's working dates;
					// any other value is shown as it stands.
					WebBudget.UserSqlDates repDates = WebBudget.UserSqlDates.Instance;

					// The checks run in sequence on the possibly rewritten value; after a match
					// data holds a date text, so no later keyword can match again.
					if (data == "Расчетная дата")
					{
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.Current, WebBudget.CustomDateTime.DF.YMD);
					}
					if (data == "Текущая дата")
					{
						DateTime now = DateTime.Now;
						data = now.ToShortDateString();
					}
					// Three keywords each map to the start of the period and three to its end.
					if (data == "Начало периода" || data == "Начало расч. периода" || data == "Начальная дата")
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.Begin, WebBudget.CustomDateTime.DF.YMD);
					if (data == "Конец периода" || data == "Конец расч. периода" || data == "Конечная дата")
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.End, WebBudget.CustomDateTime.DF.YMD);

					// Builds "01.M.YYYY" from the working date and parses it back, so the text is
					// read in the current culture; month 3 of year Y gives the first day of that
					// month.
					if (data == "Начало расч. месяца")
					{
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.Current, WebBudget.CustomDateTime.DF.YMD);
						// ReSharper disable ReplaceWithStringIndexOf
						data = Convert.ToDateTime("01."+ Convert.ToDateTime(data).Month + "."+ Convert.ToDateTime(data).Year).ToShortDateString();
					}
					// The last day is picked by month number: 31 for months 1, 3, 5, 7, 8, 10 and
					// 12, 30 for 4, 6, 9 and 11, and for February 29 or 28.
					if (data == "Конец расч. месяца")
					{
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.Current, WebBudget.CustomDateTime.DF.YMD);
						string month = Convert.ToDateTime(data).Month.ToString();
						string year = Convert.ToDateTime(data).Year.ToString();
						DateTime dt = DateTime.Now;
						// Every month from 1 to 12 has a case, so the initial DateTime.Now is
						// always replaced.
						switch (month)
						{
							case "1":
							case "3":
							case "5":
							case "7":
							case "8":
							case "10":
							case "12":
								dt = Convert.ToDateTime("31." + month + "." + year);
						        break;
								case "4":
							case "6":
							case "9":
							case "11":
								dt = Convert.ToDateTime("30." + month + "." + year);
						        break;
							case "2":
								// The year counts as leap when dividing it by 4.0 gives a whole
								// number, e.g. a year divisible by 4 gets the 29th.
								if (Convert.ToInt32(year) / 4.0 == Math.Round(Convert.ToInt32(year) / 4.0))
									dt = Convert.ToDateTime("29." + month + "." + year);
								else
									dt = Convert.ToDateTime("28." + month + "." + year);
								break;
						}

						// The result is written back in the current culture's short date format.
						data = dt.ToShortDateString();
					}
					// Year start and year end are built as 01.01 and 31.12 of the working date's
					// year.
					if (data == "Начало года")
					{
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.Current, WebBudget.CustomDateTime.DF.YMD);
						data = Convert.ToDateTime("01.01." + Convert.ToDateTime(data).Year).ToShortDateString();
					}
					if (data == "Конец года")
					{
						data = WebBudget.CustomDateTime.ConvertToDMYP(repDates.Current, WebBudget.CustomDateTime.DF.YMD);
						data = Convert.ToDateTime("31.12." + Convert.ToDateTime(data).Year).ToShortDateString();
					}
					// One day before the working date.
					if (data == "Предыдущий день")
					{
						DateTime dt1 = Convert.ToDateTime(WebBudget.CustomDateTime.ConvertToDMYP(repDates.Current, WebBudget.CustomDateTime.DF.YMD)).AddDays(-1);
						data = dt1.ToShortDateString();

					}
					// ReSharper restore ReplaceWithStringIndexOf
					// ReSharper restore StringIndexOfIsCultureSpecific.1
					WebBudget.ControlWrap.CreateControl(fon, "label", string.Format("Width={0};Text=&nbsp&nbsp{1}", length, nameNastr));
					// Date boxes sit after a label of the common caption width; their width is
					// always 100 px, set by getLengthByCtrlTypeAndData.
					Control dateBox = (Control)WebBudget.ControlWrap.CreateControl(fon, "textbox", string.Format("Width={0}; Text={1}", controlLength, data));
					dateBox.ID = name;
					break;
				//В остальных случаях
				default:
					// Any other type gets a caption label and a control of that type name, so the
					// type string from the database chooses the control.
					WebBudget.ControlWrap.CreateControl(fon, "label", string.Format("Width={0};Text=&nbsp&nbsp{1}", length, nameNastr));
					// The type "editbox" in any letter case is mapped to the textbox control name.
					if (type.ToLower().Trim() == "editbox")
						type = "textbox";
					// The box takes what the caption leaves of the panel: with a 600 px panel and
					// a 150 px caption it is 450 px wide.
					Control Default = (Control)WebBudget.ControlWrap.CreateControl(fon, type, string.Format("Width={0}; Text=" + data, panLength - length));
					Default.ID = name;
					break;
			}
			// ReSharper restore StringLiteralTypo
		}
		/// <summary>
		/// Определяет длину контрола
		/// </summary>
		/// <param name="type">Вид настройки</param>
		/// <param name="data">Значение настройки</param>
		/// <returns></returns>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\ Report.create</para>
		/// </remarks>
		private static int getLengthByCtrlTypeAndData(string type, string data)
		{
			// Date boxes are fixed at 100 px; other types take 8 px per character of the value,
			// and checkboxes add 50 px for the box and gap, e.g. "Вкл." gives 4*8+50 = 82.
			int controlLength;
			// ReSharper disable StringLiteralTypo
			if (type == "DATEBOX")
				controlLength = 100;
			else
			{
				controlLength = data.Length * 8;
				if (type == "CHECKBOX")
					controlLength += 50;
			}
			// ReSharper restore StringLiteralTypo
			return controlLength;
		}
		/// <summary>
		/// Определяет наибольшую длину подписи
		/// </summary>
		/// <param name="drr">Массив строк настроек с полем [name]</param>
		/// <returns></returns>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\Report.createCommonControl</para>
		/// </remarks>
		private static int getMaxLength(DataRow[] drr)
		{
			// Returns the widest caption among the rows as 8 px per character plus 20 px, e.g. a
			// 12-character name gives 116; an empty array gives 0.
			int length = 0;
			foreach (DataRow dr in drr)
			{
				int tmp = dr["name"].ToString().Length*8 + 20;
				if (tmp > length)
					length = tmp;
			}
			return length;
		}
		/// <summary>
		/// Создает настройки запроса
		/// </summary>
		/// <param name="cid">Текущий пользователь</param>
		/// <param name="tp">Признак отчета на запросе SQUERY_</param>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\ Report.repPrint;report.aspx.cs-\ Report.changeVariant</para>
		/// </remarks>
		private void createCommonControl(WebBudget.UserID cid, bool tp)
		{
            // Picks the setting rows by object code, sorted by orders so settings appear in their
            // configured order; with none, no settings panel is made.
            if (tp)
            {
                // SQUERY_ reports take both plain and linked settings.
                DataRow[] drCollection = myDS.Tables[0].Select("obj_code='SQUERY_NASTR' or obj_code='SQUERY_LINK_NASTR'",
                    "orders", DataViewRowState.CurrentRows);
                if (drCollection.Length > 0)
                {
                    int maxLength1 = getMaxLength(drCollection);
                    maxLength = maxLength1;
                    // Panel1 gets one ctrlHeight row per setting plus padding, and every setting's
                    // caption gets the common width from getMaxLength so the controls line up.
                    createElem(FindControl("Form1"), "Panel1",
                        string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px",
                            (drCollection.Length * ctrlHeight + panFreeSpace), panLength), typeof (Panel));
                    Control fon = FindControl("Form1").FindControl("Panel1");
                    WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");
                    // Each property code is turned into its object id once here, and createNastr
                    // compares the property rows against these ids.
                    string prop_name = WebBudget.SqlCommon.GetObjectId("SQUERY_NASTR_CODE");
                    string prop_data = WebBudget.SqlCommon.GetObjectId("SQUERY_NASTR_VALUE");
                    string prop_type = WebBudget.SqlCommon.GetObjectId("SQUERY_NASTR_OBJECT");
                    string prop_source = WebBudget.SqlCommon.GetObjectId("SQUERY_NASTR_SOURCE");
                    string prop_save = WebBudget.SqlCommon.GetObjectId("SQUERY_NASTR_SAVE");
                    foreach (DataRow dr in drCollection)
                    {
                        createNastr(dr["link"].ToString().Trim(), dr["name"].ToString().Trim(), maxLength1, prop_name,
                            prop_data, prop_type, prop_source, fon, prop_save, tp);
                    }
                }
            }
            else
            {
                // Other reports take objects whose code starts with NASTR_QUERY_.
                DataRow[] drCollection = myDS.Tables[0].Select("obj_code like 'NASTR_QUERY_%'", "orders",
                    DataViewRowState.CurrentRows);
                if (drCollection.Length > 0)
                {
                    int maxLength1 = getMaxLength(drCollection);
                    maxLength = maxLength1;
                    createElem(FindControl("Form1"), "Panel1",
                        string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px",
                            (drCollection.Length * ctrlHeight + panFreeSpace), panLength), typeof (Panel));
                    Control fon = FindControl("Form1").FindControl("Panel1");
                    WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");
                    // For these reports the parameter name comes from QUERY_NASTR_SQLPARAM and the
                    // shown value from QUERY_NASTR_CAPTION.
                    string prop_name = WebBudget.SqlCommon.GetObjectId("QUERY_NASTR_SQLPARAM");
                    string prop_data = WebBudget.SqlCommon.GetObjectId("QUERY_NASTR_CAPTION");
                    string prop_type = WebBudget.SqlCommon.GetObjectId("QUERY_NASTR_CONTROL");
                    string prop_source = WebBudget.SqlCommon.GetObjectId("QUERY_NASTR_SOURCE");
                    string prop_save = WebBudget.SqlCommon.GetObjectId("QUERY_NASTR_SAVE");
                    foreach (DataRow dr in drCollection)
                    {
                        createNastr(dr["link"].ToString().Trim(), dr["name"].ToString().Trim(), maxLength1, prop_name,
                            prop_data, prop_type, prop_source, fon, prop_save, tp);
                    }
                }
            }
            // ReSharper disable StringIndexOfIsCultureSpecific.1
			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", "Text=\"<br>\"");
			// ReSharper restore StringIndexOfIsCultureSpecific.1
		}
        /// <summary>
        /// Создает строку отбора пользователя: подпись с названием отбора, кнопку вызова диалога отбора и подпись с количеством отобранных элементов
        /// </summary>
        /// <param name="name">Название отбора</param>
        /// <param name="code">Код отбора</param>
        /// <param name="dictCode">Код диалога отбора с параметрами</param>
        /// <param name="l">Наибольшая длина названия отбора</param>
        /// <param name="links">Отобранные записи через ';'</param>
        /// <param name="kol">Текст с количеством отобранных элементов</param>
        /// <param name="link">Ссылка на отбор</param>
        /// <param name="key">Ключ для имени подписи с количеством отобранных элементов</param>
        /// <remarks>
        /// 	<para>Источники вызова: report.aspx.cs-\Report.createQueryOtbors;report.aspx.cs-\Report.createQueryOtbors1</para>
        /// </remarks>
		private void createCtrl(string name, string code, string dictCode, int l, string links, string kol, string link, string key)
		{
			// Adds one row to Panel2 (created by the caller): the caption, a hidden list of chosen
			// records, a hidden dialog description, the "Отобрать..." button and a label with the
			// current count.
			string title = "Отобрать...";
			Control panel = FindControl("Form1").FindControl("Panel2");
			// The caption width is based on the longest caption in characters: l = 10 gives
			// (10+2)*8 = 96 px.
			WebBudget.ControlWrap.CreateControl(panel, "label", string.Format("Width={0};Text={1}",
						(l + 2)*8, "&nbsp" + name + "&nbsp")); // создает подпись с названием отбора
			Control hrStr = new Control();
			//----------------------------------

			HtmlInputHidden htmlLinkText = new HtmlInputHidden();
			// The hidden field is added to the form, not the panel, and carries the chosen records
			// as a comma list: "12;15;" becomes "12,15".
			htmlLinkText.ID = code + "_links";
			htmlLinkText.Value = links.Replace(';', ',').TrimEnd(',');
			// ReSharper disable InconsistentNaming
			FindControl("Form1").Controls.Add(htmlLinkText);
			// ReSharper restore InconsistentNaming

            string[] codes = dictCode.Split('^'); // разбиваем на имя диалога и условие
            // The part before '^' is the dialog name; only it is used to read the dialog's
            // CLOSE_CODE and OPEN_CODE, while the whole text goes to the client call.
            string dictName = codes[0]; // имя диалога

            string closeCode = WebBudget.SqlCommon.ExecuteScalar(string.Format("select dbo.get_val('{0}','CLOSE_CODE',null)", dictName));
            string openCode = WebBudget.SqlCommon.ExecuteScalar(string.Format("select dbo.get_val('{0}','OPEN_CODE',null)", dictName));
			// The count shown comes from the records stored in the database for link, not from
			// kol.
			string count = WebBudget.SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_records where link_up={0}", link)).Trim();
			int count1 = 0;
			bool tmp = true;

			// Only an all-digit answer is converted; any other text leaves the count at 0 and the
			// label shows "Не отобрано".
			foreach (char c in count)
			{
				if (!Char.IsDigit(c)) tmp = false;
			}
			if (tmp)
				count1 = Convert.ToInt32(count);

			string count2 = string.Format("Отобрано элементов:{0}", count1);
			if (count1 == 0)
				count2 = "Не отобрано";
			// ReSharper restore StringLiteralTypo
			// ReSharper restore StringIndexOfIsCultureSpecific.1
			hrStr.Visible = false;
			// The button is 8 px per character of its caption wide.
			Control button = (Control) WebBudget.ControlWrap.CreateControl(panel, "button",
			                                                               string.Format("Width={0};Text={1}", title.Length*8, title));
			Control lbl = (Control)WebBudget.ControlWrap.CreateControl(panel, "label", "Text=&nbsp" + count2);
			// An empty key falls back to the code, so the count label is named "Label_" plus the
			// code; the client call below receives this name.
			if (key == "")
				key = code;
			lbl.ID = "Label_" + key;

			string tmpLink = link;
			string linkTemp = tmpLink;
            // When the loaded objects carry link_state, the link is swapped for the current user's
            // copy of this selection, which is what the dialog should edit.
            if (myDS.Tables[0].Columns["link_state"] != null)
			{
				DataRow[] dr = myDS.Tables[0].Select(string.Format("link_state={0} and users={1}", tmpLink,WebBudget.UserID.Current.UID)); //определяет отбор пользователя
				if (dr.Length > 0)
				{
					tmpLink = dr[0]["link"].ToString(); 
				}
			}
			string nOtborLink = "";
			// Finds a token that starts with "nOtborLink" in the dialog text and cuts it at the
			// first space, then at the first '=', so "...nOtborLink2=..." gives "nOtborLink2".
			if (dictCode.IndexOf("nOtborLink") > -1)
			{
				nOtborLink = dictCode.Substring(dictCode.IndexOf("nOtborLink"));
				if (nOtborLink.IndexOf(" ") > -1)
				{
					nOtborLink = nOtborLink.Substring(0,nOtborLink.IndexOf(" "));
				}
				if (nOtborLink.IndexOf("=") > -1)
				{
					nOtborLink = nOtborLink.Substring(0,nOtborLink.IndexOf("="));
				}
			}
			string otborLink = "0";
			// When a form control with that token as ID was added earlier, its value is used;
			// otherwise "0".
			if (FindControl("Form1").FindControl(nOtborLink) != null)
			{
				otborLink = (FindControl("Form1").FindControl(nOtborLink) as HtmlInputHidden).Value;
			}
			// Every "@" plus the token in the dialog text is replaced by that value, letting one
			// selection's dialog depend on another field on the page.
			if (nOtborLink != "")
			{
				dictCode = dictCode.Replace("@" + nOtborLink, otborLink);
			}

			// The hidden field "Add_" plus code holds the dialog text and the user's selection
			// link, joined by '|', e.g. "DICT^cond|345".
			HtmlInputHidden textLink = new HtmlInputHidden();
            textLink.ID = "Add_" + code; // код вида отбора
			textLink.Value = dictCode + "|" + tmpLink; 
			
			// ReSharper disable InconsistentNaming
			FindControl("Form1").Controls.Add(textLink);
			// ReSharper restore InconsistentNaming

			string onClick =
			string.Format("CallOtbor('{0}','{1}','{2}','{3}','{4}')", dictCode.Replace("'", @"\'"), closeCode, openCode, code + "_links", lbl.ID);
			// Apostrophes in the dialog text were escaped for the JavaScript string, and CR-LF
			// pairs become spaces so the handler stays on one line.
			onClick = onClick.Replace("\r\n", " ");
            // вызов диалога 
            ((Button)button).Attributes["onclick"] = onClick;
            WebBudget.ControlWrap.CreateControl(panel, "label", "Text=<br>");
        }

        /// <summary>
        /// Создает пользовательский фильтр отчета по образцу фильтра запроса (QUERY_FILTER)
        /// </summary>
        /// <param name="cid">Текущий пользователь</param>
        /// <returns>Ссылка на созданный пользовательский фильтр</returns>
        /// <remarks>
        /// 	<para>Источники вызова: report.aspx.cs-\Report.repPrint;report.aspx.cs-\Report.getOtbors</para>
        /// </remarks>
		private string createUserFilter(WebBudget.UserID cid)
		{
			// Copies the report's QUERY_FILTER into a new QUERY_OTBORS filter owned by the user,
			// including every selection and its values, with no records selected, and returns the
			// new filter's link.
			string sUser = WebBudget.UserID.Current.UID;
            string object_id1 = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='QUERY_OTBORS'"); //ПОЛУЧАЕТ ссылку на объект  QUERY_OTBORS
			string ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select link from object_var where object=(select link from s_objects where code='QUERY_FILTER') and link_self={0}",
																			repNum)); //ПОЛУЧАЕТ  ФИЛЬТР ЗАПРОСА
            // The new filter is linked to the report through link_self and to the user through
            // users.
            WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})",
																			object_id1,repNum,sUser));
            // The insert gives back no key, so the link is read back by report and user; callers
            // reach this only when the user has no such filter, so the row found is the one just
            // inserted.
            string ufLink1 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select link from object_var where object=(select link from s_objects where code='QUERY_OTBORS') and link_self={0} and users={1}", repNum, sUser));
																			//ПОЛУЧАЕТ  ПОЛЬЗОВАТЕЛЬСКИЙ ФИЛЬТР
            DataSet dsFrom = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0}",
				                                                                ufLink)); //собирает список отборов фильтра запроса
			// Each selection of the query filter is copied under the user filter with the same
			// object, name and orders.
			IEnumerator enumFrom = dsFrom.Tables[0].Rows.GetEnumerator();
			while (enumFrom.MoveNext())
			{
				DataRow drFrom = (DataRow) enumFrom.Current;
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'{1}',{2},{3},{4})",
						drFrom["object"],drFrom["name"].ToString().Replace("'","''"),drFrom["orders"],sUser,ufLink1));  //ВНОСИТ отбор в пользовательский фильтр
                // The new selection's link is read back by the same values that were inserted.
                string link = WebBudget.SqlCommon.ExecuteScalar(string.Format("select link from object_var where object={0} and name='{1}' and orders={2} and users={3} and link_self={4}",
						drFrom["object"],drFrom["name"].ToString().Replace("'","''"),drFrom["orders"],sUser,ufLink1)).ToString();  //ВЫДЕЛЯЕТ ссылку на отбор
                DataSet dsFromVal = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var_values where link_up={0}",
																			drFrom["link"]));
				// Values are copied without the users column and with apostrophes doubled.
				foreach (DataRow dr in dsFromVal.Tables[0].Rows)
                    WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values (link_up,property,value)values({0},{1},'{2}')",
																			link,dr["property"],dr["value"].ToString().Replace("'","''")));
                // The copy starts with an empty record set.
                WebBudget.NewLib.clearOVR(link);
			}
			return ufLink1;
		}

		/// <summary>
		/// Создает панель отборов пользователя
		/// </summary>
		/// <param name="cid">Текущий пользователь</param>
		/// <param name="lastUserFilterLink">Ссылка на последний пользовательский фильтр</param>
		private void createQueryOtbors(WebBudget.UserID cid, object lastUserFilterLink)
		{
            // Picks the selections of the given user filter whose object code starts with
            // OTBOR_QUERY_; with none, no Panel2 is made.
            DataRow[] drCollection = myDS.Tables[0].Select(string.Format("obj_code like 'OTBOR_QUERY_%' and link_self={0}",
				lastUserFilterLink)); //Находит отборы пользовательского фильтра
			if (drCollection.Length > 0)
			{
				// Panel2 gets one btnHeight row per selection plus padding.
				createElem(FindControl("Form1"), "Panel2",
						   string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px", (drCollection.Length*btnHeight + panFreeSpace), panLength), typeof (Panel));
				Control fon = FindControl("Form1").FindControl("Panel2");
				WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");

				// Because drCollection is already limited to link_self equal to the filter link,
				// the first list takes every row when the link is given; the second list fills
				// only when it is null.
				ArrayList dataRowArrayList = new ArrayList();
				ArrayList dataRowArrayList1 = new ArrayList();
				int length1 = 0;


				foreach (DataRow dr in drCollection)
				{
					string str = "";
					object obj1 = dr["name"];
					if (obj1 != null)
					{
						str = obj1.ToString();
					}
					// length1 ends as the longest caption in characters, used by createCtrl for
					// every row so the buttons line up.
					if (str.Length > length1)
						length1 = str.Length;

					if (lastUserFilterLink != null)
					{
						if (dr["link_self"].ToString() == lastUserFilterLink.ToString())
						{
							dataRowArrayList.Add(dr);
						}
					}
					else
					{
						dataRowArrayList1.Add(dr);
					}
				}
				ArrayList arrayList;
				if (dataRowArrayList.Count == 0)
				{
					arrayList = dataRowArrayList1;
				}
				else arrayList = dataRowArrayList;

				// ReSharper disable ReplaceWithStringIndexOf
				for (int i = 0; i < arrayList.Count; i++)
				{
					DataRow dr = (DataRow) arrayList[i];
					string name = "";
					object obj1 = dr["name"];
					if (obj1 != null)
					{
						name = obj1.ToString();
					}
					// The object code becomes the control code, so hidden fields and the label are
					// named after it.
					string code = dr["OBJ_CODE"].ToString();

					// The dialog description and the stored count text are separate property
					// values of the selection.
					obj1 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select value from object_var_values where link_up={0} and property=(select dbo.obj_id('QUERY_OTBOR_DICTIONARY_CODE'))",
                        dr["link"]));
					string dictCode = "";
					if (obj1 != null)
					{
						dictCode = obj1.ToString();
					}


					obj1 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select value from object_var_values where link_up={0} and property=(select dbo.obj_id('QUERY_OTBOR_VALUE'))",
                        dr["link"]));
					string count = "";
					if (obj1 != null)
					{
						count = obj1.ToString();
					}
					// The server concatenates every stored record id with a ';' after each, e.g.
					// "12;15;"; an empty set gives "".
					string links = WebBudget.SqlCommon.ExecuteScalar(string.Format("declare @rec varchar(8000) set @rec = '' select @rec = @rec + convert(varchar(100), record)+ ';' from object_var_records where link_up={0} order by link_up,link select @rec", 
						dr["link"]));//отобранные записи
					string key = "";
					// An empty key makes createCtrl name the count label after the object code.
					createCtrl(name, code, dictCode, length1, links, count, dr["link"].ToString(),key);
				}
				// ReSharper restore ReplaceWithStringIndexOf
				WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", "Text=\"<br>\"");
			}
		}
		/// <summary>
		/// Создает элемент управления заданного типа и задает его свойства
		/// </summary>
		/// <param name="fon">Контрол, в который добавляется элемент</param>
		/// <param name="name">Идентификатор элемента</param>
		/// <param name="attr">Свойства элемента в виде "Имя:Значение;Имя:Значение"</param>
		/// <param name="type">Тип элемента</param>
		private static void createElem(Control fon, string name, string attr, Type type)
		{
			//Создаем элемент
			object elem = Activator.CreateInstance(type);
			((Control) elem).ID = name;
			//Создаем атрибуты
			string attributes = attr;
			// Parses "Name:Value;Name:Value" into a list where even positions are names and odd
			// positions values. Every part needs a ':' and the text must not end with ';'; a value
			// is cut at its second ':'.
			StringCollection attributesCollection = new StringCollection();
			// ReSharper disable StringLiteralTypo
			foreach (string attribute in attributes.Split(";".ToCharArray()))
			{
				//Разбираем на имя и значение
				string[] tmpStr = attribute.Split(":".ToCharArray());
				// Quotes and surrounding blanks are dropped from both halves.
				tmpStr[0] = tmpStr[0].Trim().Replace("\"", "");
				tmpStr[1] = tmpStr[1].Trim().Replace("\"", "");

				attributesCollection.Add(tmpStr[0]);
				                         attributesCollection.Add(tmpStr[1]);
			}
			// Each name is looked up as a public property of the new control; unknown or read-only
			// names are skipped.
			for (int i = 0; i < attributesCollection.Count; i += 2)
			{
				PropertyInfo pi = elem.GetType().GetProperty(attributesCollection[i]);
				if (pi != null && pi.CanWrite)
				{
					Type typeOfP1 = pi.PropertyType;
					// Values are converted by property type: Unit from text such as "135px", Color
					// by name, int, short, bool and string directly, and TextBoxMode only for
					// "MultiLine"; properties of other types are left unchanged.
					if (typeOfP1.Name == "TextBoxMode" && attributesCollection[i + 1] == "MultiLine")
						pi.SetValue(elem, TextBoxMode.MultiLine, null);
					if (typeOfP1 == typeof (Unit))
						pi.SetValue(elem, new Unit(attributesCollection[i + 1]), null);
					if (typeOfP1 == typeof (Color))
						pi.SetValue(elem, Color.FromName(attributesCollection[i + 1]), null);
					if (typeOfP1 == typeof (int))
						pi.SetValue(elem, Convert.ToInt32(attributesCollection[i + 1]), null);
					if (typeOfP1 == typeof (short))
						pi.SetValue(elem, Convert.ToInt16(attributesCollection[i + 1]), null);
					if (typeOfP1 == typeof (string))
						pi.SetValue(elem, attributesCollection[i + 1], null);
					if (typeOfP1 == typeof (bool))
						pi.SetValue(elem, Convert.ToBoolean(attributesCollection[i + 1]), null);
			   }
			}
			// ReSharper restore StringLiteralTypo
			fon.Controls.Add((Control) elem);
		}


		/// <summary>
		/// Определяет адрес для перехода на страницу печати
		/// </summary>
		/// <param name="stDoc">Код документа из словаря отчетов</param>
		/// <param name="print">Код печати документа</param>
		/// <returns></returns>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\ Report.docPrint</para>
		/// </remarks>
		private string getAddrForRedir(string stDoc, string print)
		{
			// Builds the address of the next print step for a document code: the print-variant
			// chooser when the document has print SQL, a message page otherwise, each prefixed
			// with the user's server address.
			string redAdr = "";
			string tp1 = null;
			// ReSharper restore InconsistentNaming
			// ReSharper restore LocalizableElement
            object mAdr1 = WebBudget.SqlCommon.ExecuteScalar(string.Format(
                    "select dbo.get_val('{0}','NASTR_XL_USER_SHABLON', {1})", sqlText(stDoc), WebBudget.UserID.Current.UID));
            // The user's template text is trimmed of '\n' and then '\r' at both ends, so "X\r\n"
            // becomes "X".
            if (mAdr1 != null && mAdr1 != DBNull.Value)
            {
                string sAdr1 = mAdr1.ToString().Trim(new[] {'\n'});
                tp1 = sAdr1.Trim(new[] {'\r'});
            }
            // The template, even when null, is stored in WBCache under "PrintVariants" for the
            // next page.
            WebBudget.WBCache.Set(tp1, "PrintVariants");
            var repGen = Request.QueryString["repGen"]; 
			string a;  // ReSharper restore CSharpWarnings::CS0219
			// repGen is passed on as "1" only when the query has exactly "1"; anything else, or
			// none, gives "0".
			if (repGen == "1")
                a = "1";
			else
                a = "0";

            string modeRezim = WebBudget.SqlCommon.GetUserObjectPropertyValue("NASTR_SERVER_REPORT_MODE", "CASE_VALUE");
			string modeRezim1 = modeRezim.Split(new[] {'#'})[0];
			// Both the record-selection SQL and the print SQL are read for the document; only when
			// both are missing or empty is the message page chosen.
			object getRecordSql =
                WebBudget.SqlCommon.ExecuteScalar(string.Format(
						"select dbo.get_val('{0}','PRINT_SELECT_RECORDS_SQL', 0)", sqlText(stDoc)));
            object sPrint =
				WebBudget.SqlCommon.ExecuteScalar(string.Format("select dbo.get_val('{0}','SQL_PRINT', 0)", sqlText(stDoc)));
			if ((getRecordSql == DBNull.Value || getRecordSql == null || getRecordSql.ToString() == "")
				&& (sPrint == DBNull.Value || sPrint == null || sPrint.ToString() == ""))
			{
                // The message text goes to WBCache under "Message" for message.aspx to show.
                WebBudget.WBCache.Set("В текущей версии данный режим не реализован", "Message");
				redAdr = "message.aspx";
			}
			else
			{
				// ReSharper restore InconsistentNaming
                redAdr = "ChoicePrintVariant.aspx?RepNum=" + stDoc + "&print=" + print + "&repGen=" + a + "&DateTime=" +   //переход к выбору варианта печати документа (ChoicePrintVariant.aspx)
						 DateTime.Now.ToShortDateString() + DateTime.Now.ToShortTimeString();
				// ReSharper restore InconsistentNaming
			}
			// The chosen page is made absolute with the user's server address; the chooser address
			// also carries a date-time value so each request differs.
			string redAdr2 = WebBudget.UserID.Current.RealServerAddress + redAdr;
			// ReSharper disable StringIndexOfIsCultureSpecific.1
			if (redAdr2.IndexOf("ChoicePrintVariant.aspx") == -1 && redAdr2.IndexOf("redirect.html") == -1 && redAdr2.IndexOf("message.aspx") == -1)
			{
				if (tp1.IndexOf("\r\n") > -1)
					tp1 = "";
				redAdr2 = redAdr2 + "?stDoc=" + stDoc + "&templ=" + tp1 + "&print=" + print + "&repGen=" + a + "&DateTime=" +
						  DateTime.Now.ToShortDateString() + DateTime.Now.ToShortTimeString();
			}
			// ReSharper restore StringIndexOfIsCultureSpecific.1
			return redAdr2;
		}

		/// <summary>
		/// Загрузка страницы: печать документа либо построение диалога отчета
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
			// Caching is turned off so the dialog, which depends on the database and the cache, is
			// rebuilt on every request.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			//Вычитываем данные пользователя
            WebBudget.UserID cid = WebBudget.UserID.Current;
            // Must run before any CreateControl call below.
            WebBudget.ControlWrap.InitControlWrap();
			//Вычитываем параметры формирования отчета
			repNum = sqlNumber(Request.QueryString["repNum"]);
	        string print = Request.QueryString["print"];
			variant = Request.QueryString["variant"];

			string nMode = Request.QueryString["nMode"];
			string cShablon = Request.QueryString["cShablon"];
			objCode = Request.QueryString["objCode"];
			gateLink = Request.QueryString["gateLink"];

			// A print value skips the dialog entirely; docPrint redirects or adds a hidden field.
			if (print != null)
				//Если вызвали печать отчета
                docPrint(print, cid, nMode, cShablon);

            else
            {
                // The "ReportControls" entry is written only by applyVariant, so the full build
                // runs until a variant is applied and the rebuild from cache runs afterwards.
                if (WebBudget.WBCache.Get("ReportControls") == null)
                {
                    //Если мы в первый раз вошли
                    repPrint(cid);
                }

                else
                {
                    // Если мы не первый раз входим (изменяется вариант печати)
                    changeVariant();
                }
            }
		}
		/// <summary>
		/// Изменение параметров варианта печати
		/// </summary>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\Report.Page_Load</para>
		/// </remarks>
		private void changeVariant()
		{
            // Rebuilds the dialog from the DataSet cached by applyVariant, so settings show the
            // values of the chosen variant instead of those freshly read from the database.
            WebBudget.UserID cid = WebBudget.UserID.Current;
			myDS = WebBudget.WBCache.Get("ReportControls") as DataSet;

            // The report type is worked out again because this request has no other record of it.
            nameRep = WebBudget.SqlCommon.ExecuteScalar(string.Format("select code from s_objects where link=(select object from object_var where link={0})", repNum));
            bool tp = nameRep.StartsWith("SQUERY_");
            WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "label", "Text=<br>");
            showTitle(cid);
            // Same build order as repPrint; createTree and createGroup read the variant drop-down
            // that createVariant puts in Panel0.
            createVariant(cid, myDS);
            createCommonControl(cid, tp);
            // Unlike repPrint, the user's latest filter is taken as found; no check against the
            // report's filter and no new filter is made here.
            if (!tp)
            {
                object Otbors = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", WebBudget.UserID.Current.UID, repNum));
                createQueryOtbors(cid, Otbors);
            }
            else
            {
                object Otbors1 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", WebBudget.UserID.Current.UID, repNum));
                createQueryOtbors1(cid, Otbors1);
            }
            createTree(myDS, cid);
            createGroup(myDS);
			createButton(tp);
		}

		/// <summary>
		/// Создает диалог отчета
		/// </summary>
		/// <param name="cid">Текущий пользователь</param>
		/// <remarks>
		/// 	<para>Источники вызова: report.aspx.cs-\Report.Page_Load</para>
		/// </remarks>
		private void repPrint(WebBudget.UserID cid)
		{
			// The code of the report object's type decides which procedure, object codes and
			// builders are used.
			nameRep = WebBudget.SqlCommon.ExecuteScalar(string.Format("select code from s_objects where link=(select object from object_var where link={0})", repNum));
			// ReSharper restore StringIndexOfIsCultureSpecific.1
			// ReSharper restore StringLiteralTypo
            bool tp = nameRep.StartsWith("SQUERY_"); //true, если код объекта отчета начинается с SQUERY_
            // First load of the report's objects and properties.
            myDS = exec_m_get_squery_objects(repNum, tp); //определяет список объектов отчета

            // When Otbor_Okato is given, the ATE dictionary rows for the "raion" value plus the
            // raion's own row are written into that selection of the user's filter before the
            // dialog is built.
            string Otbor_Okato = sqlNumber(Request.QueryString["Otbor_Okato"]);
            string strFieldName = "ATE";
            string strLongDescr = "ATE_SNAME";
            if (Otbor_Okato != null)
            {
                // Lists dictionary rows linked to the raion; the second call fetches the raion's
                // own row.
                string sql = string.Format("declare @ateheader int select @ateheader = dbo.obj_id('REFERENCE_ATE_HEADER') declare @str varchar(8000) select @str=' and C.LINK = TCD.CORR and TCD.OBJECT ='+convert(varchar(20),@ateheader)+' and TCD.CORR_DICT = {0}' exec SELECT_DICT_ATE 0, 0, NULL, '', ' [TCD_LINK] = TCD.LINK ', ' T_CORR_DICT TCD ', @str, ''", sqlNumber(Request.QueryString["raion"]));
                DataSet newIds = WebBudget.SqlCommon.ExecuteDataSet(sql);
                sql = string.Format("exec SELECT_DICT_ATE 0, 0, NULL, '', '', '',' and C.LINK = {0}'", sqlNumber(Request.QueryString["raion"]));
                DataSet titles = WebBudget.SqlCommon.ExecuteDataSet(sql);
                // The raion row is appended as a new row from its values, so both result sets must
                // have the same column layout.
                newIds.Tables[0].Rows.Add(titles.Tables[0].Rows[0].ItemArray);

                if (!tp)
                {
                    // The user's filters are taken newest first by orders: a filter that no longer
                    // matches the report's filter is deleted and the next one is tried, stopping
                    // at the first match or when none remain.
                    object ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", cid.UID, repNum));
                    bool again = true;
                    while (!(ufLink == null) & again)
                    {
                        if (!UFequalSF(ufLink.ToString(), cid))
                        {
                            deleteUF(ufLink.ToString(), cid);
                        }
                        else
                        {
                            again = false;
                        }
                        if (again)
                        {
                            ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", cid.UID, repNum));
                        }
                    }
                    // With no matching filter left a new one is copied and the objects are read
                    // again so myDS contains it, which saveOtbors needs to find the user's copy.
                    if (ufLink == null)
                    {
                        ufLink = createUserFilter(cid);
                        myDS = exec_m_get_squery_objects(repNum, tp);
                    }
                }
                else
                {
                    object ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", cid.UID, repNum));
                    bool again = true;
                    while (!(ufLink == null) & again)
                    {
                        if (!UFequalSF1(ufLink.ToString(), cid))
                        {
                            deleteUF1(ufLink.ToString(), cid);
                        }
                        else
                        {
                            again = false;
                        }
                        if (again)
                        {
                            ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", cid.UID, repNum));
                        }
                    }
                    if (ufLink == null)
                    {
                        ufLink = createUserFilter1(cid);
                        myDS = exec_m_get_squery_objects(repNum, tp);
                    }
                }
                // ATE supplies the record ids and ATE_SNAME the one-element caption.
                saveOtbors(Otbor_Okato, strFieldName, strLongDescr, newIds);
            }

            // Read again so the records and texts written above appear in the loaded properties.
            myDS = exec_m_get_squery_objects(repNum, tp);

			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "label", "Text=<br>");
			// reSharper disable StringIndexOfIsCultureSpecific.1
			showTitle(cid);
			createVariant(cid, myDS);
			createCommonControl(cid, tp);
			if (!tp)
			{
                // Same check-and-recreate loop as above; when the Otbor_Okato branch already ran
                // it finds its filter at once.
                object ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", cid.UID, repNum));
				bool again = true;
				while (!(ufLink == null) & again)
				{
					if (!UFequalSF(ufLink.ToString(), cid))
					{
						deleteUF(ufLink.ToString(), cid);
					}
					else
					{
						again = false;
					}
					if (again)
					{
                        ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", cid.UID, repNum));
					}
				}
				if (ufLink == null)
				{
					ufLink = createUserFilter(cid);
                    myDS = exec_m_get_squery_objects(repNum, tp);
				}
				
			// The link passed is the filter that matched or the one just created.
			createQueryOtbors(cid, ufLink);
			}
            else
            {
                // SQUERY_ reports keep their user filters as SQUERY_FILTER objects and compare
                // them with UFequalSF1.
                object ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", cid.UID, repNum));
                bool again = true;
                while (!(ufLink == null) & again)
                {
                    if (!UFequalSF1(ufLink.ToString(), cid))
                    {
                        deleteUF1(ufLink.ToString(), cid);
                    }
                    else
                    {
                        again = false;
                    }
                    if (again)
                    {
                        ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", cid.UID, repNum));
                    }
                }
                if (ufLink == null)
                {
                    ufLink = createUserFilter1(cid);
                    myDS = exec_m_get_squery_objects(repNum, tp);
                }

                createQueryOtbors1(cid, ufLink);
            }
			
	        // Trees come before groups; both read the variant drop-down built by createVariant.
	        createTree(myDS, cid);
			createGroup(myDS);
			createButton(tp);
			// reSharper restore StringIndexOfIsCultureSpecific.1
			// ReSharper restore RedundantStringFormatCall
			if (!ClientScript.IsStartupScriptRegistered("createReportOnLoad"))
			{
                // Registers, once per page, a script that defines createReportOnLoad1 calling
                // createReport with 1, the report link, the selection list and a final 1, while
                // the button passes 0. Building the list may create a user filter.
                string str1 = "<script language=JavaScript> function createReportOnLoad1() {" + (tp ?
                    string.Format("createReport({0},{1},'{2}',1);", 1, repNum, getOtbors1()) + "}" :
				string.Format("createReport({0},{1},'{2}',1);", 1, repNum, getOtbors()) + "}");
				str1 += "</script>";
				Page.RegisterStartupScript("createReportOnLoad", str1);
			}
			
            // For reports with a variant property that have stored variants and a built Panel0,
            // the chosen variant is applied at once; applyVariant caches myDS and redirects, so
            // the next request goes through changeVariant.
            if (myDS.Tables[1].Select("prop_code='SQUERY_USE_VARIANT'").Length > 0)
            {
                DataSet ds = WebBudget.SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", repNum));
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)  
                {
                    Control variantPanel = FindControl("Form1").FindControl("Panel0");
                    if (variantPanel != null)
				        applyVariant(variantPanel.FindControl("SqueryVariant") as DropDownList, new EventArgs());
                }
			}
		}
        /// <summary>
        /// Создает выбор варианта печати отчета
        /// </summary>
        /// <param name="cid">Текущий пользователь</param>
        /// <param name="ds">Объекты и свойства отчета</param>
        private void createVariant(WebBudget.UserID cid, DataSet ds)
        {
            // The variant chooser is built only when the report has a SQUERY_USE_VARIANT property
            // whose value is "1".
            DataRow[] drUseVariant = ds.Tables[1].Select("prop_code='SQUERY_USE_VARIANT'");
            if (drUseVariant.Length > 0)
            {
                // The user's remembered variant; sorting by users descending puts rows with a user
                // before rows without one, as DataView sorts nulls lowest.
                DataRow[] drUserVariant = ds.Tables[1].Select("prop_code='SQUERY_USER_VARIANT'", "users desc");
                bool RepHasVariant = drUserVariant.Length > 0;
                if ((drUseVariant[0]["value"] != DBNull.Value) && ((drUseVariant[0]["value"].ToString().Trim() == "1")))
                //value отвечает за то, что отчет имеет варианты печати
                {

                    // Lists the report's variants with their owners' names, ordered by owner and
                    // then variant name.
                    DataSet dsVariant = WebBudget.SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", repNum)); 
                    //список вариантов печати отчета с именами пользователей
                    if (dsVariant.Tables.Count > 0)
                    {
                        // A report with no variant gets one created for the current user, and the
                        // list is read again.
                        if (dsVariant.Tables[0].Rows.Count == 0)
                        //если ни одного варианта нет - создаем вариант и перечитываем список
                        {
                            WebBudget.SqlCommon.ExecuteScalar(string.Format("declare @resVar int exec IsvSqueryCreateVariant 1,{0},{1},null,null,@resVar output select @resVar", repNum,WebBudget.UserID.Current.UID));
                            dsVariant = WebBudget.SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", repNum));
                        }

                        // Panel0 holds two rows: 2*30+15 = 75 px.
                        createElem(FindControl("Form1"), "Panel0",
                            string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px",
                                2 * btnHeight + panFreeSpace, panLength), typeof(Panel));

                        Control panel = FindControl("Form1").FindControl("Panel0");

                        WebBudget.ControlWrap.CreateControl(panel, "label", "Text=<br>");
                        WebBudget.ControlWrap.CreateControl(panel, "label",
                            string.Format("Width={0};Text={1}", 128, "Выбор варианта"));
                        // The drop-down fills what the 128 px caption leaves: 600-128 = 472 px.
                        DropDownList bx = WebBudget.ControlWrap.CreateControl(panel, "dropdownlist",
                                                                                string.Format("Width={0}",
                                                                                              panLength - 128)) as
                                          DropDownList;
                        if (bx == null)
                        {
                            WebBudget.Logger.Error(string.Format("Ошибка при создании дропдаунлиста для выбора варианта"));
                            return;
                        }
                        bx.ID = "SqueryVariant";
                        bx.Items.Clear();
                        int i = 0;
                        bool pecVar = false;
                        // Each item shows the variant name and carries its link as value.
                        foreach (DataRow dr in dsVariant.Tables[0].Rows) //заполняем выпадающий список вариантами и ссылками на них
                        {
                          string varName = dr["var_name"].ToString(); 
                          ListItem item = new ListItem(varName,dr["link"].ToString());
                            bx.Items.Add(item);
                            // Without a variant in the address, the user's remembered variant is
                            // preselected; with one, the variant whose link equals it.
                            if (variant == null)
                            {
                                if (RepHasVariant)
                                    if (dr["link"].ToString() == drUserVariant[0]["value"].ToString().Trim()) 
                                    {
                                        bx.Items[i].Selected = true;
                                        pecVar = true;
                                    }
                            }
                            else if (dr["link"].ToString() == variant) 
                            {
                                bx.Items[i].Selected = true;
                                pecVar = true;
                            }
                            i++;
                        }
                        // When nothing matched, the first variant is preselected.
                        if (!pecVar)
                        {
                            bx.Items[0].Selected = true;
                        }

                        WebBudget.ControlWrap.CreateControl(panel, "label", "Text=<br>");
                        WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "label", "Text=<br>");

                        // AutoPostBack posts the page on every change; the drop-down is built
                        // again in Page_Load of that postback, so its change event reaches
                        // applyVariant.
                        bx.SelectedIndexChanged += new EventHandler(applyVariant);
                        bx.AutoPostBack = true; 
                    }
                }
            }
        }
        /// <summary>
        /// Adds a group row with a button that opens ReportGroup.aspx in a new window for the
        /// report's first SQUERY_GROUP object, or for the tree link the selected variant stores for
        /// that group.
        /// </summary>
        private void createGroup(DataSet ds)
		{
			// Only the first group row is used; its count only sizes the panel.
			DataRow[] drGrp = ds.Tables[0].Select("obj_code='SQUERY_GROUP'");
			if (drGrp.Length > 0) //выбранные группы
			{
				string ufLink = "";
				WebBudget.UserID cid = WebBudget.UserID.Current;
				// Reads the same variant list as createVariant; the variant's tree link is looked
				// up only when variants exist and Panel0 was built.
				DataSet dsVariant = WebBudget.SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", repNum)); // то же самое, что в createVariant
				Control variantPanel = FindControl("Form1").FindControl("Panel0");
				if (dsVariant.Tables.Count > 0 && dsVariant.Tables[0].Rows.Count > 0 && variantPanel != null)
				{
					DropDownList dl = variantPanel.FindControl("SqueryVariant") as DropDownList;
					if (dl == null)
					{
						WebBudget.Logger.Error("Не найден дропдаунлист со списком вариантов");
						return;
					}
					// Loads the selected variant's object rows and property rows, whose link_state
					// points back to report objects.
					DataSet dsVariants = WebBudget.SqlCommon.ExecuteDataSet(string.Format("exec ISV_GET_SQUERY_VARIANTS {0},null,{1}",
																							repNum,sqlNumber(dl.SelectedValue))); //получает настройки выбранного варианта печати
					DataRow[] drVariant = dsVariants.Tables[0].Select(string.Format("link_state={0}",
																					drGrp[0]["link"]));
					// The selected variant may have no row for this group. The group's own link is
					// kept then.
					if (drVariant.Length > 0)
					{
					string varLink = drVariant[0]["link"].ToString();
					DataRow[] drVarValues = dsVariants.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_TREE_LINK'",
																						varLink));
					if (drVarValues.Length > 0)
					{
						ufLink = drVarValues[0]["value"].ToString().Trim();
					}
					}
				}
				// Panel4 has one row per group plus one: one group gives 2*30+15 = 75 px.
				createElem(FindControl("Form1"), "Panel4",
						string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px", (drGrp.Length + 1)*btnHeight + panFreeSpace, panLength), typeof (Panel));
				Control fon = FindControl("Form1").FindControl("Panel4");
				
				WebBudget.ControlWrap.CreateControl(fon, "label", string.Format("Text={0}", "&nbsp" + drGrp[0]["name"] + "&nbsp"));
				string title = "...";
				Control button = (Control)WebBudget.ControlWrap.CreateControl(fon, "button",
															string.Format("Width={0};Text={1}", title.Length * 8, title));
				// The group's own link is used unless the variant supplied a tree link.
				string link = drGrp[0]["link"].ToString();
				if (ufLink != "")
				{
					link = ufLink;
				}
				// ReSharper restore InconsistentNaming
				Random random = new Random();
				// ReSharper disable InconsistentNaming
				string onClick = string.Format("event.returnValue=false;event.cancelBubble=true;window.open('ReportGroup.aspx?link={0}&rnd={1};')", link, random.Next(100000, 999999));
				((Button)button).Attributes["onclick"] = onClick;
				// The button ID carries the link, e.g. "GROUP345"; the random rnd value makes each
				// opened address differ.
				button.ID = "GROUP" + link;
			}
		}
		/// <summary>
		/// Создает дерево отборов
		/// </summary>
		/// <param name="ds">Объекты и свойства отчета</param>
		/// <param name="cid">Текущий пользователь</param>
		private void createTree(DataSet ds, WebBudget.UserID cid)
		{
			// treeLink is declared outside the loop, so a tree link found for one tree row stays
			// for the following rows unless replaced.
			string treeLink = "";
			// Id of the SQUERY_LINK_TREE object, used below to decide which column gives an item's
			// value.
			string rel = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_LINK_TREE'");
			DataRow[] drTree = ds.Tables[0].Select("obj_code='SQUERY_LINK_TREE'");
			if (drTree.Length > 0)
			{
				// Panel3 has one row per tree plus one: two trees give 3*30+15 = 105 px.
				createElem(FindControl("Form1"), "Panel3",
				           string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px", (drTree.Length + 1)*btnHeight + panFreeSpace, panLength), typeof(Panel));
				Control fon = FindControl("Form1").FindControl("Panel3");
				foreach (DataRow dr in drTree)
				{
					// For reports with variants, the tree link stored in the selected variant for
					// this tree decides which item is preselected.
					if (ds.Tables[1].Select("prop_code='SQUERY_USE_VARIANT'").Length > 0)
					{
                        DataSet dsVariant = WebBudget.SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", repNum));
                        if (dsVariant.Tables.Count > 0 && dsVariant.Tables[0].Rows.Count > 0)
						{
							DropDownList dl = FindControl("Form1").FindControl("Panel0").FindControl("SqueryVariant") as DropDownList;
							if (dl == null)
							{
								WebBudget.Logger.Error("Не найден дропдаунлист со списком вариантов");
								return;
							}
							// Needs Panel0 and its SqueryVariant drop-down from createVariant.
							DataSet dsVariants = WebBudget.SqlCommon.ExecuteDataSet(string.Format("exec ISV_GET_SQUERY_VARIANTS {0},null,{1}",
							                                                                      repNum,sqlNumber(dl.SelectedValue)));  //то же самое, что в createGroup
							DataRow[] drVariant = dsVariants.Tables[0].Select(string.Format("link_state={0}",
							                                                                dr["link"]));
							if (drVariant.Length > 0)
							{
								string varLink = drVariant[0]["link"].ToString();
								DataRow[] drVarValues = dsVariants.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_TREE_LINK'",
								                                                                  varLink));
								// When the variant has a row for this tree but no tree link, a
								// variant is created and the rows are read again; the code then
								// expects the row and its link to exist.
								if (drVarValues.Length == 0)
								{
									WebBudget.SqlCommon.ExecuteScalar(string.Format("declare @resVar int exec IsvSqueryCreateVariant 1,{0},{1},null,null,@resVar output select @resVar",
																			repNum,WebBudget.UserID.Current.UID));
									dsVariants = WebBudget.SqlCommon.ExecuteDataSet(string.Format("exec ISV_GET_SQUERY_VARIANTS {0},null,{1}",
																			repNum,sqlNumber(dl.SelectedValue)));
									drVariant = dsVariants.Tables[0].Select(string.Format("link_state={0}",
																															dr["link"]));
									varLink = drVariant[0]["link"].ToString();
									drVarValues = dsVariants.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_TREE_LINK'",
																													varLink));
								}
								treeLink = drVarValues[0]["value"].ToString().Trim();
							}
						}
					}
					// The items are the object the tree points to through link_state together with
					// its children.
					string query = string.Format("SELECT LINK, NAME,object,link_state FROM OBJECT_VAR WHERE LINK=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0}) OR LINK_SELF=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0})",
								 dr["link"]);
					// When the NASTR_TREE_GROUP_RELATION flag is not "0", the list is the tree row
					// itself plus those children owned by the user's group id from sysusers.
					object ctrl1 = WebBudget.SqlCommon.ExecuteScalar("select dbo.get_val('NASTR_TREE_GROUP_RELATION', 'BIT_VALUE', 0)");
					if ((ctrl1 != DBNull.Value) && (ctrl1.ToString().Trim() != "0"))
						query = string.Format("SELECT LINK, NAME,object,link_state FROM OBJECT_VAR ov WHERE (LINK= {0} OR (LINK_SELF=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0}))and users=(select gid from sysusers where uid={1}))",
									dr["link"],WebBudget.UserID.Current.UID);
                    DataSet dsDict =  WebBudget.SqlCommon.ExecuteDataSet(query);
					WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");

					WebBudget.ControlWrap.CreateControl(fon, "label", string.Format("Width={0};Text={1}",
						(dr["name"].ToString().Length + 2)*8, "&nbsp" + dr["name"] + "&nbsp"));
					// The user's own saved choice for this tree, used when no variant tree link
					// was found.
					DataRow[] drLinkedDict = ds.Tables[0].Select("obj_code='SQUERY_LINK_USER_TREE' and link_self=" + dr["link"]);
					// The control key is the SQUERY_KEY value without its first character followed
					// by the tree's orders, e.g. "#AB" with orders 3 gives "AB3".
					DataRow[] drListKey = ds.Tables[1].Select("prop_code='SQUERY_KEY' and link_up=" + dr["link"]);
					string listKey = "";
					if (drListKey.Length > 0 && drListKey[0]["value"] != null)
					{
						listKey = drListKey[0]["value"].ToString();
					}
					if (listKey.Length > 0)
					{
						listKey = listKey.Substring(1);
					}
					listKey = listKey + dr["orders"];

					WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");
					// The drop-down and the read-only 600x50 text box "tb_" plus key show the same
					// choice; the box displays the chosen item's full name.
					DropDownList listObj = (DropDownList) WebBudget.ControlWrap.CreateControl(fon, "dropdownlist", string.Format("Text={0}", "&nbsp" + dr["name"] + "&nbsp"));
					WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");

					TextBox tb = WebBudget.ControlWrap.CreateControl(fon, "textbox", string.Format("Width={0};Height={2};Text={1}",600, dr["name"],50)) as TextBox;
					if (tb == null)
					{
						WebBudget.Logger.Error("Ошибка при создании текстбокса с названием иерархического отбора");
						return;
					}

					tb.ID = "tb_" + listKey;
					tb.ReadOnly = true;
					tb.TextMode = TextBoxMode.MultiLine;

					if (listObj == null)
					{
						WebBudget.Logger.Error("Ошибка при создании дропдаунлиста со списком иерархических отборов");
						return;
					}
					listObj.ID = listKey;
					listObj.Items.Clear();
					bool selFlag = true;
					// Items from the SQUERY_LINK_TREE object take their link_state as value; all
					// others take their own link.
					foreach (DataRow dictDR in dsDict.Tables[0].Rows)
					{
						ListItem item;
						if (dictDR["object"].ToString().Trim() == rel)
							item = new ListItem(dictDR["name"].ToString(), dictDR["link_state"].ToString());
						else
						    item = new ListItem(dictDR["name"].ToString(), dictDR["link"].ToString());
						listObj.Items.Add(item);
						// Preselection compares the row's own link, not the item value: against
						// the user's saved choice when there is no tree link, otherwise against
						// the tree link.
						if (treeLink == "")
						{
							if ((drLinkedDict.Length > 0) && (drLinkedDict[0]["link_state"].ToString() == dictDR["link"].ToString()))
							{
							    tb.Text = listObj.Items[listObj.Items.Count - 1].Text;
							    listObj.Items[listObj.Items.Count - 1].Selected = true;
								selFlag = false;
							}
						}
						else
						{
							if (dictDR["link"].ToString() == treeLink)
							{
								tb.Text = listObj.Items[listObj.Items.Count - 1].Text;
								listObj.Items[listObj.Items.Count - 1].Selected = true;
								selFlag = false;
							}
						}
					}
					// With no match the first item is preselected.
					if (selFlag)
					{
						listObj.Items[0].Selected = true;
					}
                    // при смене выбора показываем название выбранного элемента в текстбоксе
					listObj.Attributes["OnChange"] = string.Format("document.all['tb_{0}'].value=this.options[this.selectedIndex].text", listKey);
					WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");
				}
				WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "label", "Text=<br>");			
			}
		}
        /// <summary>
        /// Создает панель отборов пользователя для отчета на запросе SQUERY_
        /// </summary>
        /// <param name="cid">Текущий пользователь</param>
        /// <param name="lastUserFilterLink">Ссылка на последний пользовательский фильтр</param>
        private void createQueryOtbors1(WebBudget.UserID cid, object lastUserFilterLink)
		{
		    // Takes the user filter's selections sorted by orders; with none, no Panel2 is made.
		    DataRow[] drCollection = myDS.Tables[0].Select(string.Format("link_self = {0}", lastUserFilterLink),
				"orders", DataViewRowState.CurrentRows); //отборы пользовательского фильтра

            // Each selection takes the orders of the report selection it copies, found through
            // link_state; this changes only myDS in memory and needs that source row to be
            // present.
            foreach (DataRow dr in drCollection)
			{
					DataRow[] drTmp = myDS.Tables[0].Select(string.Format("link={0}", dr["link_state"]));
					dr["orders"] = drTmp[0]["orders"];
			}
			if (drCollection.Length > 0)
			{
				createElem(FindControl("Form1"), "Panel2",
				           string.Format("Height:{0}px;Width:{1}px;BorderStyle:Solid;BorderWidth:1px", (drCollection.Length*btnHeight + panFreeSpace), panLength), typeof (Panel));
				Control fon = FindControl("Form1").FindControl("Panel2");
				WebBudget.ControlWrap.CreateControl(fon, "label", "Text=<br>");
				ArrayList arrList = new ArrayList();
				int length1 = 0;
				// length1 ends as the longest caption in characters; every row is kept in display
				// order.
				foreach (DataRow dr in drCollection)
				{
					string str = "";
					object obj1 = dr["name"];
					if (obj1 != null)
					{
						str = obj1.ToString();
					}
					if (str.Length > length1)
						length1 = str.Length;
					arrList.Add(dr); //добавляем отбор в служебный массив
                }

                // ReSharper restore LocalizableElement
                // ReSharper restore StringLiteralTypo
                for (int i = 0; i < arrList.Count; i++)
				{
					// Values and records come from the user's copy (link), while the dialog, its
					// condition and the key come from the source selection (link_state).
					DataRow dr = (DataRow) arrList[i];

                        DataRow[] drFilter = myDS.Tables[1].Select(
                            string.Format("link_up={0} and prop_code='SQUERY_OTBOR_VALUE'", dr["link"]), "prop_code",
                            DataViewRowState.CurrentRows);
                        DataRow[] drFilter1 = myDS.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_OTBOR_DICTIONARY'", dr["link_state"])
                            , "prop_code", DataViewRowState.CurrentRows);
                        DataRow[] drFilterWhere = myDS.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_DICT_WHERE'", dr["link_state"]), "prop_code", DataViewRowState.CurrentRows);
                        DataRow[] drFilterKey = myDS.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_KEY'", dr["link_state"]), "prop_code", DataViewRowState.CurrentRows);

						DataRow[] drFilterOX = myDS.Tables[0].Select(string.Format("link={0}", dr["link_state"] ), null , DataViewRowState.CurrentRows);
                    string filter2 = "";
                    object obj1 = dr["name"];
                    if (obj1 != null)
                    {
                        filter2 = obj1.ToString();
                    }
                    // The code is the row's position: the first row gets "SQUERY_OTBOR0".
                    string code = "SQUERY_OTBOR" + i.ToString();
                    if (drFilter1.Length > 0)
                    {
                        obj1 = drFilter1[0]["value"];     
                    }
                    else
                    {
                        obj1 = "";
                    }
                    string filterSQL = "";
                    if (obj1 != null)
                    {
                        filterSQL = obj1.ToString(); //код диалога отбора
                        // The dialog condition is appended after '^' unless it refers to a.link,
                        // either after a blank or '=', or at its start, in any letter case; e.g.
                        // "a.type=3" gives "DICT^a.type=3", "a.link in (...)" gives "DICT".
                        if ((drFilterWhere.Length != 0) && (drFilterWhere[0]["value"] != null)
                            &&( drFilterWhere[0]["value"].ToString().ToLower().IndexOf(" a.link") == -1) 
                            && (drFilterWhere[0]["value"].ToString().ToLower().IndexOf("=a.link") == -1)
                            && (drFilterWhere[0]["value"].ToString().ToLower().IndexOf("a.link") != 0) 
                            )
                        {
                            filterSQL = filterSQL + "^" + drFilterWhere[0]["value"].ToString();
                        }
                    }
                    if (drFilter.Length > 0)
                    {
                        obj1 = drFilter[0]["value"];
                    }
                    else
                    {
                        obj1 = "";
                    }
                    string values = "";
                    if (obj1 != null)
                    {
                        values = obj1.ToString();
                    }
                    // The label key is the SQUERY_KEY value without its first character followed
                    // by the source row's orders, e.g. "#K" with orders 4 gives "K4" and the label
                    // "Label_K4".
                    string orders = ""; 
                    if (drFilterKey.Length != 0 && drFilterKey[0]["value"] != null)
                    {
                        orders = drFilterKey[0]["value"].ToString();
                        if (orders.Length > 0)
                        {
                            orders = orders.Substring(1);
                        }
                    }
                    // Without a source row, the copy's own orders is used.
                    if (drFilterOX.Length > 0)
                    {
                        if (drFilterOX[0]["orders"] != null)
                        {
                            orders += drFilterOX[0]["orders"].ToString();
                        }
                        else
                        {
                            orders += code; 
                        }
                    }
                    else if (dr != null)
                    {
                        orders += dr["orders"].ToString();
                    }
                    else
                    {
                        orders += code;
                    }
                    // Record ids of the user's copy joined with ';', as in createQueryOtbors.
                    object obj2 = WebBudget.SqlCommon.ExecuteScalar(string.Format("declare @rec varchar(8000) set @rec = '' " +
																				"select @rec = @rec + convert(varchar(100), record)+ ';' " +
																				"from object_var_records where link_up={0} order by link_up select @rec", dr["link"]));
                    // The SQUERY_OTBOR_VALUE text and the built key go to createCtrl; the count
                    // label text itself is computed there from the database.
                    createCtrl(filter2, code, filterSQL, length1, obj2.ToString(), values, dr["link"].ToString(), orders);
                }
				WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", "Text=\"<br>\"");
			}
		}
        /// <summary>
        /// Создает пользовательский фильтр для отчета на запросе SQUERY_ по отборам запроса (SQUERY_OTBOR)
        /// </summary>
        /// <param name="cid">Текущий пользователь</param>
        /// <returns>Ссылка на созданный пользовательский фильтр</returns>
        private string createUserFilter1(WebBudget.UserID cid)
		{
			// Creates a SQUERY_FILTER for the user and copies each SQUERY_OTBOR of the report into
			// it as a SQUERY_USER_OTBOR that points back through link_state, with empty check and
			// value properties and the source's records.
			string sUser = WebBudget.UserID.Current.UID;
            string object_id1 = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_FILTER'");
			WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})",object_id1,repNum,sUser));


			// Callers reach this only when the user has no SQUERY_FILTER for the report, so the
			// newest row by orders is the one just inserted.
			string object_var_id1 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_FILTER') and users={1} order by orders desc",repNum,sUser));
            // Sources are read in name order, which is also the order UFequalSF1 compares.
            DataSet dsFrom = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name",
                                                                                repNum));
            string object_id2 = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_USER_OTBOR'");
            string object_id3 = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_CHECK'");
            string object_id4 = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_VALUE'");
			IEnumerator enumFrom = dsFrom.Tables[0].Rows.GetEnumerator();
			while (enumFrom.MoveNext())//перебираем отборы запроса
			{
				DataRow drFrom = (DataRow) enumFrom.Current;
                // The copy keeps the source's name and orders and records the source link in
                // link_state.
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var (object,name,orders,users,link_self,link_state)values({0},'{1}',{2},{3},{4},{5})",
						object_id2, drFrom["name"].ToString().Replace("'","''"), drFrom["orders"], sUser, object_var_id1 , drFrom["link"]));
				// ExecuteScalar takes the first column of "select *", so this relies on link being
				// the first column of object_var.
				string object_var_id2 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select * from object_var where link_self={0} and link_state={1}",
						object_var_id1,drFrom["link"]));
				// The check and value properties start empty for the user.
				WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})",
						object_var_id2,object_id3,sUser));
				WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})",
						object_var_id2,object_id4,sUser));
				DataSet dsFromRecord = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var_records where link_up={0}",
						drFrom["link"]));

				// Unlike createUserFilter, the copy starts with the source's records.
				WebBudget.NewLib.clearOVR(object_var_id2);
				foreach (DataRow dr in dsFromRecord.Tables[0].Rows)
					WebBudget.NewLib.addOVR(object_var_id2, dr["record"].ToString());
			}
			return object_var_id1;
		}
        /// <summary>
        /// Удаляет пользовательский фильтр отчета на запросе SQUERY_
        /// </summary>
        /// <param name="link">Ссылка на пользовательский фильтр</param>
        /// <param name="cid">Текущий пользователь</param>
        private static void deleteUF1(string link, WebBudget.UserID cid)
        {
            // Passes the link to M_DEL_STEP through a temporary table that is dropped afterwards.
            WebBudget.SqlCommon.ExecuteNonQuery(string.Format("create table #TEMP (link int) insert into #TEMP (link)values({0})  EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", link));
        }
        /// <summary>
        /// Проверяет, соответствует ли пользовательский фильтр отборам запроса SQUERY_
        /// </summary>
        /// <param name="link">Ссылка на пользовательский фильтр</param>
        /// <param name="cid">Текущий пользователь</param>
        /// <returns>true, если каждому отбору запроса соответствует отбор пользовательского фильтра</returns>
        private bool UFequalSF1(string link, WebBudget.UserID cid)
		{
			// Both lists are sorted by name; the filter matches only when the counts agree and
			// each copy's link_state equals the source link at the same position, e.g. sources
			// A=10, B=11 need copies A and B pointing to 10 and 11.
			bool result = true;
			DataSet dsFilter = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name",
			                                                                    repNum));
			DataSet dsUserFilter = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} order by name",
			                                                                        link));
			// An added or removed report selection changes the count, which makes repPrint delete
			// and recreate the filter.
			if (dsUserFilter.Tables[0].Rows.Count != dsFilter.Tables[0].Rows.Count) 
				result = false;
			else
			{
				for (int i = 0; i < dsUserFilter.Tables[0].Rows.Count; i++)
				if (dsUserFilter.Tables[0].Rows[i]["link_state"].ToString().Trim() != dsFilter.Tables[0].Rows[i]["link"].ToString().Trim())
						result = false;	
			}
			return result;
		}
        /// <summary>
        /// Возвращает через запятую отмеченные отборы пользовательского фильтра отчета на запросе SQUERY_ (0 для неотмеченных)
        /// </summary>
        /// <returns>Список отборов</returns>
		private string getOtbors1()
		{
			// Builds the comma list given to createReport: for each selection of the user's
			// SQUERY_FILTER in myDS, its link when its check value is "1", else "0".
			WebBudget.UserID cid = WebBudget.UserID.Current;
			string sUser = WebBudget.UserID.Current.UID;
            string object_code = WebBudget.SqlCommon.ExecuteScalar(string.Format("select code from s_objects where link=(select object from object_var where link={0})", repNum));
			// Without a filter one is created; its rows are then not in myDS, so the list comes
			// out empty.
			object object_var_id1 = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={0} and users={1} and object=dbo.obj_id('SQUERY_FILTER') order by orders desc",
				repNum,sUser));
			string object_var_id2;
			if ((object_var_id1 != DBNull.Value) && (object_var_id1 != null)) 
				object_var_id2 = object_var_id1.ToString();
			else
                object_var_id2 = createUserFilter1(cid);
            string pr1 = WebBudget.SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_CHECK'").ToString();
			string otbors1 = "";
			// Only reports whose code starts with SQUERY_ produce entries; a selection with no
			// check row adds nothing, so "101,0,103" has one entry per checked or unchecked
			// selection.
			if (object_code.StartsWith("SQUERY_")) 
				foreach (DataRow dr1 in myDS.Tables[0].Rows)
					if (dr1["link_self"].ToString() == object_var_id2)
						foreach (DataRow dr in myDS.Tables[1].Rows)
							if ((dr1["link"].ToString() == dr["link_up"].ToString()) && (dr["property"].ToString() == pr1))  //SQUERY_OTBOR_CHECK
								if (dr["value"].ToString().Trim() == "1")
									otbors1 += dr["link_up"].ToString().Trim() + ",";
								else
									otbors1 += "0,";
			// The trailing comma is removed; an empty list stays "".
			if (otbors1.Length > 0)
				otbors1 = otbors1.Substring(0, otbors1.Length - 1);
			return otbors1;
		}
        /// <summary>
        /// Возвращает ссылку на пользовательский фильтр отчета, создавая его при отсутствии
        /// </summary>
        /// <returns>Ссылка на пользовательский фильтр</returns>
		private string getOtbors()
		{
			// ReSharper disable NotResolvedInText
			// ReSharper restore ReplaceWithStringIndexOf
			WebBudget.UserID cid = WebBudget.UserID.Current;

            string sUser = cid.UID;

            // Newest QUERY_OTBORS filter of the user for this report; other reports pass this
            // single link to createReport instead of a list.
            string userFilter = string.Format("select top 1 link from object_var where link_self={0} and users={1} and object=dbo.obj_id('QUERY_OTBORS') order by orders desc", repNum, sUser);
            object LinkUserFilter = WebBudget.SqlCommon.ExecuteScalar(userFilter);
			string linkToUserFilter;
			// No filter creates one through createUserFilter, whose link is returned.
			if ((LinkUserFilter != DBNull.Value) && (LinkUserFilter != null))
                linkToUserFilter = LinkUserFilter.ToString();

			else
                linkToUserFilter = createUserFilter(cid);

            return linkToUserFilter;
        }
        /// <summary>
        /// Создает кнопку формирования отчета, вызывающую createReport(1, repNum, отборы, 0)
        /// </summary>
        /// <param name="tp">Признак отчета на запросе SQUERY_</param>
        private void createButton(bool tp)
		{
			// The 160x30 build button calls createReport with 1, the report link, the selection
			// text and 0; the selection text is fixed when the page is built.
			Control button = (Control)WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Button", string.Format("Width={0}; Height={2}; Text={1}", 160, "Сформировать отчет", 30));
			string otbors;
			if (tp)
				otbors = getOtbors1();
			else
				otbors = getOtbors();
			
			((Button)button).Attributes["onclick"] = string.Format("createReport({0},{1},'{2}',0);", 1, repNum, otbors);
			// The ID is set after CreateControl has added the button.
			button.ID = "btnDown";
		}
        /// <summary>
        /// Выводит заголовок отчета
        /// </summary>
        /// <param name="cid">Текущий пользователь</param>
        private void showTitle(WebBudget.UserID cid)
		{
            // The report name is read from the report object and centred over the panel width with
            // leading spaces.
            string title = WebBudget.SqlCommon.ExecuteScalar(string.Format("select name from object_var where link={0}", repNum)); //определяем название отчета
			string title1 = centredCaption(title, panLength, fontSize);
			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", string.Format("font size = {0};Text={1}", fontSize, title1));
			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", "Text=\"<br>\"");
			// A rule as wide as the panels separates the title from the dialog.
			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", string.Format("Text=\"<hr>\";Width={0}", panLength));
			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", "Text=\"<br>\"");
			WebBudget.ControlWrap.CreateControl(FindControl("Form1"), "Label", "Text=\"<br>\"");
		}
        /// <summary>
        /// Переходит на страницу печати документа либо добавляет на форму скрытое поле режима
        /// </summary>
        /// <param name="print">Код печати документа</param>
        /// <param name="cid">Текущий пользователь</param>
        /// <param name="nMode">Режим печати</param>
        /// <param name="cShablon">Шаблон печати</param>
        private void docPrint(string print, WebBudget.UserID cid, string nMode, string cShablon)
		{
			// stDoc is read from the address; nMode and cShablon are added when both are given,
			// cShablon alone when nMode is missing, and nMode alone is dropped.
			string reqAddr = getAddrForRedir(Request.QueryString["stDoc"], print);
			string reqAddr1;
			if ((nMode != null) && (cShablon != null))
			{
				reqAddr1 = reqAddr;
				reqAddr = reqAddr1 + "&nMode=" + nMode + "&cShablon=" + cShablon;
			}
			if ((nMode == null) && (cShablon != null))
				reqAddr = reqAddr + "&cShablon=" + cShablon;
            // Redirects when print has no comma or when the chooser or redirect page was chosen;
            // e.g. print "5" always redirects, while "5,6" with the message page adds the hidden
            // field and renders the page.
            if ((print.IndexOf(',') == -1) || (reqAddr.IndexOf("ChoicePrintVariant.aspx") > -1) || (reqAddr.IndexOf("redirect.html") > -1))
                Response.Redirect(reqAddr);
			else
			{
				// The hidden field "hihMode" holds the text "null" on the rendered form.
				HtmlInputHidden tmpHtmlObj = new HtmlInputHidden();
				tmpHtmlObj.ID = "hihMode";
				tmpHtmlObj.Value = "null";
				// ReSharper disable InconsistentNaming
				FindControl("Form1").Controls.Add(tmpHtmlObj);
				// ReSharper restore InconsistentNaming
			}
		}
        /// <summary>
        /// Метод перегружен: <code>Смотреть docPrint</code> 
        /// </summary>
        /// <param name="print">Код печати документа</param>
        /// <param name="cid">Текущий пользователь</param>
        private void docPrint(string print, WebBudget.UserID cid)
		{
			// Both optional arguments are null, so only the base address is used.
			docPrint(print, cid, null, null);
		}
        /// <summary>
        /// Удаляет пользовательский фильтр отчета
        /// </summary>
        /// <param name="userFilterLink">Ссылка на пользовательский фильтр</param>
        /// <param name="cid">Текущий пользователь</param>
        private static void deleteUF(string userFilterLink, WebBudget.UserID cid)
        {
            // Same deletion as deleteUF1, through M_DEL_STEP and a temporary table.
            WebBudget.SqlCommon.ExecuteNonQuery(string.Format("create table #TEMP (link int) insert into #TEMP (link)values({0})  EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", userFilterLink)); 
        }
        /// <summary>
        /// Сравнивает фильтр запроса и пользовательский фильтр
        /// </summary>
        /// <param name="userFilterLink">Ссылка на пользовательский фильтр</param>
        /// <param name="cid">Текущий пользователь</param>
        /// <returns>true, если объекты отборов фильтров совпадают</returns>
        private bool UFequalSF(string userFilterLink, WebBudget.UserID cid)
        {
            // The user filter matches when it has as many selections as the report's QUERY_FILTER
            // and, sorted by object id, each position has the same object: [5,7] against [5,7] is
            // true, [5] against [5,7] is false.
            bool result = true;
            DataSet dsFilter = WebBudget.SqlCommon.ExecuteDataSet(string.Format(
                "select * from object_var where link_self=(select link from object_var where link_self={0} and " +
                "object = (select link from s_objects where code like 'QUERY_FILTER')) order by object",
                repNum)); // отборы фильтра запроса
            DataSet dsUserFilter = WebBudget.SqlCommon.ExecuteDataSet(string.Format(
                "select * from object_var where link_self={0} order by object",
                userFilterLink)); // отборы пользовательского фильтра
            // Names and orders are not compared, so renaming a selection keeps the filter.
            if (dsUserFilter.Tables[0].Rows.Count != dsFilter.Tables[0].Rows.Count)
                result = false; // если настройка отборов была изменена = false
            else
            {
                for (int i = 0; i < dsUserFilter.Tables[0].Rows.Count; i++)
                    if (dsUserFilter.Tables[0].Rows[i]["object"].ToString() != dsFilter.Tables[0].Rows[i]["object"].ToString()) // сравниваются объекты отборов
                        result = false;
            }
            return result;
        }


		/// <summary>
		/// Выравнивание текста по центру пробелами
		/// </summary>
		/// <param name="caption">Текст</param>
		/// <param name="length">Ширина области</param> 
		/// <param name="fontSize">Размер шрифта</param>
		/// <returns>Текст с ведущими пробелами</returns>
        private static string centredCaption(string caption, int length, int fontSize)
		{
			// Free width is the area minus 8 px per character at font 8; a negative value is
			// raised by whole widths: 20 characters give 600-160 = 440, 100 characters give
			// -200+600 = 400.
			int spaceLength = length - caption.Length*fontSize;
			// ReSharper restore StringIndexOfIsCultureSpecific.1
			for (;spaceLength < 0;)
				spaceLength += length;
			// ReSharper restore RedundantStringFormatCall
			double space = spaceLength/fontSize;
			// The division is between ints, so it truncates before the double: 440/8 gives 55
			// spaces, 441/8 also 55.
			int space1 = Convert.ToInt32(space);
			StringBuilder sp = new StringBuilder(@"");
			for (int i = 0; i < space1; i++)
				sp.Append(@"&nbsp");
			return sp.ToString() + caption;
		}


		#region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}
		#endregion

		//event handlers
		private void applyVariant(object sender, EventArgs e)
		{
			// Each top-level control is disposed before the variant is applied; the request ends
			// in a redirect, so the page is never rendered.
			foreach (Control ctr in Controls)
			{
				ctr.Dispose();
			}
			// ReSharper disable SpecifyStringComparison
			// ReSharper restore SpecifyStringComparison
			DropDownList dl = sender as DropDownList;
			// ReSharper restore InconsistentNaming
			WebBudget.UserID cid = WebBudget.UserID.Current;
			
			// Called by the drop-down's change event or directly from repPrint, with the
			// SqueryVariant list as sender.
			if (dl == null) 
			{
				WebBudget.Logger.Error(string.Format("Вместо переданного дропдаунлиста со списком вариантов получен null"));
				return;
			}

			// The procedure name starts the batch, so it runs without exec; it returns the
			// variant's object rows and property rows.
			string query = string.Format("ISV_GET_SQUERY_VARIANTS {0},null,{1}",repNum,sqlNumber(dl.SelectedValue));
			// ReSharper restore InconsistentNaming
			DataSet dsVariants = WebBudget.SqlCommon.ExecuteDataSet(query);
			// ReSharper restore InconsistentNaming
			String ufLink = WebBudget.SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc",
				WebBudget.UserID.Current.UID,repNum));
			// The user's variant choice is stored in myDS under the SQUERY_USER_VARIANT property
			// so the rebuilt page preselects it.
			string attrLink = WebBudget.SqlCommon.ExecuteScalar("select dbo.obj_id('SQUERY_USER_VARIANT')");
			// The first such row, with user rows before rows without a user.
			DataRow[] drVariant = myDS.Tables[1].Select(string.Format("property={0}",
							attrLink),"users desc");
			if (drVariant.Length == 0)
			{
               DataRow[] drObjVar1 = myDS.Tables[1].Select(string.Format("link_up={0}", repNum));
					// Without a row, the report's first property row is copied and its values
					// replaced by position: 1 property, 2 value, 3 prop_code, 4 users; this needs
					// that column order and at least one property row of the report.
					object[] objVar1 = drObjVar1[0].ItemArray;
					objVar1[1] = attrLink;
					objVar1[2] = dl.SelectedValue;
					objVar1[3] = "SQUERY_USER_VARIANT";
					objVar1[4] = WebBudget.UserID.Current.UID;
					myDS.Tables[1].Rows.Add(objVar1);
			}
			else
			{
				// Column 2 is the value column.
				drVariant[0][2] = dl.SelectedValue;
			}

			DataRow[] drValues;
			// Variant rows with a link_state carry values for the report object they point to.
			foreach (DataRow dr in dsVariants.Tables[0].Rows)
			{
				//Обрабатываем отбор пользователя

				if (dr["link_state"] != DBNull.Value)
				{
					// For a user selection, the user's copy in the current SQUERY_FILTER has its
					// records replaced in the database by the variant's records; the copy must
					// exist in myDS.
					if ((dr["obj_code"] != DBNull.Value) && (dr["obj_code"].ToString() == "SQUERY_USER_OTBOR"))
					{
                        DataRow[] drTmp = myDS.Tables[0].Select(string.Format("link_self={0} and link_state={1}",ufLink,dr["link_state"]));
						WebBudget.NewLib.clearOVR(drTmp[0]["link"].ToString());
						DataSet dsTmp = WebBudget.SqlCommon.ExecuteDataSet(string.Format("select * from object_var_records where link_up={0}",dr["link"]));
						foreach (DataRow dr1 in dsTmp.Tables[0].Rows)
						{
							WebBudget.NewLib.addOVR(drTmp[0]["link"].ToString(), dr1["record"].ToString());
						}									   
					}

				// The variant's property values are copied into myDS rows of the same object and
				// property.
				drValues = dsVariants.Tables[1].Select(string.Format("link_up={0}",dr["link"]));
					if (drValues.Length > 0)
					{
						foreach (DataRow drVal in drValues)
						{
							foreach (DataRow drObjVar in myDS.Tables[1].Rows)
							{
                                if ((drObjVar["link_up"].ToString() == dr["link_state"].ToString()) && (drObjVar["property"].ToString() == drVal["property"].ToString()))
								{
                                        // A setting (prop_code containing SQUERY_NASTR) takes the
                                        // variant value only when its save flag is "1"; every
                                        // other property always takes it.
                                        DataRow[] drRepTmp = myDS.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_NASTR_SAVE'", drObjVar["link_up"]),"users desc");
                                        if ((drRepTmp.Length > 0 && drRepTmp[0]["value"].ToString().Trim() == "1") || drObjVar["prop_code"].ToString().IndexOf("SQUERY_NASTR") == -1)
                                            drObjVar["value"] = drVal["value"];
								}
								// The report's own variant row for the current user is set to the
								// chosen variant on each pass.
								if ((drObjVar["link_up"].ToString() == repNum) && (drObjVar["prop_code"].ToString() == "SQUERY_USER_VARIANT")
									&& (drObjVar["users"].ToString() == WebBudget.UserID.Current.UID))
								drObjVar["value"] = dl.SelectedValue;
							}
						}
					}

				}
			}
			
			// changeVariant on the next request reads this cached copy instead of the database.
			WebBudget.WBCache.Set(myDS, "ReportControls"); //Сохраняем в кэш объекты отчета с настройками варианта
			string path;
			// The address keeps repNum, objCode and gateLink, and the variant value when the page
			// was opened with one.
			if (variant == null) //Переадресуем на страницу отчета
				path = WebBudget.UserID.Current.RealServerAddress + string.Format("report.aspx?repNum={0}&objCode={1}&gateLink={2}", repNum, objCode, gateLink);
			else
				path = WebBudget.UserID.Current.RealServerAddress + string.Format("report.aspx?repNum={0}&variant={1}&objCode={2}&gateLink={3}", repNum, variant, objCode, gateLink);
			// Response.Redirect ends the request here.
			Response.Redirect(path);

			// ReSharper restore InconsistentNaming
		}
	}
}
