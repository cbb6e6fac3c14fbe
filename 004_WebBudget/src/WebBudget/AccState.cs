/*
 * Builds the server-side state of an account-statement edit form from a comma-separated account
 * list and a form code. The constructor runs three steps in a fixed order. DefineStartData caches
 * insert and delete scripts under a new rid and runs the Edit procedure into sourceDS. DefineData
 * and DefineSchema then read that result's tables by index: 0 holds first-grid columns, 1 and 2
 * header data, 3 second-grid columns and 4 second-grid rows. ShowGridTwo picks a one-grid or
 * two-grid layout. CorrectGridsToolBars, called after DocumentModel and Document are assigned,
 * moves document toolbar buttons onto the grids to match.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Specialized;

namespace WebBudget
{
	[Serializable]
	public class AccState
	{
		private string code;
		private string link;
		private string mode;
		/// <summary>
		/// Raw result of the Edit call; null until DefineStartData succeeds. DefineData,
		/// DefineSchema and ShowGridTwo index into its tables with no null check.
		/// </summary>
		private DataSet sourceDS = null;
		FormSchema schema = null;
		/// <summary>
		/// Created at field initialisation so DefineStartData can set FieldsSQLInfo on it before
		/// DefineData fills Values.
		/// </summary>
		FormData data = new FormData();
		DocumentModel documentModel = null;
		Document document = null;		
		private string initData;

		public AccState(string code, string link, string mode, string dataList)
		{
			this.code = code;
			this.mode = mode;
			// An empty link is kept as the text "NULL", and DefineStartData compares against that
			// text to emit a bare SQL NULL instead of a quoted value.
			this.link = Utils.IsStringEmpty(link) ? "NULL" : link;
			this.initData = dataList;
			// All building happens here, so a failed Edit query surfaces as an exception from the
			// constructor.
			DefineDocument();
		}

		void DefineDocument()
		{
			DefineStartData();
			DefineData();
			DefineSchema();
		}
		#region Свойства
		public FormSchema Schema
		{
			get { return this.schema; }
		}

		public FormData Data
		{
			get { return this.data; }
		}

		public DocumentModel DocumentModel
		{
			get { return this.documentModel; }
			set { this.documentModel = value; }
		}

		public Document Document
		{
			get { return this.document; }
			set { this.document = value; }
		}

		public bool ShowGridTwo
		{
			// Needs more than four tables, so that table 4 with the second grid's rows exists, and
			// at least one column definition in table 3. Example: 5 tables with 2 rows in table 3
			// give true; 4 tables give false whatever table 3 holds.
			get { return this.sourceDS.Tables.Count > 4 && this.sourceDS.Tables[3].Rows.Count>0; }
		}

		#endregion
		#region Инициализация данных

		void DefineStartData()
		{
			DataTable NothingTB = new DataTable();
			// If the parsed table has rows, it must carry baccount, account and corr columns,
			// which AccStateRecalcPreScripts reads by name. With no rows, only a rid and a delete
			// script are cached.
			Utils.DataTableByStringValues(NothingTB, initData, ",", ",", "_");
			AccStateRecalcPreScripts(NothingTB);

			// Reads back the values the previous call has just written to WBCache; this cache is
			// the only handoff between the two steps.
			string moveRid=WBCache.Get("AccStateMoveRID") as String;
			string moveDelQuery =WBCache.Get("AccStateMoveDelQuery") as String;
			StringCollection moveQuery = WBCache.Get("AccStateMovePreQuery") as StringCollection;
			// A link such as a'b becomes 'a''b'; the "NULL" marker stays unquoted.
			string linkValue = Utils.IsStringsEqual(link, "NULL") ? "NULL" : SqlLiteral(link);
			// The same escaped code fills both @ObjCode and @DocCode. The cached delete script for
			// the same rid is appended after the EXECUTE on a new line, so both go to the server
			// in one batch.
			string execQuery = string.Format("EXECUTE [dbo].[Edit] @ObjCode='{0}',@DocCode='{0}',@Link={1}, @RID = '{2}' \r\n{3}", (code ?? string.Empty).Replace("'", "''"), linkValue, moveRid, moveDelQuery);

			try
			{
				// The cached insert scripts are handed over alongside the batch as a separate
				// query collection.
				DataSetInfo dataSetInfo = SqlCommon.ExecuteDataSetByDataReader(execQuery, new StringCollection[] { moveQuery });
				sourceDS = dataSetInfo.Data;
				data.FieldsSQLInfo = dataSetInfo.FieldsSQLInfo;
				// In modes "bo" and "gb", the link from the first row of table 2 replaces the
				// constructor's value, so the header row built later shows the server's link.
				if (Utils.IsStringsEqual(this.mode, "bo") || Utils.IsStringsEqual(this.mode, "gb"))
				{
					if (sourceDS != null && sourceDS.Tables.Count > 2 && sourceDS.Tables[2].Rows.Count > 0 &&
						sourceDS.Tables[2].Columns.Contains("link"))
					{
						this.link = string.Format("{0}", sourceDS.Tables[2].Rows[0]["link"]);
					}
				}
				// These checks run inside the try, so their messages also reach the caller wrapped
				// in the Fill error text.
				if (sourceDS == null)
					throw new Exception("Сервер не вернул данные (sourceDS=null)");
				if (sourceDS.Tables.Count < 2)
					throw new Exception("Сервер не вернул данные (sourceDS.Tables.Count < 2)");
			}
			catch (Exception e)
			{
				// The rethrown message carries the full query text together with the original
				// message.
				string error = string.Format("Ошибка Fill({0} :: {1})", execQuery, e.Message);
				throw new Exception(error);
			}
		}
		void DefineData()
		{
			// Orders 1 to 5 match the positions of hdr, hdr1, hdr2, unused and rows2 in
			// data.Values after this alias table at position 0. Schema rows refer to them through
			// field_alias: 1 for header controls, 2 for gridOne and 5 for gridTwo.
			DataTable aliasTB = new DataTable("alias");
			aliasTB.Columns.Add("key_field");
			aliasTB.Columns.Add("orders");
			aliasTB.Rows.Add("link", "1");
			aliasTB.Rows.Add("prm_key", "2");
			aliasTB.Rows.Add("prm_key", "3");
			aliasTB.Rows.Add("prm_key", "4");
			aliasTB.Rows.Add("prm_key", "5");

			DataTable hdrTB = new DataTable("hdr");
			hdrTB.Columns.Add("date");
			hdrTB.Columns.Add("date1");
			hdrTB.Columns.Add("caccount");
			hdrTB.Columns.Add("scaccount");
			hdrTB.Columns.Add("link");
			// With an empty table 2, the header gets today's date, an empty date1, "Отобрано: 0"
			// and the link. Otherwise it takes date from the first row, and date1 only in "gb"
			// mode. It shows caccount when exactly one row has a non-null account; three such rows
			// give "Отобрано: 3".
			hdrTB.Rows.Add(sourceDS.Tables[2].Rows.Count == 0 ?
					new string[] {CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD),
						"",
						"Отобрано: 0",
						"",
						link
						}
						:
						new string[] {string.Format("{0}", sourceDS.Tables[2].Rows[0]["date"]), 
						(Utils.IsStringsEqual(this.mode, "gb")?string.Format("{0}", sourceDS.Tables[2].Rows[0]["date1"]):""),
						(this.sourceDS.Tables[2].Select("account is not null").Length==1?					
						string.Format("{0}", sourceDS.Tables[2].Rows[0]["caccount"]):string.Format("Отобрано: {0}", sourceDS.Tables[2].Select("account is not null").Length)),
						string.Format("{0}", sourceDS.Tables[2].Rows[0]["corr_name"]),
						link
						}
				);

			// Copies keep the added prm_key columns out of sourceDS.
			DataTable hdr1TB = sourceDS.Tables[1].Copy();
			DataTable hdr2TB = sourceDS.Tables[2].Copy();
      DataTable unusedTB = new DataTable("unused");
      unusedTB.Columns.Add("link");
      // Each of these tables gets prm_key because the alias table names prm_key as the key for
      // orders 2 to 5.
      hdr1TB.Columns.Add("prm_key");
			hdr2TB.Columns.Add("prm_key");
      unusedTB.Columns.Add("prm_key");
      // The second grid's rows come from table 4 when it exists; otherwise an empty table named
      // rows2 takes its place.
      DataTable hdr2TB2 =
				(sourceDS.Tables.Count > 4) ?
				sourceDS.Tables[4].Copy()
				:
				new DataTable("rows2");
      if (sourceDS.Tables.Count < 4)
      {
        hdr2TB2.Columns.Add("checked");
        hdr2TB2.Columns.Add("link");
        hdr2TB2.Columns.Add("bo");
        hdr2TB2.Columns.Add("prm_key");
      }
      
			data.AliasTable = aliasTB;
			data.Values = new DataSet();
			data.Values.Tables.Add(aliasTB);
			data.Values.Tables.Add(hdrTB);
			data.Values.Tables.Add(hdr1TB);
			data.Values.Tables.Add(hdr2TB);
			data.Values.Tables.Add(unusedTB);
			data.Values.Tables.Add(hdr2TB2);

			// Runs again on the copy of table 2, so the cache now holds a fresh rid and insert
			// script built from the accounts the server returned. When table 2 has rows, it must
			// contain baccount, account and corr.
			AccStateRecalcPreScripts(data.Values.Tables[3]);
		}
		void DefineSchema()
		{
			// EditFields of the fetched schema is emptied and rebuilt from scratch below, so
			// whatever control rows it held are dropped.
			schema = FormSchema.GetSchema(code);
			DataTable dtContent = schema.EditFields;
			dtContent.Clear();

			DataRow dr = null;
			// Mode "gb" lays out two date choosers (date1 and date), an account box with a lookup
			// and a read-only name box. Any other mode uses a single date chooser.
			if (Utils.IsStringsEqual(mode, "gb"))
			{
				dr = dtContent.NewRow();
				dr["obj_code"] = "control_dt1";
				dr["class_name"] = "x";
				dr["editable"] = "1";
				dr["asptype"] = "WebDateChooser";
				dr["field_data"] = "date1";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>65</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>20</prop><prop name='Width'>90</prop></Ctrl><Lbl><prop name='LEFT'>0</prop>" +
					"<prop name='TOP'>10</prop></Lbl></Attr>";
				dr["title"] = "Дата НП";
				dtContent.Rows.Add(dr);

				dr = dtContent.NewRow();
				dr["obj_code"] = "control_dt2";
				dr["class_name"] = "x";
				dr["editable"] = "1";
				dr["asptype"] = "WebDateChooser";
				dr["field_data"] = "date";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>220</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>20</prop><prop name='Width'>90</prop></Ctrl><Lbl><prop name='LEFT'>160</prop>" +
					"<prop name='TOP'>10</prop></Lbl></Attr>";
				dr["title"] = "Дата КП";
				dtContent.Rows.Add(dr);

				dr = dtContent.NewRow();
				dr["obj_code"] = "control_bacc";
				dr["class_name"] = "x";
				dr["editable"] = "1";
				dr["asptype"] = "textbox";
				dr["editable"] = "3";
				dr["field_data"] = "caccount";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>420</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>20</prop><prop name='Width'>150</prop></Ctrl><Lbl><prop name='LEFT'>315</prop>" +
					"<prop name='TOP'>10</prop></Lbl></Attr>";
				// This XML has the shape that Functions, Function and Parameter deserialize:
				// Function elements with a Name attribute holding Param elements with Name, Type
				// and Value.
				dr["control_dict_method"] = "<?xml version='1.0' encoding='windows-1251'?><Functions><Function Name='getOtbor'><Param " +
					"Name='cDict' Type='string'><Value>DICTIONARY_ACCOUNT_ACCSTATE</Value></Param><Param Name='cDictFields' Type='string'>" +
					"<Value>baccount,caccount,account,bcorr, bcorr_fn</Value></Param><Param Name='cColFields' Type='string'>" +
					"<Value>3.baccount,3.caccount,3.account,3.corr,3.corr_name</Value></Param>" +
					"<Param Name='cFieldView' Type='string'>" +
					"<Value>caccount</Value></Param>" +
					"</Function><Function Name='CalculateAccState'></Function></Functions>";
				dr["title"] = "Счет бюджета";
				dtContent.Rows.Add(dr);

				dr = dtContent.NewRow();
				dr["obj_code"] = "control_bname";
				dr["class_name"] = "x";
				dr["editable"] = "1";
				dr["asptype"] = "textbox";
				dr["editable"] = "0";
				dr["field_data"] = "scaccount";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>575</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>20</prop><prop name='Width'>235</prop><prop name='ExtendToRight'>true</prop></Ctrl></Attr>";
				dtContent.Rows.Add(dr);
			}
			else
			{
				dr = dtContent.NewRow();
				dr["obj_code"] = "control_1";
				dr["class_name"] = "x";
				dr["editable"] = "1";
				dr["asptype"] = "WebDateChooser";
				dr["field_data"] = "date";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>5</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>22</prop><prop name='Width'>100</prop></Ctrl></Attr>";
				dtContent.Rows.Add(dr);

				dr = dtContent.NewRow();
				dr["obj_code"] = "control_2";
				dr["class_name"] = "x";
				dr["editable"] = "3";
				dr["asptype"] = "WebTextBox";
				dr["field_data"] = "caccount";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>110</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>22</prop><prop name='Width'>140</prop></Ctrl></Attr>";
				dr["control_dict_method"] = "<?xml version='1.0' encoding='windows-1251'?><Functions><Function Name='getOtbor'><Param " +
					"Name='cDict' Type='string'><Value>DICTIONARY_ACCOUNT_ACCSTATE</Value></Param><Param Name='cDictFields' Type='string'>" +
					"<Value>baccount,caccount,account,corr_sname,corr</Value></Param><Param Name='cColFields' Type='string'>" +
					"<Value>3.baccount,3.caccount,3.account,3.corr_sname,3.corr</Value></Param>" +
					"<Param Name='cFieldView' Type='string'>" +
					"<Value>caccount</Value>" +
					"</Param>" +
					"</Function><Function Name='CalculateAccState'></Function></Functions>";
				dtContent.Rows.Add(dr);

				dr = dtContent.NewRow();
				dr["obj_code"] = "control_3";
				dr["class_name"] = "x";
				dr["editable"] = "0";
				dr["asptype"] = "WebTextBox";
				dr["field_data"] = "scaccount";
				dr["field_alias"] = "1";
				dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
					"<prop name='LEFT'>255</prop><prop name='TOP'>10</prop>" +
					"<prop name='Height'>22</prop><prop name='Width'>560</prop><prop name='ExtendToRight'>true</prop></Ctrl></Attr>";
				dtContent.Rows.Add(dr);
			}

			dr = dtContent.NewRow();
			dr["obj_code"] = "gridOne";
			dr["class_name"] = "GRID_CLASS";
			// With a second grid, gridOne is 275 high starting at TOP 35, ending at 310 and
			// leaving room for gridTwo at TOP 320. Alone, it is 475 high and extends to the
			// bottom.
			dr["attributes"] = ShowGridTwo ?
				"<?xml version='1.0' encoding='windows-1251' ?>" +
				"<Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
				"<prop name='LEFT'>0</prop><prop name='TOP'>35</prop>" +
				"<prop name='Width'>810</prop><prop name='Height'>275</prop><prop name='ExtendToRight'>true</prop></Ctrl></Attr>"
				:
				"<?xml version='1.0' encoding='windows-1251' ?>" +
				"<Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
				"<prop name='LEFT'>0</prop><prop name='TOP'>35</prop>" +
				"<prop name='Width'>810</prop><prop name='Height'>475</prop>" +
				"<prop name='ExtendToRight'>true</prop><prop name='ExtendToBottom'>true</prop></Ctrl></Attr>";

			dr["field_alias"] = "2";
			dtContent.Rows.Add(dr);

			// Every row of table 0 becomes a gridOne column with field_alias 2. Table 0 must have
			// field_data, field_value, asptype, editable and title columns.
			DataTable tbl1ABC = sourceDS.Tables[0];
			foreach (DataRow item in tbl1ABC.Rows)
			{
				dr = dtContent.NewRow();
				dr["obj_code"] = item["field_data"];
				dr["class_name"] = "x";
				dr["field_alias"] = "2";
				dr["field_data"] = item["field_data"];
				dr["field_key"] = item["field_value"];
				dr["asptype"] = item["asptype"];
				dr["editable"] = item["editable"];
				dr["title"] = item["title"];
				dtContent.Rows.Add(dr);
			}

			if (ShowGridTwo)
			{
				dr = dtContent.NewRow();
				dr["obj_code"] = "gridTwo";
				dr["class_name"] = "GRID_CLASS";
				dr["attributes"] =
							"<?xml version='1.0' encoding='windows-1251' ?>" +
							"<Attr><Ctrl><prop name='POSITION'>absolute</prop>" +
							"<prop name='LEFT'>5</prop><prop name='TOP'>320</prop>" +
							"<prop name='Width'>810</prop><prop name='Height'>195</prop><prop name='ExtendToRight'>true</prop><prop name='ExtendToBottom'>true</prop></Ctrl></Attr>";
				dr["field_alias"] = "5";
				dtContent.Rows.Add(dr);

				// Table 3 supplies gridTwo's columns in the same layout as table 0, bound by
				// field_alias 5 to the rows2 table.
				DataTable tbl1ABC2 = sourceDS.Tables[3];
				foreach (DataRow item in tbl1ABC2.Rows)
				{
					dr = dtContent.NewRow();
					dr["obj_code"] = item["field_data"];
					dr["class_name"] = "x";
					dr["field_alias"] = "5";
					dr["field_data"] = item["field_data"];
					dr["field_key"] = item["field_value"];
					dr["asptype"] = item["asptype"];
					dr["editable"] = item["editable"];
					dr["title"] = item["title"];
					dtContent.Rows.Add(dr);
				}
			}
		}

		#endregion
		/// <summary>
		/// Needs DocumentModel set, and also Document when two grids are shown; the constructor
		/// assigns neither. With one grid, only the save-state and totals menus are added to
		/// gridOne.
		/// </summary>
		public void CorrectGridsToolBars()
		{
			if (!this.ShowGridTwo)
			{ //Для одного грида
				(this.documentModel.ControlByObjCode("gridOne") as DocumentGrid).gridModel.ExtToolBar.AddMenu("SAVE_GRID", "Сохранить состояние списка", "SAVE_GRID", "SaveGridSettings_FormEdit('gridone')");
				(this.documentModel.ControlByObjCode("gridOne") as DocumentGrid).gridModel.ExtToolBar.AddMenu("TOTAL", "Итоги", "TOTAL", "OpenSummator()");
				return;
			}
			ExtToolBar extToolBar = this.Document.ExtToolbar;
			CorrectGridToolBar(this.documentModel.ControlByObjCode("gridOne") as DocumentGrid, extToolBar);
			CorrectGridToolBar(this.documentModel.ControlByObjCode("gridTwo") as DocumentGrid, extToolBar);

			// After the buttons have been copied to both grids, the document toolbar keeps only
			// the refresh, exit and OST_LIM items.
			for (int i = 0; i < extToolBar.extItemsTB.Count; i++)
			{
				if (!Utils.IsStringsEqual(extToolBar.extItemsTB[i].id, "BUTTON_REFRESHcodeseparatorREFRESH") &&
					!Utils.IsStringsEqual(extToolBar.extItemsTB[i].id, "BUTTON_EXITcodeseparatorEXIT") &&
					!Utils.IsStringsEqual(extToolBar.extItemsTB[i].id, "BUTTON_OST_LIMcodeseparatorFORM_DOC")
					)
				{
					// Decrementing i after RemoveAt keeps the item that slides into slot i from
					// being skipped.
					extToolBar.extItemsTB.RemoveAt(i--);
				}
			}
		}

		/// <summary>
		/// Does nothing if either argument is null. Calling it for two grids with one toolbar
		/// inserts the same item objects into both grid toolbars.
		/// </summary>
		public void CorrectGridToolBar(DocumentGrid grid, ExtToolBar dbar)
		{
			if (grid == null)
				return;
			if (dbar == null)
				return;

			int newItemIndex = 0;

			for (int i = 0; i < dbar.extItemsTB.Count; i++)
			{
				if (Utils.IsStringsEqual(dbar.extItemsTB[i].xtype, "tbbutton") ||
					Utils.IsStringsEqual(dbar.extItemsTB[i].xtype, "splitbutton")
				)
				{
					if (!Utils.IsStringsEqual(dbar.extItemsTB[i].id, "BUTTON_REFRESHcodeseparatorREFRESH") &&
						!Utils.IsStringsEqual(dbar.extItemsTB[i].id, "BUTTON_EXITcodeseparatorEXIT") &&
						!Utils.IsStringsEqual(dbar.extItemsTB[i].id, "BUTTON_OST_LIMcodeseparatorFORM_DOC")
					)
					{
						// The rising insert index puts the copied buttons at the front of the grid
						// toolbar in their original order, ahead of its existing items.
						grid.gridModel.ExtToolBar.extItemsTB.Insert(newItemIndex++, dbar.extItemsTB[i]);
					}
				}
			}
			// The grid's own ObjCode is passed to SaveGridSettings_FormEdit, so each grid saves
			// its own settings.
			grid.gridModel.ExtToolBar.AddMenu("SAVE_GRID", "Сохранить состояние списка", "SAVE_GRID", string.Format("SaveGridSettings_FormEdit('{0}')", grid.ObjCode));
			grid.gridModel.ExtToolBar.AddMenu("TOTAL", "Итоги", "TOTAL", "OpenSummator()");
			grid.gridModel.ExtToolBar.AddSeparator();
		}
		/// <summary>
		/// Сохранение отобранных корр. счетов в таблицу, которая хранит временные данные пользователя.
		/// Формат таблицы Sys_Control_Corr_Acc: rid, baccount, account, corr
		/// </summary>
		/// <param name="accDT">DataTable с полями baccount,account,corr</param>
		public static void AccStateRecalcPreScripts(DataTable accDT)
		{
			// Each call makes a new rid and overwrites all three cache entries, so only the last
			// call's rid, inserts and delete script are visible.
			StringCollection scripts = new StringCollection();

			Guid newGuid = Guid.NewGuid();
			string rid = newGuid.ToString();

			string sql = "INSERT [dbo].[Sys_Control_Corr_Acc](rid, baccount, account, corr) ";
			for (int i = 0; i < accDT.Rows.Count; i++)
			{
				DataRow row = accDT.Rows[i];
				// Empty or null values become an unquoted Null; others are quoted and escaped.
				string bAc = Utils.IsStringEmpty(row["baccount"]) ? "Null" : SqlLiteral(row["baccount"].ToString());
				string acc = Utils.IsStringEmpty(row["account"]) ? "Null" : SqlLiteral(row["account"].ToString());
				string corr = Utils.IsStringEmpty(row["corr"]) ? "Null" : SqlLiteral(row["corr"].ToString());

				// All rows go into a single INSERT … SELECT … UNION ALL statement. Two rows give
				// "select 'rid','a','b','c' union all select 'rid',Null,'d','e'".
				sql += string.Format(" select '{0}',{1},{2},{3} ", rid, bAc, acc, corr);
				sql += (i == accDT.Rows.Count - 1) ? " " : " union all ";
			}
			// With no rows, an empty script collection is cached, while the rid and delete script
			// are still set.
			if (accDT.Rows.Count > 0)
				scripts.Add(sql);

			string delSql = string.Format("EXECUTE [dbo].[Sys_Control_Corr_Acc_Delete] @RID='{0}'", rid);

			WBCache.Set(scripts, "AccStateMovePreQuery");
			WBCache.Set(rid, "AccStateMoveRID");
			WBCache.Set(delSql, "AccStateMoveDelQuery");
		}

		/// <summary>
		/// Wraps a value in quotes and doubles embedded quotes, so a'b becomes 'a''b'; null yields
		/// ''.
		/// </summary>
		private static string SqlLiteral(string value)
		{
			return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
		}
	}
}
