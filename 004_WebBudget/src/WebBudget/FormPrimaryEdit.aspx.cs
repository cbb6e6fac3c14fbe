/*
 * Edits and saves a primary document whose type, link and session key arrive in the query string.
 * Page_Load builds an IForm document, draws its controls into pnContainer on every request, fills
 * them only on the first one and caches the document under the rn key. View state is kept in
 * Session under that key instead of the page. The hidden save button posts back to btSaveD_Click,
 * which copies control contents into the document data and runs SAVE_DOC. It then either redirects
 * to signing or replaces the page with a message.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using Infragistics.WebUI.WebDataInput;
using ASP;
using System.Data;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;



#endregion

namespace WebBudget
{
	public partial class FormPrimaryEdit : System.Web.UI.Page
	{
	    private IForm m_document;
		private string m_randomNumber;
	    private string m_documentLink;
        private string m_requestLink;
	    private string m_documentCode;
	    private string m_width;
		private string m_height;

		/// <summary>
		/// View state is read from Session under "documentViewStateP" plus rn. Every postback must
		/// carry the same rn as the request that saved it, or no state is found.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
        {

            return Session["documentViewStateP" + Request.QueryString["rn"]];
        }

        protected override void SavePageStateToPersistenceMedium(Object viewState)
        {

            Session["documentViewStateP" + Request.QueryString["rn"]] = viewState;
        }

		protected void Page_Load(object sender, System.EventArgs e)
		{
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            GetRequestParams();

			m_document = new Document(m_documentCode, m_documentLink, null, m_randomNumber);
			m_document.Controls.FormHeight = m_height;
			m_document.Controls.FormWidth = m_width;
			// Controls are drawn on every request, so their posted values and the hidden button's
			// events are available on postbacks. Fill runs only on the first request.
			m_document.Draw(pnContainer);
            if (!Page.IsPostBack)
            {
                m_document.Fill();
                
            }


			InitWebForm();

            // The document and a copy of its values are cached under keys ending in rn, so each
            // editing session keeps its own entries.
            WBCache.Set(m_document, "document" + m_randomNumber);
            WBCache.Set(m_document.Data.Values.Copy(), "documentcopyds" + m_randomNumber);
		}

		private void InitWebForm()
		{
		    ClientScript.RegisterHiddenField("m_documentCode", m_documentCode);
            ClientScript.RegisterHiddenField("m_randomNumber", m_randomNumber);
            // A link of "0" is sent to the client as "-1".
            ClientScript.RegisterHiddenField("m_documentLink", m_documentLink == "0" ? "-1" : m_documentLink);
			ClientScript.RegisterHiddenField("m_RealServerAddress", PathProvider.Current.RealServerAddress);
            // The hidden button is recreated on every request so ASP.NET can raise its Click event
            // on postback.
            Button bt = new Button(); 
            bt.ID = "btSaveD";
            bt.Style["visibility"] = "hidden";
            bt.Click += new EventHandler(btSaveD_Click);
			pnContainer.Controls.Add(bt);
            
    	    ClientScript.RegisterHiddenField("ObjFieldDatas", Document.ControlIDs(m_document.Controls)); 

            ToolBar.SetToolBar(uwt, m_documentCode, ToolBar.MODE.EDIT);
			pageTitle.Text = "[" + m_document.Schema.Properties.Name + "] - Редактирование"; 


		}

		private void GetRequestParams()
		{
			m_documentCode = Request.QueryString["dt"];
			m_documentLink = Request.QueryString["dl"];
            m_requestLink = Request.QueryString["requestlink"];
			m_randomNumber = Request.QueryString["rn"];
			// Width and height default to "850" and "580" when the parameters are absent or empty.
			m_width = Utils.IsStringEmpty(Request.QueryString["w"])?"850": Request.QueryString["w"];
			m_height = Utils.IsStringEmpty(Request.QueryString["h"])?"580": Request.QueryString["h"];			
		}

        protected void btSaveD_Click(object sender, System.EventArgs e)
        {
            string fileDataSing = null;
            int rows = 0;
            // subscribeYes - признак, что документ подписывать надо
            bool subscribeYes = UserID.Current.SignPrimaryImageOnSave;
            string RemNote = "Первичный документ сохранен";

            try
            {
                // Every control writes its content into m_document.Data. File choosers first get
                // their stored path and file name from the data, and their value is kept for
                // signing when SignPrimaryImageOnSave is on.
                foreach (ControlTemplate ct in m_document.Controls)
                {
                    if (ct is WFileChooser)
                    {
                        (ct as WFileChooser).OldPath = m_document.Data.GetValue(ct.FieldKey, ct.Alias);
                        (ct as WFileChooser).OldFileName = m_document.Data.GetValue(ct.FieldData, ct.Alias);
                        if (subscribeYes)
                        {
                            fileDataSing = (ct as WFileChooser).Value.ToString();
                        }
                    }

                    ControlContent cc = ct.GetContent();
                    m_document.Data.SetContent(cc, ct);
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("Ошибка заполнения датасет первички [{0}]", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }

            // выполнение скриптов в строке подключения пользователя
            System.Collections.Specialized.StringCollection cr = m_document.Data.SQLScriptsCreate;
            System.Collections.Specialized.StringCollection ins = m_document.Data.SQLScriptsInsert;
            using (SqlConnection cn = new SqlConnection(UserID.ConnString))
            {
                try
                {
                    // созание переменной с привязкой выделенного реестра по запросу
                    System.Collections.Specialized.StringCollection reqDocDoc = new System.Collections.Specialized.StringCollection();
                    reqDocDoc.Add("create table #docsdocs(link int)");
                    int requestLink;
                    // A requestlink that is not a whole number is stored as null, e.g. "abc" gives
                    // "insert into #docsdocs values(null)".
                    reqDocDoc.Add(string.Format("insert into #docsdocs values({0})", int.TryParse(m_requestLink, out requestLink) ? requestLink.ToString() : "null"));


                    if (subscribeYes)
                    {
                        DataSet result = SqlCommon.ExecuteDataSet(string.Format("exec SAVE_DOC @cObjCode='{0}'", m_document.Schema.Properties.Code), reqDocDoc, cr, ins);
                        try
                        {
                            // The saved link is read from the first row. If it is missing or not
                            // an int, saving still counts as done, but signing is skipped and the
                            // message says so.
                            rows = (int)result.Tables[0].Rows[0]["link"];
                        }
                        catch (Exception)
                        {
                            subscribeYes = false;
                            RemNote = string.Format("{0}, но не подписан. Обратитесь к администратору сети.", RemNote);
                        }
                    }
                    else
                    {
                        SqlCommon.ExecuteDataSet(string.Format("exec SAVE_DOC @cObjCode='{0}'", m_document.Schema.Properties.Code), reqDocDoc, cr, ins);
                    }
                }
                catch (SqlException exSql)
                {
                    cn.Close();
                    string msg = string.Format("Ошибка сохранения первичного документа на SQL-сервере [{0}]", exSql);
                    Logger.Error(msg);
                    throw new Exception(msg);
                }
                catch (Exception ex)
                {
                    cn.Close();
                    string msg = string.Format("Ошибка сохранения первичного документа на сервере [{0}]", ex);
                    Logger.Error(msg);
                    throw new Exception(msg);
                }
                if (subscribeYes)
                {
                    Guid guid = Guid.NewGuid();
                    string dataSessionId = guid.ToString();


                    Dictionary<int, string> value = new Dictionary<int, string>();
                    value.Add(rows, fileDataSing);
                    WBCache.Set(value, dataSessionId);

                    // The link-to-file pair is cached under a new GUID, which is passed to
                    // FormSign.aspx as dataSessionId along with the object code and the link.
                    Response.Redirect(string.Format("FormSign.aspx?mode={0}&objcode={1}&links={2}&dataSessionId={3}", "SIGN", m_document.Schema.Properties.Code, rows, dataSessionId));
                }
                else
                {
                    // Without signing, every top-level control is hidden and a centred label with
                    // RemNote is shown instead.
                    foreach (Control c in Page.Controls)
                    {
                        c.Visible = false;
                    }
                    Label l = new Label();
                    l.Text = string.Format("<table width=100% height=100%><tr><td valign=middle align=center>{0}</td></tr></table>", RemNote);
                    Page.Controls.Add(l);
                }
            }
        }


    }
}
