/*
 * Shows a document's additional requisites in an editable grid and writes the user's edits back
 * into the cached document through an AJAX call. Page_Load builds the grid from the table that
 * AdditionData returns for the rn query value. It also puts rn into the page so client script can
 * send it back with the edited values. SaveAdditionRekv takes the document cached under
 * "document"+rn and puts each edited value into the first row of the named table. It then stores
 * the document and a copy of its data set back in the cache. View state is kept in the session
 * under "AdditionRekv" rather than in the page.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using Infragistics.WebUI.UltraWebGrid;
using AjaxPro;



namespace WebBudget
{
	/// <summary>
	/// Дополнительные реквизиты
	/// </summary>
	public class FormAdditionRekv : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		protected UltraWebGrid uwg;
		protected Button btSave;
		protected Button btCancel;
		protected HtmlForm Form1;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["AdditionRekv"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session.Add("AdditionRekv", viewState);
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Turns off caching so each opening of the dialog rebuilds the grid from the current
			// document data.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache); 
			Utility.RegisterTypeForAjax(typeof(FormAdditionRekv));

			string rn = Request.QueryString["rn"];
			
			//получаем данные из документа
			AdditionData ad = new AdditionData(rn);
			System.Data.DataTable dt = ad.DataSource;

			//Настройки грида
			uwg.Browser = BrowserLevel.Xml;
			uwg.DisplayLayout.SelectTypeColDefault = SelectType.NotSet;
			uwg.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
			uwg.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
			uwg.DisplayLayout.CellClickActionDefault = CellClickAction.RowSelect;
			uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.Yes;
			uwg.DisplayLayout.AllowColSizingDefault = AllowSizing.Fixed;
			uwg.DisplayLayout.JavaScriptFileName = "ks_scripts/ig_WebGrid.js";
			uwg.DisplayLayout.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			uwg.DisplayLayout.AllowSortingDefault = AllowSorting.Yes;
			uwg.DisplayLayout.TableLayout = TableLayout.Fixed;
			uwg.Width = 390;
			uwg.DataSource = dt;
			uwg.DataBind();

			// Columns are looked up by key only after DataBind, when the bound table has produced
			// them. CODE, ALIAS and ORDER stay hidden, and PROP cannot be edited.
			uwg.Columns.FromKey("CODE").Hidden = true;//08.12.2008 резерв
			uwg.Columns.FromKey("ALIAS").Hidden = true;
			uwg.Columns.FromKey("ORDER").Hidden = true;
			uwg.Columns.FromKey("PROP").AllowUpdate = AllowUpdate.No;
			uwg.Font.Size = FontUnit.Point(8);
			uwg.Font.Name = "Verdana";
			uwg.DisplayLayout.FrameStyle.Font.Size = FontUnit.Point(8);
			uwg.DisplayLayout.FrameStyle.Font.Name = "Verdana";
			uwg.DisplayLayout.HeaderStyleDefault.Font.Size = FontUnit.Point(8);
			uwg.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
			uwg.DisplayLayout.RowStyleDefault.Font.Size = FontUnit.Point(8);
			uwg.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";

			// Puts rn into the page as hidden field hrn so client script can read it.
			RegisterHiddenField("hrn", rn);

			btCancel.Attributes["onclick"] = "self.close();return false;";
			// Both buttons return false, so a click runs only client script and never posts the
			// page back.
			btSave.Attributes["onclick"] = "SaveAdditionRekv();return false;";
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
		
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static string SaveAdditionRekv(string values, string rn)
		{
			Logger.Info(String.Format("AJAX :: Дополнительные реквизиты, сохранение [{0}]", values));
			try
			{
				//массив измененных значений
				//формат: поле%значение%alias%name
				string[] alUpdatedValues = values.Split('|');			
				// The piece after the final '|' is never processed, so the client string is
				// expected to end with '|'. For example, "SUM%10%T1%Total|" splits into two pieces
				// and gives ic = 1. A string with no '|' gives ic = 0 and is rejected.
				int ic = alUpdatedValues.Length - 1;
				
				//если нет данных для сохранения, сразу выходим
				if (ic==0) throw new Exception(
					String.Format("AJAX :: Дополнительные реквизиты, нет данных для сохранения [{0}]", values));

				//получаем данные из документа
				Document doc = WBCache.Get("document" + rn) as Document;
				// A missing cache entry is thrown here and wrapped by the outer catch like any
				// other failure.
				if (doc == null) throw new Exception("Не извлечен из кеша document" + rn);
				FormData fd = doc.Data;

				for (int i = 0; i < ic; i++)
				{
					//имя поля для сохранения
					string param = alUpdatedValues[i].Split('%')[0];
					//значение, в том типе, какой есть
					Object paramValue = alUpdatedValues[i].Split('%')[1];
					//имя таблицы для сохранения
					string alias = alUpdatedValues[i].Split('%')[2];
					//имя реквизита, нужно только для контроля ошибок
					string nameAmend = alUpdatedValues[i].Split('%')[3];
					
					try
					{
						// Each value goes into row 0 of the table named by alias, still as a
						// string. If the table or column is missing, or the string cannot be
						// stored in that column, the error is reported with the requisite name
						// instead.
						fd.Values.Tables[alias].Rows[0][param] = paramValue;
					}
					catch (Exception) { throw new Exception(String.Format("Ошибка! Некорректное значение [{0}]", nameAmend)); }
				}
				// Stores both the edited document and a separate copy of its data set, under keys
				// built from rn.
				WBCache.Set(doc, "document" + rn);
				WBCache.Set(doc.Data.Values.Copy(), "documentcopyds" + rn);

				Logger.Info(String.Format("AJAX :: Дополнительные реквизиты, сохранение прошло успешно [{0}]", values));
				// Returns the input string unchanged on success. Any failure is rethrown through
				// ErrorManager.ErrorAJAX for the AJAX caller.
				return values;
			}
			catch (Exception ex) { throw ErrorManager.ErrorAJAX(ex, String.Format("AJAX :: Дополнительные реквизиты, ошибка сохранения [{0}]", values)); }
		}
	}
}
