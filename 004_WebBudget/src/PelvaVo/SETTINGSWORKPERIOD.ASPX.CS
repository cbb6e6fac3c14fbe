namespace PelvaVo
{
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System;
    using WebBudget;

    public class SettingsWorkPeriod : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected System.Web.UI.WebControls.CheckBox cbxAutoWork;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.CheckBox cbxAllPeriods;
        protected Infragistics.WebUI.WebDataInput.WebNumericEdit wneYear;
        protected System.Web.UI.WebControls.Button btnUp;
        protected System.Web.UI.WebControls.DropDownList ddlPrd;
        protected System.Web.UI.WebControls.Button btnDown;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.TextBox docsInDocList;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.TextBox docsInDictionary;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.TextBox docsInEditReport;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.TextBox rowHeightInEditReport;
        protected System.Web.UI.WebControls.CheckBox nstNumberingRow;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnClose;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile) base.Context.Profile;
            }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax) this.Context.ApplicationInstance;
            }
        }

        public Page CurrentPage
        {
            get { return HttpContext.Current.Handler as Page; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            this.btnUp.Attributes["onclick"] = "MovePrdUp(); return false;";
            this.btnDown.Attributes["onclick"] = "MovePrdDown(); return false;";
            this.btnClose.Attributes["onclick"] = "window.close(); return false";

            this.docsInDocList.Attributes["onchange"] = "return TestValueDiP(0)";
            this.docsInDictionary.Attributes["onchange"] = "return TestValueDiP(1)";
            this.docsInEditReport.Attributes["onchange"] = "return TestValueDiP(2)";
            this.rowHeightInEditReport.Attributes["onchange"] = "return TestValueDiP(3)";

            if (!this.IsPostBack)
            {
                this.LoadSettingsData();
            }
        }

        private void LoadSettingsData()
        {
            UserID oUserID = UserID.Current;
            this.docsInDocList.Text = oUserID.CountGridRowsInSaveParcel.ToString();
            this.docsInDictionary.Text = oUserID.CountGridRowsInSaveParcel.ToString();
            this.docsInEditReport.Text = oUserID.CountGridRowsInSaveParcel.ToString();
            this.rowHeightInEditReport.Text = oUserID.CountGridRowsInSaveParcel.ToString();
            this.nstNumberingRow.Checked = true;

            int intYear = 2007;
            int intPeriod = 1;
            bool blnAllPeriods = true;

            try
            {
                string query = @"declare @iYear int, @iPeriod int, @bAllPeriod bit
exec RN_GET_VIEW_PERIOD @iYear output , @iPeriod output , @bAllPeriod  output
select @iYear, @iPeriod, @bAllPeriod ";

                DataSetInfo result = SQLCommon.ExecuteDataSetByDataReader(query);
                if (result == null){ throw new Exception("Сервер не вернул данные."); } 
                if (result.Data == null) { throw new Exception("Сервер не вернул данные.");} 
                if (result.Data.Tables.Count == 0) { throw new Exception("Сервер не вернул данные."); } 
                if (result.Data.Tables[0].Rows.Count == 0) { throw new Exception("Сервер не вернул данные."); } 

                intYear = Convert.ToInt32(result.Data.Tables[0].Rows[0][0].ToString().Trim());
                intPeriod = Convert.ToInt32(result.Data.Tables[0].Rows[0][1].ToString().Trim());
                blnAllPeriods = Convert.ToBoolean(result.Data.Tables[0].Rows[0][2].ToString().Trim());

                this.wneYear.Value = intYear;
                this.ddlPrd.SelectedIndex = intPeriod;
                this.cbxAllPeriods.Checked = blnAllPeriods;
            }
            catch (Exception)
            {
                this.wneYear.Value = intYear;
                this.ddlPrd.SelectedIndex = intPeriod;
                this.cbxAllPeriods.Checked = blnAllPeriods;
            }
        }

        protected override object LoadPageStateFromPersistenceMedium()
        {
            object viewState = Session["SettingsWorkPeriodState"];
            return viewState;
        }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session.Add("SettingsWorkPeriodState", viewState);
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {

        }
        #endregion

        protected void btnSave_Click(object sender, EventArgs e)
        {
            string query = string.Format("RN_SET_VIEW_PERIOD @iYear={0},@iPeriod={1},@bAllPeriod={2}", Convert.ToInt32(this.wneYear.Value), this.ddlPrd .SelectedIndex, this.cbxAllPeriods.Checked ? 1 : 0);
            SQLCommon.ExecuteNonQuery(query);
            this.CurrentPage.RegisterArrayDeclaration("closeWindow", "");
        }
    }
}
