/*
 * Renders a detail table of the documents behind one figure, chosen by date, account,
 * correspondent, part and row taken from the query string. Page_Load clamps screen-size cookies,
 * runs one of two stored procedures depending on the current user's ControlPanelType, and loads
 * the first result table. getTitle must run before any columns are built, because besides the
 * heading it sets hideColumns, which array_search checks to drop header cells, data cells and
 * summary cells alike. Non-zero SUM_CALC values of rows whose exec is not "0" are summed, and the
 * sum is shown in red when it differs from the expected cmp value.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;
using Infragistics.WebUI.UltraWebChart;
using Infragistics.WebUI.UltraWebGrid;
using System.Drawing;
using System.Data.SqlTypes;


public partial class pda_SumItemization : System.Web.UI.Page 
{
    
    /// <summary>
    /// Screen size defaults, replaced by the ScrWidth and ScrHeight cookies when present and
    /// clamped in Page_Load.
    /// </summary>
    private int ScrWidth = 240;
    private int ScrHeight = 260;
   /// <summary>
   /// Header names to leave out of the table. It stays null when getTitle sets nothing for the part
   /// and row, and then every column is shown.
   /// </summary>
   private string[] hideColumns;

   /// <summary>
   /// Returns the index of the first element that compares equal to needle under the current
   /// culture, or -1 when there is no match or haystack is null. Callers treat -1 as "column is
   /// visible".
   /// </summary>
   private int array_search(string needle, string[] haystack)
   {
       int r = -1;
       if (haystack == null)
           return r;
       
       for (int i = 0; i < haystack.Length; i++)
       {
           if (needle.CompareTo(haystack[i]) == 0)
           {
               r = i;
               break;
           }
       }
       
       return r;

   }

   /// <summary>
   /// Picks the heading text for a part and row pair, with some texts depending on
   /// ControlPanelType. As a side effect it sets hideColumns for part 1, part 2 and part 3 rows 2
   /// and 3. Unknown parts or rows give an empty title and leave hideColumns unchanged.
   /// </summary>
   private string getTitle(int part, int row)
   {
       string str = "";
       switch (part)
       { 
           //Доходы
           case 1:
               {
                   hideColumns = new string[] { "Номер", "Счет отправителя", "Получатель", "Счет получателя" };
                   switch (row)
                   { 
                       
                           case 1:
                           {
                               if (UserID.Current.ControlPanelType == 0)
                               {
                                   str = "Сумма доходов за день (субсидии и субвенции).";
                               }
                               else 
                               {
                                   str = "Поступления, всего.";
                               }
                               break;
                           }
                       
                           case 2:
                           {
                               if (UserID.Current.ControlPanelType == 0)
                               {
                                   str = "Сумма иных поступлений.";
                               }
                               else
                               {
                                   
                                       str = "Поступления, субсидии и субвенции";
                               }
                              
                               break;
                           }

                           case 3:
                           {
                               if (UserID.Current.ControlPanelType == 0)
                               {
                                   str = "Сумма выплат.";
                               }
                               else
                               {
                                   str = "Выплаты, всего";
                               }
                               break;
                           }  

                           case 4:
                           {
                               if (UserID.Current.ControlPanelType == 0)
                               {
                                   str = "Сумма неклассифицированных поступлений.";
                               }
                               else
                               {
                                   str = "Выплаты, субсидии и субвенции";
                               }
                               break;

                           }
                      
                   }
                   break;
               }
           
           //Предельные объемы 
           case 2:
               {
                   // Part 2 checks only whether row is 1. Any other row value gets the second
                   // title.
                   hideColumns = new string[] { "Номер", "Счет отправителя", "Отправитель" };
                   if (row == 1)
                   {
                       if (UserID.Current.ControlPanelType == 0)
                       {
                           str = "Сумма ОФР.";
                       }
                       else 
                       {
                           str = "Предельные объемы финансирования (субвенции)";
                       }

                   }
                   else
                   {
                       str = "Предельные объемы финансирования (другое)";
                   }
                   break;
               }
           
           // Part 3 rows 1 and 4 set no hidden columns, so all seven columns are shown for them.
           case 3:
               {
                   switch (row)
                   { 
                       //Остаток на начало дня
                       case 1:
                           {
                               str = "Остаток средств на начало дня.";
                               break;
                           }

                       //Зачислено на счет
                       case 2:
                            {
                               hideColumns = new string[] { "Номер", "Счет отправителя", "Получатель", "Счет получателя" };
                               str = "Зачислено на счет.";
                               break;
                            }

                       //Списано со счета
                       case 3:

                           {
                               hideColumns = new string[] { "Номер", "Счет отправителя", "Счет получателя" };
                               str = "Списано со счета.";
                               break;
                           }

                       //Остаток на конец дня
                       case 4:
                           {
                               str = "Остаток средств на конец дня.";
                               break;
                           }
                   }
                   break;
               }
           
           default:
               break;
       }
       return str;
   }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Cookie values that are not integers make Convert.ToInt32 throw here, because this is
        // outside the try block below. Width is clamped to 200..2000 and height to 250..2000, so a
        // cookie of 150 gives a width of 200.
        if (Request.Browser.Cookies)
        {
            if (Request.Cookies["ScrWidth"] != null)
            {
                ScrWidth = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                if (ScrWidth < 200) ScrWidth = 200;
                if (ScrWidth > 2000) ScrWidth = 2000;
                }
            if (Request.Cookies["ScrHeight"] != null)
            {
                ScrHeight = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
                if (ScrHeight < 250) ScrHeight = 250;
                if (ScrHeight > 2000) ScrHeight = 2000;
            }
        }

        // The back link returns to the control panel that matches the user's panel type, the same
        // switch that selects the procedure below.
        if (UserID.Current.ControlPanelType == 0)
        {
            hlBack.NavigateUrl = "pda.ControlPanel.aspx";
        }
        else
        {
            hlBack.NavigateUrl = "pda.ControlPanel1.aspx";
        }
        
        DateTime _date = DateTime.Now;
        Int32 baccount = 0;
        Int32 bcorr = 0;
        Int32 part = 0;
        Int32 row = 0;
        decimal cmp = 0;
        // Missing query keys convert to 0, or to DateTime.MinValue for date. Only malformed values
        // throw, and then the exception message is shown and the page stops.
        try
        {
            _date = Convert.ToDateTime(Request.QueryString["date"]);
            baccount = Convert.ToInt32(Request.QueryString["baccount"]);
            bcorr = Convert.ToInt32(Request.QueryString["bcorr"]);
            part = Convert.ToInt32(Request.QueryString["part"]);
            row = Convert.ToInt32(Request.QueryString["row"]);
            cmp = Convert.ToDecimal(Request.QueryString["cmp"]);
        }
        catch (Exception ex)
        {
            Label lblErrorParam = new Label();
            lblErrorParam.Text = ex.Message;
            DOC.Controls.Add(lblErrorParam);
            return;
        }

        string sSql;
        // The query text is built by formatting the parsed numbers and a YMD date string into an
        // EXECUTE call. Both branches pass the same parameters with @nLink fixed at 0.
        if (UserID.Current.ControlPanelType == 0)
        {
            sSql = string.Format("EXECUTE D0512884_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0",
            CustomDateTime.ConvertToYMD(_date), baccount, bcorr, part, row);
        }
        else
        {
            sSql = string.Format("EXECUTE D0531775_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0",
          CustomDateTime.ConvertToYMD(_date), baccount, bcorr, part, row);
        }

        DataSet current = SqlCommon.ExecuteDataSet(sSql);
        // With no DataSet or no tables, a no-data message is shown and nothing else is rendered.
        if (current == null || current.Tables.Count == 0)
        {
            Label lblNoData = new Label();
            lblNoData.Text = "Нет данных для вывода";
            DOC.Controls.Add(lblNoData);
            return;
        }

        // getTitle is called here, before the header loop, so hideColumns is already set when
        // columns are filtered.
        Label lbTitle = new Label();
        lbTitle.Text = "<h3>" + getTitle(part, row) + "</h3><br />";
        DOC.Controls.Add(lbTitle);

        Table tbl = new Table();
        tbl.CellPadding = 2;
        tbl.CellSpacing = 0;
        tbl.CssClass = "simpletable";
        
        TableRow hr = new TableRow();
        // Full column list in the same order as the row1 and row2 arrays below. Index i in each
        // array refers to the same column, and visibility is always looked up by the header name
        // h1[i].
        object[] h1 = new object[] { "Номер", "Дата", "Сумма", "Отправитель", "Счет отправителя", "Получатель", "Счет получателя" };
        
        // Position of "Сумма" in h1. Used to format, right-align and colour the amount cell.
        int iSumColIdx = 2;
       
        hr.BackColor = Color.FromArgb(204, 255, 255);
        for (int i = 0; i < h1.Length; i++)
        {
            if (array_search((string)h1[i], hideColumns) == -1)
            {
                TableHeaderCell tc = new TableHeaderCell();
                tc.Text = (string)h1[i];
                hr.Cells.Add(tc);
            }
        }
        tbl.Rows.Add(hr);
        // Alternates row0 and row1 CSS classes, starting with row0 for the first shown row.
        bool color = true;

        // Only rows that are actually displayed add to this total. SUM_CALC must unbox as decimal,
        // so a DBNull or other type there throws InvalidCastException.
        decimal total = 0;
        foreach (DataRow dr in current.Tables[0].Rows)
        {
            // Rows whose exec value prints as "0" are skipped entirely: no table row and no
            // contribution to total.
            if (!(dr["exec"].ToString() == "0"))
            {
                TableRow r = new TableRow();
                // DATE keeps the first ten characters of its string form, and a null date becomes
                // an empty cell.
                object[] row1 = new object[] { 
                    dr["NUMBER"], 
                    dr["DATE"] == DBNull.Value ? "" : dr["DATE"].ToString().Substring(0, 10), 
                    dr["SUM_CALC"], 
                    dr["CORR_SNAME"], 
                    dr["CACCOUNT"],
                    dr["CORR3_SNAME"] , 
                    dr["CACCOUNT3"]
                    };
                total += (decimal)dr["SUM_CALC"];
                
                for (int i = 0; i < row1.Length; i++)
               {
                   if (array_search((string)h1[i], hideColumns) == -1)
                   {
                       TableCell tc1 = new TableCell();
                       // Values are HTML-encoded before display. The amount cell is then re-parsed
                       // from this text and replaced by the formatted number.
                       tc1.Text = HttpUtility.HtmlEncode(row1[i].ToString());
                       if (i == iSumColIdx)
                       {
                           // "#,0.00" groups thousands and keeps two decimals with the current
                           // culture's separators. For example, 1234.5 becomes 1,234.50 under
                           // en-US.
                           double dv = Convert.ToDouble(tc1.Text);
                           string str = dv.ToString("#,0.00");
                           tc1.Text = string.IsNullOrEmpty(str) ? "&nbsp;" : str;
                           tc1.HorizontalAlign = HorizontalAlign.Right;
                       }

                       // Red marking of a single cell happens only when the result table has
                       // exactly one row, counting skipped rows. In that case total equals this
                       // row's amount, so the cell turns red when it differs from cmp.
                       if (i == iSumColIdx && current.Tables[0].Rows.Count == 1 && cmp != total)
                       {
                              tc1.ForeColor = Color.Red;
                        }
                       
                       r.Cells.Add(tc1);

                   }
               }
                   
               if (color)
               {
                   r.CssClass = "row0";
               }
               else
               {
                   r.CssClass = "row1";
               }
               tbl.Rows.Add(r);

               color = !color;
            }

        }

        // The summary row appears only when the result table has more than one row, counting rows
        // skipped for exec "0". With exactly one row, the check on the amount cell above does the
        // comparison instead.
        if (current.Tables[0].Rows.Count > 1)
        {
            TableRow ri = new TableRow();
            ri.BackColor = Color.FromArgb(255, 255, 193);
            double dv = Convert.ToDouble(total);
            string str = dv.ToString("#,0.00");
            str = string.IsNullOrEmpty(str) ? "&nbsp;" : str;
            // A total that differs from cmp is wrapped in a red font tag. For example, cmp 100
            // with rows 60 and 30 gives a red 90.00. This text is not encoded, so the markup
            // renders.
            str = cmp == total ? str : "<font color='red'>" + str + "</font>";
            
            object[] row2 = new object[] { 
                    "", 
                    "", 
                    str, 
                    "", 
                    "",
                    "" , 
                    ""
                    };
            // Uses the same hideColumns filter as the header, so the summary cells line up with
            // the visible columns.
            for (int j = 0; j < row2.Length; j++)
            {
                if (array_search((string)h1[j], hideColumns) == -1)
                {
                    TableCell tci = new TableCell();
                    tci.Text = (string)row2[j];
                    if (j == iSumColIdx)
                    {
                        tci.HorizontalAlign = HorizontalAlign.Right;
                    }
                    ri.Cells.Add(tci);
                }
            }
            tbl.Rows.Add(ri);
        }
        
        // The table is added last, after the title label, so the heading appears above it.
        DOC.Controls.Add(tbl);
    }

}
