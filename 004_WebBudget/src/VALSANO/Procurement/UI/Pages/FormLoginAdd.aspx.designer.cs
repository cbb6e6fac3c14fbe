namespace VALSANO.Procurement.UI.Pages {
    
    
    public partial class FormLoginAdd {
        
        protected global::System.Web.UI.WebControls.TextBox textDesiredLogin;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hihLogin;
        
        protected global::System.Web.UI.WebControls.TextBox textPassword;
        
        protected global::System.Web.UI.WebControls.TextBox textPasswordConfirm;
        
        protected global::System.Web.UI.WebControls.Panel panelLogin;
        
        protected global::System.Web.UI.WebControls.DropDownList slBuyer;
        
        protected global::System.Web.UI.HtmlControls.HtmlTableRow divBuyer;
        
        protected global::System.Web.UI.WebControls.DropDownList slBuyerPodv;
        
        protected global::System.Web.UI.HtmlControls.HtmlTableRow divBuyerPodv;
        
        protected global::System.Web.UI.WebControls.TextBox userfio;
        
        protected global::System.Web.UI.WebControls.TextBox dolzh;
        
        protected global::System.Web.UI.WebControls.TextBox phone;
        
        protected global::System.Web.UI.WebControls.TextBox email;
        
        protected global::System.Web.UI.WebControls.Panel panelLegalAdress;
        
        protected global::System.Web.UI.WebControls.Button ButtonSave;
        
        protected global::System.Web.UI.WebControls.Panel panelForm;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ddl2link;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ddl3link;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ddl4link;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm UserRegisterForm;
    }
}
