/*
 * Serves a paged lookup list of accounts. It reads its inputs from the query string or form into
 * controls, and those controls carry them between requests. When type is "acc", it runs the
 * account dictionary procedure filtered by the search text and variant. The resulting DataSet is
 * cached per user, type, variant and filter. It renders up to 20 rows starting at offset pagest as
 * an HTML table whose links call the client function retrow, and adds page links that call
 * tostart.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class pda_Dictionary : System.Web.UI.Page
{
   /// <summary>
   /// The query string takes priority over the form. An empty or whitespace-free empty value counts
   /// as missing, and any exception while reading falls back to def.
   /// </summary>
   private string GetParam(string param, string def)
   {
      try
      {
         if(!string.IsNullOrEmpty(Request.QueryString[param]))
            return Request.QueryString[param].Trim();
         if(!string.IsNullOrEmpty(Request.Form[param]))
            return Request.Form[param].Trim();
         return def;
      }
      catch
      {
         return def;
      }
   }
   protected void Page_Load(object sender, EventArgs e)
   {
      try
      {
         type.Value = GetParam("type","");
         filt.Text = GetParam("filt","");
         Opener.Value = GetParam("Opener","");
         // The round trip through Int64 both validates and normalises, so "040" is stored as "40".
         // Non-numeric text throws and is rethrown below with both raw values in the message.
         pagest.Value = Convert.ToInt64(GetParam("pagest","0")).ToString();
         varn.Value = Convert.ToInt64(GetParam("varn","0")).ToString();
      }
      catch(Exception ex)
      {
         throw new Exception(string.Format("Некорректные входные параметры.\r\n{0}\r\npagest={1}, varn={2}", ex.Message, GetParam("pagest","0"), GetParam("varn","0")));
      }

      // Only "acc" produces output; any other type leaves DOC and phPaging empty.
      switch(type.Value)
      {
         case "acc":
            // pagest already passed the Int64 check, but a value beyond the Int32 range still
            // throws here.
            int pg = Convert.ToInt32(pagest.Value);
            // Single quotes in the filter are doubled so it stays inside the '{0}' literal. varn
            // is inserted unquoted, relying on its numeric check above. The doubled quotes inside
            // @cFrom are literal quotes within the SQL string argument.
            string cmdText = string.Format(@"EXECUTE [dbo].[Select_Dict_Account] @nMode = 0, @nLink = 0, @cCode = Null, @cSearch = '{0}', @cFields = 'key_fld = LTrim(Str(a.link)) + ''-'' + LTrim(Str(c.link))', @cFrom = 'INNER JOIN [dbo].[T_Corr_Dict] tcd ON (tcd.[corr] = c.[link])
                        INNER JOIN [dbo].[T_Acc_Dict] tad ON (tad.[account] = a.[link])
                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_ACCOUNT_TYPE'', Null) atp ON (atp.[record] = tad.[account_dict])
                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_CORR_TYPE'', Null) ctp ON (ctp.[record] = tcd.[corr_dict])
                        ', @cWhere = ' a.state = 1 ', @cInto = '', @GroupAccount = 0, @SumKindCode = Null",filt.Text.Replace("'","''"), varn.Value);

            // The key uses the raw filter text and omits pagest, so every page of the same search
            // reuses one cached DataSet.
            string cache_key = "Dictionary-{0}-{1}-{2}-{3}";
            cache_key = string.Format(cache_key,WebBudget.UserID.Current.Name,type.Value,varn.Value,filt.Text);
            DataSet ds;
            if(Cache[cache_key] is DataSet) 
               ds = Cache[cache_key] as DataSet;
            else
            {
               ds = WebBudget.SqlCommon.ExecuteDataSet(cmdText);
               Cache[cache_key] = ds;
            }
            int all_rows = ds.Tables[0].Rows.Count;
            int rows_on_page = 20;
            string ss = "";
            ss = @"<table class=""dict"" cellspacing=""0""><tr><th>Номер счета</th><th>Кр.наименование</th><th>ИНН</th></tr>";
            // With pg = 40 and 45 rows, rows 40 to 44 are written and the loop breaks at 45.
            for(int i = 0;i < rows_on_page; i++)
            {
               int row_index = pg + i;
               if(row_index >= all_rows)
                  break;
               // The row class (i & 1) ^ 1 gives row1 for even i and row0 for odd i. The retrow
               // argument joins ACCOUNT, BACCOUNT and CORR with commas.
               ss += string.Format(@"<tr class=""row{3}""><td><a href=""javascript:retrow('{4},{5},{6}')"">{0}</a></td><td style='text-align:left'>{1}</td><td>{2}</td></tr>"
                  ,HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[row_index]["CACCOUNT"]))
                  ,HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[row_index]["CORR_SNAME"]))
                  ,ds.Tables[0].Rows[row_index]["CCORR"] == DBNull.Value? "&nbsp;" : HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[row_index]["CCORR"]))
                  ,(i & 1) ^ 1
                  ,ds.Tables[0].Rows[row_index]["ACCOUNT"]
                  ,ds.Tables[0].Rows[row_index]["BACCOUNT"]
                  ,ds.Tables[0].Rows[row_index]["CORR"]
                  );
            }
            ss += "</table>";

            DOC.Controls.Add(new LiteralControl(ss));
            // With 45 rows, pages 0, 1 and 2 link to starts 0, 20 and 40. The current page is
            // shown in red; an offset that is not a multiple of 20 highlights none.
            if(all_rows > rows_on_page)
            {
               for(int i = 0;i < all_rows;i += rows_on_page)
               {
                  if(pg != i)
                  {
                     HyperLink lnk = new HyperLink();
                     lnk.Text = (i / rows_on_page).ToString();
                     lnk.NavigateUrl = "javascript:tostart(" + i.ToString() + ")";
                     phPaging.Controls.Add(lnk);
                  }
                  else
                     phPaging.Controls.Add(new LiteralControl(@"<span style=""color:red"">" + (i / rows_on_page).ToString() + "</span>"));
               }
            }
            break;
      }
   }
}
