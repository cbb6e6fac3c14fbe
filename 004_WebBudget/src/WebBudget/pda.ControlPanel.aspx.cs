/*
 * Builds a handheld dashboard page. Each request lists report groups as links, settles the
 * calculation date from the posted text box or the date query parameter, and loads dated summary
 * rows for the configured main account through a stored procedure. CalcSumm then picks the latest
 * row dated on or before that date and the row before it, and fetches a detail row for each into
 * dr1 and dr2. Page_Load shows dr1's figures in millions, coloured by comparison with dr2. The
 * fields drr, dr, dr1 and dr2 carry state from CalcSumm back to Page_Load, so CalcSumm must run
 * before they are read.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net;

namespace WebBudget
{
	/// <summary>
	/// Implementing IRequiresSessionState gives the page read-write session state during the
	/// request.
	/// </summary>
	public class Pda_ControlPanel : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		/// <summary>
		/// Summary rows sorted ascending by DATE; filled in Page_Load before CalcSumm scans it.
		/// </summary>
		private DataRow[] drr;
		/// <summary>
		/// Row chosen by CalcSumm: the last row in drr dated on or before the calculation date, or
		/// drr[0] if no row qualifies.
		/// </summary>
		private DataRow dr;

		/// <summary>
		/// Detail row fetched for dr; it supplies the shown figures and the itemization parameters,
		/// and is null when that fetch returns nothing.
		/// </summary>
		private DataRow dr1;
		/// <summary>
		/// Comparison row: the detail row of dr's predecessor, or the same row as dr1 when no
		/// usable predecessor exists, in which case every label stays black.
		/// </summary>
		private DataRow dr2;

		protected Label Label1;
		protected TextBox tbDate1;
		protected Button btRecalculate;
		protected Label LabelToDate;
		protected HyperLink HyperLink_s_f_in1;
		protected Label lbl_s_f_in1;
		protected HyperLink HyperLink_s_f_out1;
		protected Label lbl_s_f_out1;
		protected HyperLink HyperLink_s_inctgt1;
		protected Label lbl_s_inctgt1;
		protected HyperLink HL_11_itemization;
		protected HyperLink HyperLink_s_incoth1;
		protected Label lbl_s_incoth1;
		protected HyperLink HL_12_itemization;
		protected HyperLink HyperLink_s_exp1;
		protected Label lbl_s_exp1;
		protected HyperLink HL_13_itemization;
		protected HyperLink HyperLink_s_incu1;
		protected Label lbl_s_incu1;
		protected HyperLink HL_14_itemization;
		protected HyperLink HyperLink_s_ofr1;
		protected Label lbl_s_ofr1;
		protected HyperLink HL_21_itemization;
		protected HyperLink HyperLink_s_in1;
		protected Label lbl_s_in1;
		protected HyperLink HyperLink_s_inc1;
		protected Label lbl_s_inc1;
		protected HyperLink HL_32_itemization;
		protected HyperLink HyperLink_s_a_exp1;
		protected Label lbl_s_a_exp1;
		protected HyperLink HL_33_itemization;
		protected HyperLink HyperLink_s_out1;
		protected Label lbl_s_out1;
		protected Literal NewsHTML;
		protected HtmlForm form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Turns off caching so every visit recomputes the figures.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// Children in t_gate of the named gate entry that have no object become the report
			// links.
			DataSet ds = SqlCommon.ExecuteDataSet("select link,name from gate where link in" +
				"	(select child_id from t_gate where parent_id=(select link from gate" +
				"	 where name='АРМ руководителя PDA')) and object is null");
			// Label1 is rebuilt from empty on each load, so postbacks do not append the links
			// twice.
			Label1.Text = "";
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				Label1.Text += String.Format("<a href='javascript:ReportsList({0})'>{1}</a>&nbsp;|&nbsp;", dr["link"], dr["name"]);
			}

			// Current holds the calculation date in the format ConvertToYMD returns; Begin starts
			// the date range used in the query below.
			UserSqlDates sqlDates = UserSqlDates.Instance;

			if (Page.IsPostBack)
			{
				try
				{
					// The typed date is read in the DMYP format. An empty result and an exception
					// are both treated as bad input: the message goes under the Message key and
					// the user is sent to Message.aspx.
					string ymdDate = CustomDateTime.ConvertToYMD(tbDate1.Text, CustomDateTime.DF.DMYP);
					if (ymdDate != "")
					{
						sqlDates.Current = ymdDate;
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
					Logger.Error("Неправильно введена расчетная дата:"+tbDate1.Text, ex);
					WBCache.Set("Неправильно введена расчетная дата!", "Message");
					WBCache.Set("0", "MessageFormClosed");
					Response.Redirect("Message.aspx");
				}
			}
			else
			{
				// On first load a date query parameter overrides Current; the news block is
				// fetched only on this path.
				if (Request["date"] != null)
				{
					sqlDates.Current = CustomDateTime.ConvertToYMD(Request["date"], CustomDateTime.DF.DMYP);
				}
			    NewsHTML.Text = NewsBlock();
			}

			// Echoes the stored date back in display format, so the box shows the date actually in
			// use.
			tbDate1.Text = CustomDateTime.ConvertToDMYP(
				sqlDates.Current, CustomDateTime.DF.YMD);

			// Шаблон http-запроса информации о расчете показателя
			string perDaigInit = "7D";
			// Chart links get the text-box date first, so they are set even when the method
			// returns early for lack of data.
			RebuildLinks(tbDate1.Text, perDaigInit);

			// The batch passes an account and date-range filter to the procedure. An empty
			// main_acc setting makes the test ''='' true, so every account matches.
			string strSQL =
				string.Format(
					@"
                        Declare @cWhere varchar(200)
                        Declare @dDateBegin datetime
                        Declare @dDateEnd datetime

                        set @dDateBegin = convert(datetime,'{0}')
                        set @dDateEnd = convert(datetime,'{1}')
                        
                        select @cWhere = ' (R1.cbaccount=''{2}'' OR ''{2}''='''') AND R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + ''''
                        exec D0512884_SELECT @cWhere_Add = @cWhere",
					sqlDates.Begin, sqlDates.Current, ConfigurationManager.AppSettings["main_acc"]);

			DataSet data = SqlCommon.ExecuteDataSet(strSQL);

			// Without summary rows the labels keep their markup values.
			if(
				(data.Tables.Count==0)
				||(data.Tables[0].Rows.Count==0)
				)
			{
				return;
			}

			string date = CustomDateTime.ConvertToDMYP(sqlDates.Current, CustomDateTime.DF.YMD);

			// Falls back to the server's current date when the stored date cannot be converted.
			if (date == "")
			{
				DateTime currentDateTimeServer = DateTime.Now;
				date = currentDateTimeServer.ToShortDateString();
			}

			tbDate1.Text = tbDate1.Text;

			// Ascending order lets the scan in CalcSumm end on the latest qualifying row.
			drr = data.Tables[0].Select("", "DATE ASC");

			CalcSumm(date);

			// Shows the chosen row's date, which can be earlier than the requested date.
			LabelToDate.Text =  Convert.ToDateTime(dr["date"]).ToShortDateString();
            
			// Re-points the chart links to the chosen row's date, replacing the earlier call.
			RebuildLinks(LabelToDate.Text, perDaigInit);
			
			// dr1 is null only when the detail query for dr returned nothing; dr2 is then null as
			// well.
			if (dr1 != null)
			{
				// Each figure is shown in millions and turns green if it rose and red if it fell
				// against dr2.
				lbl_s_f_in1.Text = StrFormatToMln(dr1["s_f_in1"]);
				lbl_s_f_in1.ForeColor = ColorCompare(dr1["s_f_in1"], dr2["s_f_in1"]);
				
				lbl_s_f_out1.Text = StrFormatToMln(dr1["s_f_out1"]);
				lbl_s_f_out1.ForeColor = ColorCompare(dr1["s_f_out1"], dr2["s_f_out1"]);
				
				lbl_s_inctgt1.Text = StrFormatToMln(dr1["s_inctgt1"]);
				lbl_s_inctgt1.ForeColor = ColorCompare(dr1["s_inctgt1"], dr2["s_inctgt1"]);
                // Itemization links carry the display date, account, correspondent, part and row
                // numbers that differ for each figure, and the raw value as cmp.
                HL_11_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 1, 1, dr1["s_inctgt1"].ToString());
				
				lbl_s_incoth1.Text = StrFormatToMln(dr1["s_incoth1"]);
				lbl_s_incoth1.ForeColor = ColorCompare(dr1["s_incoth1"],dr2["s_incoth1"]);
                HL_12_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 1, 2, dr1["s_incoth1"].ToString());

				
				lbl_s_exp1.Text =  StrFormatToMln(dr1["s_exp1"]);
				lbl_s_exp1.ForeColor = ColorCompare(dr1["s_exp1"],dr2["s_exp1"]);
                HL_13_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 1, 3, dr1["s_exp1"].ToString());
				

				lbl_s_incu1.Text = StrFormatToMln(dr1["s_incu1"]);
				lbl_s_incu1.ForeColor = ColorCompare(dr1["s_incu1"],dr2["s_incu1"]);
                HL_14_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 1, 4, dr1["s_incu1"].ToString());
				
				lbl_s_ofr1.Text = StrFormatToMln(dr1["s_ofr1"]);
				lbl_s_ofr1.ForeColor = ColorCompare(dr1["s_ofr1"],dr2["s_ofr1"]);
                HL_21_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 2, 1, dr1["s_ofr1"].ToString());
				
				lbl_s_in1.Text = StrFormatToMln(dr1["s_in1"]);
				lbl_s_in1.ForeColor = ColorCompare(dr1["s_in1"],dr2["s_in1"]);
				
				lbl_s_inc1.Text = StrFormatToMln(dr1["s_inc1"]);
				lbl_s_inc1.ForeColor = ColorCompare(dr1["s_inc1"],dr2["s_inc1"]);
                HL_32_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 3, 2, dr1["s_inc1"].ToString());
				
				lbl_s_a_exp1.Text = StrFormatToMln(dr1["s_a_exp1"]);
				lbl_s_a_exp1.ForeColor = ColorCompare(dr1["s_a_exp1"],dr2["s_a_exp1"]);
                HL_33_itemization.NavigateUrl = String.Format("pda.SumItemization.aspx?date={0}&baccount={1}&bcorr={2}&part={3}&row={4}&cmp={5}", LabelToDate.Text, dr1["baccount"].ToString(), dr1["bcorr"].ToString(), 3, 3, dr1["s_a_exp"].ToString());
				
				lbl_s_out1.Text =  StrFormatToMln(dr1["s_out1"]);
				lbl_s_out1.ForeColor = ColorCompare(dr1["s_out1"],dr2["s_out1"]);
			}
		}

		/// <summary>
		/// Rows with a null date are skipped, and date must parse with Convert.ToDateTime. Example:
		/// for rows dated on days 1, 5 and 9 and a date of day 7, dr ends on day 5 and drPre on day
		/// 1. With a date of day 3, the first pass sets both to day 1.
		/// </summary>
		private void CalcSumm(string date)
		{
			// Starting from the first row keeps dr set even when no row qualifies; drPre then
			// stays null.
			dr = drr[0];
			DataRow drPre = null;

			foreach (DataRow folderRow in drr)
			{
				if (folderRow["date"] != DBNull.Value)
				{
					if (Convert.ToDateTime(folderRow["date"]).Date <= Convert.ToDateTime(date).Date)
					{
						drPre = dr;
						dr = folderRow;
					}
				}
			}
			
			// Clears both detail rows so values from an earlier call are not kept if the fetch
			// fails.
			dr2=dr1=null;

			string strSQL = String.Format("exec D0512884_SELECT @nMode = 1, @nLink = {0}", dr["link"]);
			DataSet data = SqlCommon.ExecuteDataSet(strSQL);
			if(
				(data.Tables.Count==0)
				||(data.Tables[0].Rows.Count==0)
				)
			{
				return;
			}

			// Until a predecessor is loaded, dr2 is the same row as dr1, so every comparison comes
			// out equal.
			dr2 = dr1 = data.Tables[0].Rows[0];

			// A failed predecessor fetch leaves dr2 equal to dr1.
			if(
				drPre!=null
				&&
				drPre["date"] != DBNull.Value
				)
			{
				strSQL = String.Format("exec D0512884_SELECT @nMode = 1, @nLink = {0}", drPre["link"]);
				data = SqlCommon.ExecuteDataSet(strSQL);
				if(
					(data.Tables.Count!=0)
					&&(data.Tables[0].Rows.Count!=0)
					)
				{
					dr2 = data.Tables[0].Rows[0];
				}
			}
		}

		protected void btRecalculate_Click(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Green when A is greater than B and red when it is smaller; any other result, including
		/// 0, gives black.
		/// </summary>
		private Color ColorCompare(object A, object B)
		{
			switch (System.Collections.Comparer.Default.Compare(A,B))
			{
				case 1: return Color.Green;
				case -1: return Color.Red; 
				case 0: 
				default: return Color.Black; 
			}
		}

		/// <summary>
		/// In the #,##0,,.00 pattern the two commas before the point divide by a million. Example:
		/// 1234567890 becomes 1,234.57. A DBNull value makes Convert.ToDecimal throw.
		/// </summary>
		private string StrFormatToMln(object o)
		{
			return ((decimal)(Convert.ToDecimal(o))).ToString("#,##0,,.00");
		}

        /// <summary>
        /// Downloads a news page, pulls each anchor's href and text with a regex, and rebuilds them
        /// as list items with &amp;pda=1 added to the link. Values are HTML-decoded and then
        /// re-encoded for attribute or text use. Any failure is logged and returns an empty string,
        /// so the page renders without news.
        /// </summary>
        private string NewsBlock()
        {
            var webClient = new WebClient();
            try
            {
                const string uri = "http://news.example/lastnew.php?full=3";

                var newstxt = @"<div class='blockheading'>Новости Примерсофт</div><ul class='block-news'>";
                var news =  webClient.DownloadString(uri);
                var re = new System.Text.RegularExpressions.Regex(@"<a.*?href=['""](.*?)['""].*?>(.*?)</a>",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var matches = re.Matches(news); foreach (System.Text.RegularExpressions.Match match in matches){
                    newstxt += String.Format("<li><a href='{0}&pda=1'>{1}</a></li>",
                        HttpUtility.HtmlAttributeEncode(HttpUtility.HtmlDecode(match.Groups[1].Value)),
                        HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(match.Groups[2].Value))); }
                newstxt +=  "</ul>";
                return newstxt;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return "";
            }
        }

		/// <summary>
		/// Points each chart link at pda.Diagram.aspx with the given date, the period code and a
		/// type key for the figure.
		/// </summary>
		private void RebuildLinks(string stDate, string perDaigInit)
		{
			HyperLink_s_a_exp1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_a_exp");
			HyperLink_s_exp1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_exp");
			HyperLink_s_f_in1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_f_in1");
			HyperLink_s_f_out1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_f_out");
			HyperLink_s_in1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_in");
			HyperLink_s_inc1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_inc");
			HyperLink_s_incoth1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_incoth");
			HyperLink_s_inctgt1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_inctgt");
			HyperLink_s_incu1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_incu");
			HyperLink_s_ofr1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_ofr");
			HyperLink_s_out1.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}",
				stDate, perDaigInit, "s_out");
		}

        /// <summary>
        /// Typed access to the request's profile.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        /// <summary>
        /// Typed access to the running application instance.
        /// </summary>
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return ((ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
	}

}
