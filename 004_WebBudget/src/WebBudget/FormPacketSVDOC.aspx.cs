/*
 * Builds a form from a document definition chosen by query parameter "r" and checks one access bit
 * before enabling the packet button. On click, it fills a SQL template with the form's control
 * values, runs it, and binds the rows to the grid. Page_Load sets stCode and document on every
 * request, including postbacks, so the click handler and SetGridColumnName, which run after it,
 * can read the rebuilt controls. SetGridColumnName titles each grid column from the control bound
 * to the same field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.WebCombo;
using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.Misc;
using Microsoft.ApplicationBlocks.Data;
using Allabex.Core.Functions;

namespace WebBudget
{
	public partial class FormPacketSVDOC : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Panel Panel2;
        protected System.Web.UI.WebControls.Button btPacket;
        protected System.Web.UI.WebControls.Label lbText;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        /// <summary>
        /// Trimmed, upper-cased value of "r". It keys the document definition, the SQL template
        /// lookup and the saved grid settings.
        /// </summary>
        string stCode;
		IForm document;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache); 
            // The client handler disables the button and shows a wait message. It then posts back
            // explicitly through GetPostBackEventReference.
            btPacket.Attributes.Add("onclick", "javascript:" + btPacket.ClientID + ".disabled=true;" + lbText.ClientID + ".innerHTML='Идет формирование документов, пожалуйста, подождите, ...';" + GetPostBackEventReference(btPacket));
	
			this.uwg1.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free;
			this.uwg1.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnClient;
			
			// Both "r" and "d" must be present. A missing one throws on ToString, and a
			// non-numeric "d" makes int.Parse throw.
			string RCode = Request.QueryString["r"].ToString();
			int iTypeDocs = int.Parse(Request.QueryString["d"].ToString());

			stCode = RCode.Trim().ToUpper();
			document = new Document(stCode, "0", "null", "0");
			document.Draw(Panel2);

			// The button starts disabled with the no-access message, and is enabled only when the
			// access check below passes.
			btPacket.Enabled = false;
			lbText.Text = "Нет доступа на формирование";

			string obj;
			
			// "d" = 1 or 2 picks the object whose access is checked. Any other value checks an
			// empty object code.
			if(iTypeDocs == 1)
				obj = "FORM_D7700248";
			else if (iTypeDocs == 2)
				obj = "FORM_D7703077";
			else
				obj = "";

            string cmd = String.Format("declare @obj int set @obj = dbo.obj_id('{0}') " +
                                        "select access from obj_access(0) " +
                                        "where object = @obj", obj);
            
			// Bit 2 grants generation: access 6 (110) enables the button, while 5 (101) or no row
			// (null) leaves it disabled.
			object acc = SqlCommon.GetScalar(cmd);
			if(acc != null)
			{
				int access = int.Parse(acc.ToString());
				if((access & 2) == 2)
				{
					btPacket.Enabled = true;
					lbText.Text = "";
				}
			}

			foreach( ControlTemplate ct in document.Controls )
			{
				// The document selector is set to the item whose value equals "d", then locked so
				// it can't be changed.
				if(ct.ObjCode.ToUpper() == "COL_FPSVDOC_DOCUMENTS")
				{
					if(iTypeDocs == 1)
					{
						ListItem li = ((DropDownList)ct.ThisControl).Items.FindByValue("1");
						int index =  ((DropDownList)ct.ThisControl).Items.IndexOf(li);
						((DropDownList)ct.ThisControl).SelectedIndex = index;
					}
					else if(iTypeDocs == 2)
					{
						ListItem li = ((DropDownList)ct.ThisControl).Items.FindByValue("2");
						int index =  ((DropDownList)ct.ThisControl).Items.IndexOf(li);
						((DropDownList)ct.ThisControl).SelectedIndex = index;
					}
					((WebControl)ct.ThisControl).Enabled = false;
				}
				// The period control is editable only when "d" is 2.
				if(ct.ObjCode.ToUpper() == "COL_FPSVDOC_PERIOD")
				{
					if(iTypeDocs == 2)
						((WebControl)ct.ThisControl).Enabled = true ;
					else
						((WebControl)ct.ThisControl).Enabled = false;
				}
			}
			
			// Runs before the click handler, so settings are saved from the grid as posted.
			if(this.Page.IsPostBack)
			{
				UwgWrapper.SaveGridSettings(this.uwg1, UserID.Current, stCode, "GRID_SETTINGS_EDIT");
			}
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
			this.btPacket.Click += new System.EventHandler(this.btPacket_Click);

		}
		#endregion

		private void  btPacket_Click(object sender, System.EventArgs e)
		{
			// Substituted below, in single quotes, for the [ctable] placeholder.
			string sTable = "#svdoc_account";

			int iTypeDocs = 0;
			// The template is lower-cased before substitution. Placeholders look like [code.text]
			// and [code.value].
			string strSql = SqlCommon.GetSystemObjectPropertyValue(stCode, "SELECT_RECORDS_METHOD_SQL").ToLower();
			foreach( ControlTemplate ct in document.Controls )
			{
				// Controls whose AspType starts with "gc_" are neither substituted nor read for
				// the type mask.
				if(!ct.AspType.StartsWith("gc_"))
				{
					// Dates are converted from D.M.Y to Y-M-D and wrapped in single quotes.
					if(ct.ThisControl is Infragistics.WebUI.WebSchedule.WebDateChooser)
					{
						strSql = strSql.Replace(string.Format("[{0}.text]", ct.ObjCode), 
							"'" + CustomDateTime.ConvertToYMD(ct.Text, CustomDateTime.DF.DMYP) + "'");
						strSql = strSql.Replace(string.Format("[{0}.value]", ct.ObjCode), 
							"'" + CustomDateTime.ConvertToYMD(ct.Value.ToString(), CustomDateTime.DF.DMYP) + "'");
					}
					else
					{
						// These three are inserted unquoted, with an empty text or value becoming
						// "0".
						if(ct.ObjCode.ToUpper() == "COL_FPSVDOC_DOCUMENTS" ||
							ct.ObjCode.ToUpper() == "COL_FPSVDOC_PERIOD" ||
							ct.ObjCode.ToUpper() == "COL_FPSVDOC_ACCOUNT")
						{
							strSql = strSql.Replace(string.Format("[{0}.text]", ct.ObjCode),	(ct.Text == "") ? "0" : ct.Text);
							strSql = strSql.Replace(string.Format("[{0}.value]", ct.ObjCode), (ct.Value.ToString() == "") ? "0" : ct.Value.ToString());
						}
						else
						{
							// Other values have single quotes doubled but no quotes added around
							// them.
							strSql = strSql.Replace(string.Format("[{0}.text]", ct.ObjCode), ct.Text.Replace("'", "''"));
							strSql = strSql.Replace(string.Format("[{0}.value]", ct.ObjCode), ct.Value.ToString().Replace("'", "''"));
						}
					}
					// Builds the type mask: FROM_DOCS = 1 sets bit 1, FROM_TDOCS = 1 sets bit 2.
					// Both set gives 3, only TDOCS gives 2.
					if(ct.ObjCode.ToUpper() == "COL_FPSVDOC_FROM_DOCS")
					{
						iTypeDocs |= int.Parse(ct.Value.ToString());
					}
					if(ct.ObjCode.ToUpper() == "COL_FPSVDOC_FROM_TDOCS")
					{
						iTypeDocs |= 2 * int.Parse(ct.Value.ToString());
					}
				}
			}

			strSql = strSql.Replace("[ctable]", string.Format("'{0}'", sTable));
			strSql = strSql.Replace("[btypedocs]", iTypeDocs.ToString());

            // A null result returns early, so the grid is neither bound nor shown.
            DataTable dt = SqlCommon.ExecuteDataTable(strSql);
			if(dt == null)
				return;
			
			uwg1.DataSource = dt;
			uwg1.DataBind();
			foreach(Infragistics.WebUI.UltraWebGrid.UltraGridColumn ugc in uwg1.Columns)
			{
				SetGridColumnName(ugc);
			}

			// Stored settings are applied only after binding, when the columns exist.
			UwgWrapper.SetGridSettings(uwg1, stCode, "GRID_SETTINGS_EDIT");
			uwg1.Visible = true;
		}

		/// <summary>
		/// Captions a column with the Title of the first control whose FieldData matches the column
		/// key, using Utils.IsStringsEqual. A column with no matching control is hidden.
		/// </summary>
		private void SetGridColumnName(Infragistics.WebUI.UltraWebGrid.UltraGridColumn ugc)
		{
			foreach(ControlTemplate ct in document.Controls)
			{
				if(Utils.IsStringsEqual(ugc.Key, ct.FieldData))
				{
					ugc.Header.Caption = ct.Title;
					return;
				}
			}
			ugc.Hidden = true;
		}
	}
}
