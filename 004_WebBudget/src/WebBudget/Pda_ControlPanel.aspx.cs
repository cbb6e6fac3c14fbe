/*
 * Renders a PDA dashboard of budget figures for a calculation date. Page_Load first settles the
 * date in the shared UserSqlDates.Instance. On postback it comes from the text box, and on first
 * load from the "date" query value. CalcSumm then picks the latest dated document on or before
 * that date and the document before it, and loads their detail rows into dr1 and dr2. Each metric
 * label shows its dr1 value in millions and is colored by comparing it with dr2. RebuildLinks and
 * the itemization links pass the resolved date on to the diagram and breakdown pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using Allabex.Core;
using Allabex.Core.Functions;
using System.Data.OleDb;
using System.Net;


namespace WebBudget
{
	public partial class Pda_ControlPanel1 : System.Web.UI.Page
	{
		/// <summary>
		/// Document rows from the LIST procedure, sorted by date ascending; CalcSumm walks them in
		/// this order, so the last match is the latest.
		/// </summary>
		DataRow[] drr;
		DataRow dr{ get; set; }	//Текущие данные на дату
		DataRow dr1{ get; set; }	//Данные за дату
		DataRow dr2{ get; set; }	//Данные до даты

		protected void Page_Load(object sender, EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache); //disabling cashing

			//Формирование ссылок на отчеты АРМ руководителя
			DataSet ds = SqlCommon.ExecuteDataSet("select link,name from gate where link in"+
				"	(select child_id from t_gate where parent_id=(select link from gate"+
				"	 where name='АРМ руководителя PDA')) and object is null");
			Label1.Text = "";
			foreach (DataRow repdr in ds.Tables[0].Rows)
			{
				Label1.Text += String.Format( "<a href='javascript:ReportsList({0})'>{1}</a>&nbsp;|&nbsp;",repdr["link"],repdr["name"]);
			}


			UserSqlDates usd = UserSqlDates.Instance;
			
			// On postback the text box supplies the date; an empty or failed conversion stores the
			// error text in WBCache and sends the user to Message.aspx.
			if (Page.IsPostBack)
			{
				try
				{
					string tmpdate = CustomDateTime.ConvertToYMD(tbDate1.Text, CustomDateTime.DF.DMYP);
					if (tmpdate != "")
					{
						usd.Current = tmpdate;
					}
					else
					{
						Logger.Error("Неправильно введена расчетная дата:" + tbDate1.Text);
						
						WBCache.Set("Неправильно введена расчетная дата!", "Message");
						WBCache.Set("0", "MessageFormClosed");
						Response.Redirect("Message.aspx");
					}
				}
				catch (Exception ex)
				{
					Logger.Error("Неправильно введена расчетная дата:" + tbDate1.Text, ex);
					
					WBCache.Set("Неправильно введена расчетная дата!", "Message");
					WBCache.Set("0", "MessageFormClosed");
					Response.Redirect("Message.aspx");
				}
			}
			else
			{
				if (Request["date"] != null)
				{
					usd.Current = CustomDateTime.ConvertToYMD(Request["date"], CustomDateTime.DF.DMYP); 
				}
				NewsHTML.Text = NewsBlock();
			}
			// The text box is rewritten from the stored date so it shows the normalized value;
			// diagram links start with a 7D period.
			tbDate1.Text = CustomDateTime.ConvertToDMYP(usd.Current,CustomDateTime.DF.YMD);
			string perDaigInit = "7D";
			RebuildLinks(tbDate1.Text, perDaigInit);


			string query = "EXECUTE [dbo].[LIST] @cObjCode = 'DOCUMENTS_0531775'";
			DataSet dt1 = SqlCommon.ExecuteDataSet(query);
			// With no documents the page stops here, and the metric labels keep their markup
			// values.
			if (dt1.Tables.Count == 0 || dt1.Tables[0].Rows.Count == 0)
			{
				return;
			}

			string calcDate = CustomDateTime.ConvertToDMYP(usd.Current,CustomDateTime.DF.YMD);
			// If the stored date can't be converted, today's date is used.
			if (calcDate == "")
			{
				DateTime now = DateTime.Now;
				calcDate = now.ToShortDateString();
			}
			tbDate1.Text = tbDate1.Text;

			// dr starts as the earliest document, so CalcSumm has a fallback when no document is
			// dated on or before calcDate.
			drr = (DataRow[])dt1.Tables[0].Select("", "DATE ASC");
			dr = drr[0];

			CalcSumm(calcDate);

			// The label shows the chosen document's date rather than the requested one, and the
			// diagram links are rebuilt with it, replacing the earlier set.
			LabelToDate.Text=Convert.ToDateTime(dr["date"]).ToShortDateString();
			RebuildLinks(LabelToDate.Text, perDaigInit);

			// dr1 is null when EDIT returned no row; whenever dr1 is set, dr2 is set too.
			if (dr1 == null) return;

			lbl_G_F_IN1.Text = StrFormatToMln(dr1["G_F_IN1"]);
			lbl_G_F_IN1.ForeColor = ColorCompare(dr1["G_F_IN1"], dr2["G_F_IN1"]);
			lbl_G_M_IN1.Text=StrFormatToMln(dr1["G_M_IN1"]);
			lbl_G_M_IN1.ForeColor = ColorCompare(dr1["G_M_IN1"], dr2["G_M_IN1"]);
			lbl_G_INC1.Text = StrFormatToMln(dr1["G_INC1"]);
			lbl_G_INC1.ForeColor = ColorCompare(dr1["G_INC1"], dr2["G_INC1"]);
			// Each itemization link passes the shown date, the document's baccount and bcorr, a
			// fixed part and row number per figure, and a raw field value as cmp.
			HL_11_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 1, 1, dr1["G_INC1"].ToString());

			lbl_G_S_INC1.Text = StrFormatToMln(dr1["G_S_INC1"]);
			lbl_G_S_INC1.ForeColor = ColorCompare(dr1["G_S_INC1"], dr2["G_S_INC1"]);
			HL_12_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text,dr1["baccount"].ToString(),dr1["bcorr"].ToString(),1,2,dr1["G_S_INC1"].ToString());

			lbl_G_EXP1.Text = StrFormatToMln(dr1["G_EXP1"]);
			lbl_G_EXP1.ForeColor = ColorCompare(dr1["G_EXP1"], dr2["G_EXP1"]);
			HL_13_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text,dr1["baccount"].ToString(),dr1["bcorr"].ToString(),1,3,dr1["G_EXP1"].ToString());

			lbl_G_S_EXP1.Text = StrFormatToMln(dr1["G_S_EXP1"]);
			lbl_G_S_EXP1.ForeColor = ColorCompare(dr1["G_S_EXP1"], dr2["G_S_EXP1"]);
			HL_14_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text,dr1["baccount"].ToString(),dr1["bcorr"].ToString(),1,4,dr1["G_S_EXP1"].ToString());

			lbl_G_S_LIM1.Text = StrFormatToMln(dr1["G_S_LIM1"]);
			lbl_G_S_LIM1.ForeColor = ColorCompare(dr1["G_S_LIM1"], dr2["G_S_LIM1"]);
			HL_21_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}",	LabelToDate.Text,dr1["baccount"].ToString(),dr1["bcorr"].ToString(),2,1,dr1["G_S_LIM1"].ToString());

			lbl_G_O_LIM1.Text = StrFormatToMln(dr1["G_O_LIM1"]);
			lbl_G_O_LIM1.ForeColor = ColorCompare(dr1["G_O_LIM1"], dr2["G_O_LIM1"]);
			HL_32_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text,dr1["baccount"].ToString(),dr1["bcorr"].ToString(),2,2,dr1["G_F_OUT1"].ToString());

			lbl_G_F_OUT1.Text = StrFormatToMln(dr1["G_F_OUT1"]);
			lbl_G_F_OUT1.ForeColor = ColorCompare(dr1["G_F_OUT1"], dr2["G_F_OUT1"]);
			lbl_G_M_OUT1.Text = StrFormatToMln(dr1["G_M_OUT1"]);
			lbl_G_M_OUT1.ForeColor = ColorCompare(dr1["G_M_OUT1"], dr2["G_M_OUT1"]);
			
		}

		/// <summary>
		/// Example with rows dated the 1st, 5th and 10th and a date of the 7th. The 1st sets both
		/// prevRow and dr to itself. The 5th moves dr there and leaves prevRow on the 1st. The 10th
		/// is skipped. With a single match prevRow is that same row. With no match dr stays the
		/// earliest row and prevRow stays null.
		/// </summary>
		private void CalcSumm(string date)
		{

			DataRow prevRow = null;
			foreach (DataRow ldr in drr)
			{
				if (ldr["date"] != DBNull.Value)
				{
					if (Convert.ToDateTime(ldr["date"]).Date <= Convert.ToDateTime(date).Date)
					{
						prevRow = this.dr;
						this.dr = ldr;
					}
				}
			}

			// Both fields are reset so that a failed EDIT leaves dr1 null, which Page_Load checks.
			dr2 = dr1 = null;
			string query = string.Format("EXEC [dbo].[EDIT] @Link = {0}, @ObjCode = 'DOCUMENTS_0531775'", dr["link"]);
			DataSet dt = SqlCommon.ExecuteDataSet(query);
			if (dt.Tables.Count == 0 || dt.Tables[0].Rows.Count == 0)
			{
				return;
			}
			else
			{
				// dr2 defaults to the current row, so with no earlier document every comparison is
				// equal and every label stays black.
				dr2 = dr1 = dt.Tables[0].Rows[0];
				if (prevRow != null && prevRow["date"] != System.DBNull.Value)
				{
					query = string.Format("EXEC [dbo].[EDIT] @Link = {0}, @ObjCode = 'DOCUMENTS_0531775'", prevRow["link"]);
					DataSet dt2 = SqlCommon.ExecuteDataSet(query);
					if (dt2.Tables.Count != 0 && dt2.Tables[0].Rows.Count != 0)
					{
						dr2 = dt2.Tables[0].Rows[0];
					}
				}
			}
		}

		

		protected void btRecalculate_Click(object sender, EventArgs e)
		{
			
		}
		/// <summary>
		/// Returns green when A is greater than B, red when it is smaller, and black when they are
		/// equal or the comparer returns any other value.
		/// </summary>
		private Color ColorCompare(object A, object B)
		{
			switch (Comparer.Default.Compare(A, B))
			{
				case 1:
					return Color.Green;
				case -1:
					return Color.Red;
				case 0:
				default:
					return Color.Black;
			}
		}
		/// <summary>
		/// Each comma before the decimal point divides by 1000, so 1234567890 is shown as 1,234.57
		/// (separators follow the current culture).
		/// </summary>
		private string StrFormatToMln(object o)
		{
			return String.Format("{0:#,##0,,.00}",Convert.ToDecimal(o));
		}

		/// <summary>
		/// The regex takes each anchor's href and text, decodes them and re-encodes them for
		/// attribute and body, and appends &amp;pda=1 to each href. Any failure is logged and
		/// yields an empty string, so the page still renders.
		/// </summary>
		private string NewsBlock()
		{
			WebClient wc = new WebClient();
			try
			{
				string block = "<div class='blockheading'>Новости Альфасофт</div><ul class='block-news'>";
				string source = wc.DownloadString("http://news.alfasoft.example/lastnew.php?full=3");
				var rg = new Regex("<a.*?href=['\"](.*?)['\"].*?>(.*?)</a>", RegexOptions.IgnoreCase);
				foreach (Match ma in rg.Matches(source))
				{
					block += String.Format("<li><a href='{0}&pda=1'>{1}</a></li>",
						HttpUtility.HtmlAttributeEncode(HttpUtility.HtmlDecode(ma.Groups[1].Value)),
						HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(ma.Groups[2].Value)));
				}
				block += "</ul>";
				return block;
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				return "";				
			}
		}

		/// <summary>
		/// Points each metric's diagram link at pda.Diagram.aspx with the date, the period and the
		/// metric's field name as type.
		/// </summary>
		private void RebuildLinks(string stDate, string perDaigInit)
		{
			HyperLink_G_F_IN1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_F_IN1");
			HyperLink_G_M_IN1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_M_IN1");
			HyperLink_G_INC1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_INC1");
			HyperLink_G_S_INC1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_S_INC1");
			HyperLink_G_EXP1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_EXP1");
			HyperLink_G_S_EXP1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_S_EXP1");
			HyperLink_G_S_LIM1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_S_LIM1");
			HyperLink_G_O_LIM1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_O_LIM1");
			HyperLink_G_F_OUT1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_F_OUT1");
			HyperLink_G_M_OUT1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "G_M_OUT1");
		}
	}
}
