/*
 * Draws a chart of daily balances, income and expenses over a period that ends at the page's
 * "date" query value. BuildDiagram runs on every load, and again from the button handler. It picks
 * the period start from the drop-down, asks a stored procedure for the days in that range, then
 * runs one more query per day for four figures. The figures are arranged as four chart rows with
 * one column per day, and the table is put in a shared cache. The nested Legend renderer, which
 * holds no reference to the page, reads the row labels back from that cache while the chart binds.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Schema;



using Microsoft.ApplicationBlocks.Data;

using System.Data.SqlClient;

using Infragistics.Excel;
using Infragistics.UltraChart.Data;
using Infragistics.UltraChart.Core;
using Infragistics.UltraChart.Core.Data;
using Infragistics.UltraChart.Core.Layers;

using Infragistics.UltraChart.Data.Visitors;
using Infragistics.UltraChart.Shared;
using Infragistics.UltraChart.Shared.Events;

using Infragistics.UltraChart.Resources;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Routines;

namespace WebBudget
{
	/// <summary>
	/// Summary description for NewDiagram.
	/// </summary>
	public class NewDiagram : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DropDownList DropDownList1;
		protected System.Web.UI.WebControls.Button Button1;
		protected Infragistics.WebUI.UltraWebChart.UltraChart UltraChart1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	
		private string curr;
		protected void Page_Load(object sender, System.EventArgs e)
		{
			curr = Request.QueryString["date"];
			BuildDiagram();
		}
		
		protected void Button1_Click(object sender, System.EventArgs e)
		{
			BuildDiagram();
		}
		
		/// <summary>
		/// Each case sets the start to curr minus its own offset: one year, six months, three
		/// months or one month. The end is always curr. If the selection matches no case, both
		/// bounds stay empty strings.
		/// </summary>
		private void	 	BuildDiagram()
		{
			string dateBegin = "";
			string dateFinish = "";
			UserSqlDates usd = WebBudget.UserSqlDates.Instance;
			
			switch (DropDownList1.SelectedValue)
			{
				case "Год":
				{
					DateTime dtb = Convert.ToDateTime(curr);
					DateTime dth = dtb.AddYears(-1);
					dateBegin = dth.ToShortDateString();
					dateFinish = curr;
					break;
				}
				case "Полугодие":
				{
					DateTime dtb = Convert.ToDateTime(curr);
					DateTime dth = dtb.AddMonths(-6);
					dateBegin = dth.ToShortDateString();
					dateFinish = curr;
					break;
				}
				case "Квартал":
				{
					DateTime dtb = Convert.ToDateTime(curr);
					DateTime dth = dtb.AddMonths(-3);
					dateBegin = dth.ToShortDateString();
					dateFinish = curr;
					break;
				}
				case "Месяц":
				{
					DateTime dtb = Convert.ToDateTime(curr);
					DateTime dth = dtb.AddMonths(-1);
					dateBegin = dth.ToShortDateString();
					dateFinish = curr;
					break;
				}

			}
	
			// The two dates are passed to the procedure as a filter on R1.DATE, with both bounds
			// converted to style 112 text.
			string strSQL = string.Format(@"Declare @cWhere varchar(200) Declare @dDateBegin datetime Declare @dDateEnd datetime set @dDateBegin = convert(datetime,'{0}') set @dDateEnd = convert(datetime,'{1}') select @cWhere = ' R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + '''' exec D0512884_SELECT @cWhere_Add = @cWhere",
				Allabex.Reports.CustomDateTime.ConvertToYMD(dateBegin, Allabex.Reports.CustomDateTime.DF.YMD),
				Allabex.Reports.CustomDateTime.ConvertToYMD(dateFinish, Allabex.Reports.CustomDateTime.DF.YMD)
				);
			DataSet ds = WebBudget.SqlCommon.ExecuteDataSet(strSQL);


			// With no days in range the chart is not rebound.
			if(ds.Tables.Count==0 || ds.Tables[0].Rows.Count==0)
			{
				return;
			}

			System.Data.DataTable tableForRender = new DataTable();
			
			   
			// There is one slot per day plus a final slot that holds the row's label. With three
			// days, for example, the arrays have length 4 and index 3 gets the label.
			object[] objSaldoBegins = new object[ds.Tables[0].Rows.Count+1];
			object[] objSaldoIncome = new object[ds.Tables[0].Rows.Count+1];
			object[] objSaldoExpense = new object[ds.Tables[0].Rows.Count+1];
			object[] objSaldoFinish = new object[ds.Tables[0].Rows.Count+1];
			
			
			// The empty filter keeps every row, sorted by date, so the columns run left to right
			// in time order. Two rows with the same date would add a column name twice, and
			// DataTable throws on that.
			System.Data.DataRow[] days = ds.Tables[0].Select("","date asc");

			for(int i=0;i<ds.Tables[0].Rows.Count;i++)
			{
				tableForRender.Columns.Add(Convert.ToDateTime(days[i]["date"]).ToShortDateString(), System.Type.GetType("System.Int64"));
				// Each day's link is passed back to the same procedure in mode 1. Only the first
				// row of the result is read.
				strSQL = string.Format("exec D0512884_SELECT @nMode = 1, @nLink = {0}", days[i]["link"]);
				DataSet dsDayResult = WebBudget.SqlCommon.ExecuteDataSet(strSQL);

				objSaldoBegins[i] = dsDayResult.Tables[0].Rows[0]["s_f_in1"];
				objSaldoIncome[i] = dsDayResult.Tables[0].Rows[0]["s_inctgt1"];
				objSaldoExpense[i] = dsDayResult.Tables[0].Rows[0]["s_exp1"];
				objSaldoFinish[i] = dsDayResult.Tables[0].Rows[0]["s_f_out1"];
			}
			
			// The Label column is added after all day columns, which is why it matches the last
			// array slot.
			tableForRender.Columns.Add("Label", System.Type.GetType("System.String"));
			
			objSaldoBegins[ds.Tables[0].Rows.Count]="Остаток на начало дня";
			objSaldoIncome[ds.Tables[0].Rows.Count]="Доходы за день";
			objSaldoExpense[ds.Tables[0].Rows.Count]="Расходы за день";
			objSaldoFinish[ds.Tables[0].Rows.Count]="Остаток на конец дня";
			
			tableForRender.Rows.Add(objSaldoBegins);
			tableForRender.Rows.Add(objSaldoIncome);
			tableForRender.Rows.Add(objSaldoExpense);
			tableForRender.Rows.Add(objSaldoFinish);
			
			// The table must be cached before DataBind, because Legend reads it from the cache
			// while the labels render.
			WebBudget.WBCache.Set(tableForRender,"TableForRender");
			UltraChart1.DataSource = tableForRender;
			Hashtable hash = new Hashtable();
			// Legend is registered under the key LABEL, so chart labels that use that key are
			// produced by it.
			hash.Add("LABEL",new Legend());
			UltraChart1.LabelHash = hash;
			UltraChart1.DataBind();
		}
	

		public class Legend:IRenderLabel
		{
			/// <summary>
			/// Context["DATA_ROW"] selects one of the four rows and that row's Label text is
			/// returned. A missing cache entry or a bad index gives an empty label instead of an
			/// error.
			/// </summary>
			public string ToString(System.Collections.Hashtable Context)
			{
				try
				{
					DataTable tableForRender = WebBudget.WBCache.Get("TableForRender") as DataTable;
					int rowIndex = Convert.ToInt32(Context["DATA_ROW"]);
					return tableForRender.Rows[rowIndex]["Label"].ToString();
					
				}
				catch(Exception ex)
				{
					return "";
				}
			}
			
		}
	
	
	}
}
