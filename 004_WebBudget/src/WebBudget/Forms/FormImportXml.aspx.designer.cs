namespace WebBudget.Forms {
    
    
    public partial class FormImportXml {
        
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        
        protected global::System.Web.UI.WebControls.RequiredFieldValidator validator;
        
        protected global::System.Web.UI.WebControls.Label lbInfo;
        
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl panelDmdFile;
        
        protected global::System.Web.UI.WebControls.FileUpload fileUpload;
        
        protected global::System.Web.UI.WebControls.Button ButtonOk;
        
        protected global::System.Web.UI.WebControls.Button ButtonCancel;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden pathField;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden otbor;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden documentLink;
        
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden buttGo;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden path;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden mode;

        protected global::System.Web.UI.HtmlControls.HtmlForm formImportXml;
    }
}
