/*
 * Defines a serializable ControlTemplate subclass that adds no behavior of its own.
 */
using System;
using System.Data;
using System.Web;
using Microsoft.ApplicationBlocks.Data;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using AjaxPro;
using log4net;

namespace WebBudget
{
    [Serializable]
    public class WMaskEdit: ControlTemplate
    {
        /// <summary>
        /// Passes the row straight to the base constructor, so all setup from it happens there.
        /// </summary>
        public WMaskEdit(DataRow dataRow) : base(dataRow)
        { }
     }
}
