/*
 * Shows details of an exception stored in session under "ex" plus the number query value as a
 * Name/Value grid, logs it and clears the slot. When debugState is "false", only a blocked-feature
 * message appears.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace WebBudget{
	/// <summary>
	/// Страница Error.aspx
	/// </summary>
	public partial class Migrated_Error : System.Web.UI.Page{

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			btClose.Attributes["onclick"]="window.close();return false;";
         if (UserID.Current != null)
         {
             // The back button reopens the path saved in session under "returnPath" plus the
             // current user name.
             btBack.Attributes["onclick"] = "window.open('" + (Session["returnPath"+UserID.Current.Name] as string) + "');return false;";
         }
			string debugState =System.Configuration.ConfigurationManager.AppSettings["debugState"];
			if(debugState=="false")
			{
				lbError.Visible = true;
				lbError.Text = "Данная возможность заблокирована в пробной версии.Обратитесь к разработчикам.";
				return;
			}
			
			string number=Request.QueryString["number"];
			// An inner exception, if present, replaces the outer one, but only one level deep.
			System.Exception exc=(System.Exception)Session["ex"+number];
			if (exc != null && exc.InnerException != null)
			{
				exc = exc.InnerException;
			}
			System.Data.DataTable tb=new System.Data.DataTable();
			DataColumn tc=new DataColumn("Name",typeof(System.String));
			tb.Columns.Add(tc);
			tc=new DataColumn("Value",typeof(System.String));
			tb.Columns.Add(tc);
          
			if(exc!=null)
			{
				lbError.Visible=true;
				DataRow dr = tb.NewRow();
				dr[0]="Сообщение";
				dr[1]=exc.Message;
				tb.Rows.Add(dr);
				dr = tb.NewRow();
				dr[0]="Метод вызвавший ошибку";
				dr[1]=exc.TargetSite.ToString();
				tb.Rows.Add(dr);
				dr = tb.NewRow();
				dr[0]="Стек ошибки";
				dr[1]=exc.StackTrace;
				tb.Rows.Add(dr);
				dr = tb.NewRow();
				dr[0]="Тип ошибки";
				dr[1]=exc.GetType();
				tb.Rows.Add(dr);
				dr = tb.NewRow();
				dr[0]="Инфо";
				dr[1]=exc.HelpLink;
				tb.Rows.Add(dr);
				dr = tb.NewRow();
				dr[0]="Источник";
				dr[1]=exc.Source;
				tb.Rows.Add(dr);
				dr = tb.NewRow();
				dr[0]="Версия Бюджет-WEB";
				dr[1]= "12.02.0026";
				tb.Rows.Add(dr);
				// Clearing the slot means a reload finds nothing and hides the label, so each
				// stored error is shown once.
				Session["ex"+number]=null;
				dg.DataSource=tb;
				dg.DataBind();
				
				Logger.Error(exc.HelpLink,exc);
			}
			else
			{
				// Nothing is stored for this number, so the label is hidden and the grid stays
				// unbound.
				lbError.Visible=false;
				return;
			}
		}
	}
}
