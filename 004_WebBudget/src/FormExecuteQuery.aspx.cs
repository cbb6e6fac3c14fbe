/*
 * Runs SQL text typed into a page text box and shows every returned table as a grid. It first
 * checks that a second text box holds a number computed from the current date and time. The single
 * button handler does the check, rewrites the query text and renders the results; results,
 * messages and errors are appended to form1 as new controls.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public partial class FormExecuteQuery : System.Web.UI.Page
{
	protected TextBox tbQuery;
	protected TextBox tbQuestion;
	protected Button btExecute;
	protected HtmlForm form1;

	protected void btExecute_Click(object sender, System.EventArgs e)
	{
		try
		{
			DateTime dtToday = DateTime.Now;
			// The expected answer is hour × day of month × days in the current month; at 14:xx on
			// the 5th of a 30-day month it is 14 × 5 × 30 = 2100.
			int hh = dtToday.Hour * dtToday.Day;
			int yyyy = DateTime.Now.Year;
			int ddmm = hh * DateTime.DaysInMonth(yyyy, DateTime.Now.Month);

			if (tbQuestion.Text != ddmm.ToString())
			{
				Label lb = new Label();
				lb.Text = "Не заполнено обязательное поле.";
				lb.ForeColor = Color.Red;
				form1.Controls.Add(lb);
				return;
			}

			// Lower-cases the whole query and turns every "drop" and "delete" substring into
			// "nodrop" and "nodelete", including inside identifiers and string literals. The
			// rewritten text is written back into the box.
			tbQuery.Text = tbQuery.Text.ToLower().Replace("drop", "nodrop").Replace("delete", "nodelete");	

			DataSet ds = WebBudget.SqlCommon.ExecuteDataSet(tbQuery.Text);
			if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
			{
				Label lb = new Label();
				lb.Text = "НЕТ ДАННЫХ.";
				lb.ForeColor = Color.Red;
				form1.Controls.Add(lb);
				return;
			}

			// Each result table gets its own styled grid followed by a horizontal rule, in the
			// order the tables were returned.
			foreach(DataTable tbl in ds.Tables)
			{
				GridView gv = new GridView();
				
				gv.DataSource = tbl;
				gv.DataBind();

				gv.CellPadding = 3;
				gv.ForeColor = System.Drawing.Color.Black;
				gv.GridLines = GridLines.Vertical;
				gv.BackColor = System.Drawing.Color.White;
				gv.BorderColor = System.Drawing.Color.FromArgb(999999);
				gv.BorderStyle = BorderStyle.Solid;
				gv.BorderWidth = Unit.Pixel(1);
				gv.FooterStyle.BackColor = System.Drawing.Color.FromArgb(13421772);
				gv.HeaderStyle.BackColor = System.Drawing.Color.FromArgb(13421772);
				gv.HeaderStyle.ForeColor = System.Drawing.Color.Black;
				gv.AlternatingRowStyle.BackColor = System.Drawing.Color.FromArgb(15658734);

				form1.Controls.Add(gv);
				Label lb = new Label();
				lb.Text = "<hr>";
				form1.Controls.Add(lb);
			}

		}
		catch(System.Data.SqlClient.SqlException sq)
		{
			Label lb = new Label();
			lb.Text = sq.ToString();
			form1.Controls.Add(lb);

			// Shows the full exception text first, then one ruled block per SqlError with its
			// message, class, line, number, procedure and source.
			foreach (SqlError err in sq.Errors)
			{
				lb = new Label();
				lb.Text = "<hr>";
				form1.Controls.Add(lb);

				lb = new Label();
				lb.Text = string.Format("{0}<br>SeverityLevel [{1}]<br>Строка [{2}]<br> SQL ошибка [{3}]<br> Процедура [{4}] <br> Источник [{5}]", err.Message, err.Class, err.LineNumber, err.Number, err.Procedure, err.Source);
				form1.Controls.Add(lb);
			}
		}
		catch(System.Exception ex)
		{
			Label lb = new Label();
			lb.Text = ex.ToString();
			form1.Controls.Add(lb);
		}
	}
}
