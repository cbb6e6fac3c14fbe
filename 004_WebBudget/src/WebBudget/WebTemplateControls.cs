/*
 * Declares three serializable control template types that add nothing of their own. Each passes
 * its DataRow straight to the ControlTemplate base constructor, so any behavior comes from
 * ControlTemplate.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace WebBudget
{
    [Serializable()]
    public class WRelControl : ControlTemplate
    {
        public WRelControl(DataRow dataRow) : base(dataRow) {}
    }

    [Serializable()]
    public class WPanel : ControlTemplate
    {
        public WPanel(DataRow dataRow): base(dataRow) {}
    }

    [Serializable()]
    public class WLineHR : ControlTemplate
    {
        public WLineHR(DataRow dataRow) : base(dataRow) {}
    }        
}
