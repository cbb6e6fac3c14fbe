/*
 * Renders the main navigator shell and also answers its tree requests. When an action parameter is
 * present, the load writes the child nodes of the posted node as a JSON array and ends the
 * response. Otherwise it may switch to a user taken from a group id, sets the browser title, and
 * emits the main-menu toolbar, dates, the cc value and current-user info as client script arrays.
 * Numeric query values pass through ToSqlNumber before they are placed into SQL text.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web.SessionState;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AjaxPro;
using Allabex.Core.DomainObjects.Adapters;

namespace WebBudget
{
	public partial class A_Navigator : System.Web.UI.Page
	{

		protected void Page_Load(object sender, EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormAdminLogin));

			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_Navigator));

			if (Request["action"] != null)
			{//для обработки событий от навигатора

				string link = Request.Form["node"];
				// The tree's "root" node id is mapped to "0", which GetJSONData turns into a null
				// rel id.
				link = link == "root" ? "0" : link;
				string data = GetJSONData(link);

				Response.Write(data);
				// Response.End stops the page here, so the shell setup below runs only for
				// ordinary page requests.
				Response.End();
			}

			//устанавливаем пользователей доступа
			if (!Utils.IsStringEmpty(Request.QueryString["uid"]))
			{
				// Takes the first user name of the group, ordered by name. A non-numeric uid is
				// turned into the literal null by ToSqlNumber before it reaches the query.
				string userName = SqlCommon.ExecuteScalar(string.Format("select top 1 user_name(users) as user_name, users from users_groups where groups={0} order by 1", ToSqlNumber(Request.QueryString["uid"])));

				UserID.Current.UseSetUser = true;
				UserID.Current.NameSetUser = userName;
				// Assigns Current back to itself after its fields change, so the updated object
				// passes through the Current setter.
				UserID.Current = UserID.Current;
			}

			//устанавливаем хедер браузера
			string hs = SqlCommon.GetSystemObjectPropertyValue("PROJECT", "TITLE_WEB");
			Header.Title = string.Format("{0} ({1}) :: ({2})", hs, 
				"12.02.0026", UserID.Current.Name);

			// The menu toolbar variant depends on whether maps are enabled for the user.
			BaseToolbarAdapter.Visible mode = (BaseToolbarAdapter.Visible)
				(UserID.Current.MapEnabled ? (int)BaseToolbarAdapter.Visible.WITH_MAPS : (int)BaseToolbarAdapter.Visible.NO_MAPS);

			ExtToolBar etb = new ExtToolBar("MAIN_MENU_WEB", mode);

			RegisterArrayDeclaration("_tb", JavaScriptSerializer.Serialize(etb.extItemsTB));
			RegisterArrayDeclaration("_cd", JavaScriptSerializer.Serialize(Utils.GetShowDate()));
			RegisterArrayDeclaration("_cc", JavaScriptSerializer.Serialize(Request.QueryString["cc"]));

			UserSqlDates usd = UserSqlDates.Instance;

			RegisterArrayDeclaration("_d1", JavaScriptSerializer.Serialize(CustomDateTime.ConvertToDMYP(usd.Current, CustomDateTime.DF.YMD)) );
			RegisterArrayDeclaration("_d2", JavaScriptSerializer.Serialize(CustomDateTime.ConvertToDMYP(usd.Begin, CustomDateTime.DF.YMD)));
			RegisterArrayDeclaration("_d3", JavaScriptSerializer.Serialize(CustomDateTime.ConvertToDMYP(usd.End, CustomDateTime.DF.YMD)));

			RegisterArrayDeclaration("_ui", JavaScriptSerializer.Serialize(this.SetUserInfo ()));
		}
		
		/// <summary>
		/// Описание текущего пользователя
		/// </summary>
		private UsersInfo SetUserInfo()
		{
			DataTable dt = SqlCommon.ExecuteDataTable("select * from dbo.CORR_USER_DATA()");

			string name = UserID.Current.UseSetUser ? UserID.Current.NameSetUser : UserID.Current.Name;
			// When the function returns no rows, only the name and admin flag are reported, with
			// IsNoneRel set.
			if (dt == null || dt.Rows.Count == 0)
			{
				return new UsersInfo() { IsNoneRel = true, Name = name, IsAdmin = UserID.Current.IsAdmin};
			}

			DataRow row = dt.Rows[0];

			DataRow[] rows = dt.Select("[DEFAULT]=1");

			// The first row is returned, but its ACCOUNT and CACCOUNT come from the row flagged
			// DEFAULT=1. ACCOUNT gets a "0" prefix (e.g. 123 becomes "0123"), or 0 when no default
			// row exists. CACCOUNT falls back to "Не задан" when it is missing or empty.
			row["ACCOUNT"] = rows.Length == 0 ? (object)0 : "0" + Utils.CellValue(rows[0], "ACCOUNT");
			row["CACCOUNT"] = rows.Length == 0 ? (object)"Не задан" : Utils.CellValue(rows[0], "CACCOUNT"); 
			row["CACCOUNT"] = Utils.IsStringEmpty(row["CACCOUNT"]) ? "Не задан" : row["CACCOUNT"]; 

			return new UsersInfo()
			{
				Name = name,
				IsNoneRel = false,
				IsAdmin = UserID.Current.IsAdmin,
				rowInfo = row,
				account = Utils.CellValue(row, "ACCOUNT"),
				caccount = Utils.CellValue(row, "CACCOUNT"),
				Corr = Utils.CellValue(row, "CCORR"),
				CorrName = Utils.CellValue(row, "CORR_N")
			};
		}

		///<summary>
		///отдает подменю
		///</summary>
		string GetJSONData(string link)
		{
			// A null or "0" link asks for the top level. The cc query value becomes the CID
			// argument and is also forced through ToSqlNumber.
			string query = string.Format("exec Navigator @nRel_id={0}, @nCut=1, @nLevelRet=1, @nCID={1}", 
				(link == "0" || link == null ? "null" : ToSqlNumber(link)), ToSqlNumber(Request.QueryString["cc"]));

			StringBuilder sb = new StringBuilder("[");

			DataTable dt = SqlCommon.ExecuteDataTable( query );

			// With no rows, a single no-access placeholder node is written, so the client gets a
			// non-empty array in every case.
			if (dt.Rows.Count == 0)
			{
				sb.Append(nodeJSON(null));
			}
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				sb.Append(nodeJSON(dt.Rows[i]));
				sb.Append(i < dt.Rows.Count - 1 ? "," : "");
			}
			sb.Append("]");

			return sb.ToString();
		}

		/// <summary>
		/// Accepts digits with an optional sign and surrounding white space that fit in a long. For
		/// example, "42" gives "42", while "4x" or an overflowing value gives "null", so callers
		/// get either a number or the SQL null literal.
		/// </summary>
		private static string ToSqlNumber(string value)
		{
			long number;
			return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
				? number.ToString(CultureInfo.InvariantCulture) : "null";
		}

		private string nodeJSON(DataRow row)
		{
			if (row == null) return "{'id':'-1','text':'Нет доступа','leaf':1,'iconCls':'nav_ic_access_no'}";

			// isleaf is true when IS_FOLD equals 1, and such rows are written with leaf 0; any
			// other IS_FOLD is written as leaf 1.
			bool isleaf = Utils.IsStringsEqual(row["IS_FOLD"], 1);

			string img = string.Format("nav_ic_{0}", row["IMAGE_N"]).ToLower();

			string name = Utils.IsStringEmpty(row["NAME"]) ? "" : row["NAME"].ToString();

			// Builds single-quoted node text by hand. In the name, single quotes become double
			// quotes, carriage returns become spaces and line feeds are dropped; the other fields
			// are inserted unchanged.
			return string.Format("{{'id':'{0}','text':'{1}','leaf':{2},'iconCls':'{3}','expanded':{4},'x_link':'{5}', 'x_nodetype':'{6}', 'x_linkvar':'{7}'}}",
				row["REL_ID"], name.Replace("'", "\"").Replace("\r", " ").Replace("\n", ""), (isleaf ? 0 : 1), img, Utils.IsStringsEqual(1, row["EXPAND"]) ? "true" : "false", row["LINK"], row["NODE_TYPE"], row["LINK_VAR"]);
		}

		/// <summary>
		/// Client-callable wrappers that return the results of scalar database functions as
		/// strings.
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string getLBOType()
		{
			return SqlCommon.GetScalar("select dbo.LBOType()");
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string getLBOPeriod()
		{
			return SqlCommon.GetScalar("select dbo.LBOPeriod()");
		}
	}

}
