namespace WebBudget {
    
    
    public partial class FormInfoPortal {
        
        protected global::System.Web.UI.ScriptManager myScriptManager;
        
        protected global::System.Web.UI.WebControls.ImageButton ibShowDocuments;
        
        protected global::System.Web.UI.WebControls.ImageButton ibNavigator;
        
        protected global::System.Web.UI.WebControls.ImageButton ibNastr;
        
        protected global::System.Web.UI.WebControls.ImageButton ibMessage;
        
        protected global::System.Web.UI.WebControls.ImageButton ibExit;
        
        protected global::System.Web.UI.WebControls.Label lbUserInfo;
        
        protected global::System.Web.UI.WebControls.Label lbDate;
        
        protected global::System.Web.UI.WebControls.Label lbBlockNewsName;
        
        protected global::System.Web.UI.WebControls.ImageButton refreshNews;
        
        protected global::System.Web.UI.WebControls.ImageButton settingsNews;
        
        protected global::System.Web.UI.WebControls.Panel pnGridNews;
        
        protected global::System.Web.UI.UpdatePanel blockNews;
        
        protected global::System.Web.UI.WebControls.Panel pnNews;
        
        protected global::System.Web.UI.WebControls.Label lbBlockAccsName;
        
        protected global::System.Web.UI.WebControls.ImageButton refreshAccs;
        
        protected global::System.Web.UI.WebControls.ImageButton settingsAccs;
        
        protected global::System.Web.UI.WebControls.Panel pnGridAccs;
        
        protected global::System.Web.UI.UpdatePanel blockAccs;
        
        protected global::System.Web.UI.WebControls.Panel pnAccs;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
