/*
 * Creates ASP.NET Web controls at runtime from a type keyword and an attribute string.
 * InitControlWrap fills a static table that maps lowercase keywords to control types, and it must
 * run before CreateControl. CreateControl creates the instance, sets its properties through
 * reflection in SetAttrs, and adds it to the parent control.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
    /// <summary>
    /// Класс для создания контролов на серверной стороне
    /// </summary>
    [Serializable]
    public abstract  class ControlWrap
    {
        /// <summary>
        /// Shared by all callers and null until InitControlWrap fills it.
        /// </summary>
        private static Hashtable htControls;
        public static void InitControlWrap() 
        {
            htControls = new Hashtable();
            htControls = new Hashtable();
            htControls.Add("textbox", typeof(TextBox));
            htControls.Add("checkbox", typeof(CheckBox));
            htControls.Add("radiobutton", typeof(RadioButton));
            htControls.Add("dropdownlist", typeof(DropDownList));
            htControls.Add("button", typeof(Button));
            htControls.Add("label", typeof(Label));
        }
        private static void SetAttrs(Control obControl, string stAttr)
        {
            //Проверка атрибутов
            if (stAttr.Trim() == "") return;
            StringCollection clcAttr = new StringCollection();
            // Input is in the form Name=Value;Name=Value. For example, Width="100px"; Text=Hi
            // gives Width=100px and Text=Hi.
            foreach (String strKV in stAttr.Split(";".ToCharArray()))
            {
                String[] strDAT=strKV.Split("=".ToCharArray());
                // Segments without "=" are ignored. In a=b=c only a and b are used.
                if (strDAT.Length < 2) continue;
                strDAT[0] = strDAT[0].Trim().Replace("\"", "");
                strDAT[1] = strDAT[1].Trim().Replace("\"", "");
                clcAttr.Add(strDAT[0]);
                clcAttr.Add(strDAT[1]);
            }
            // Names and values are stored flat, one after the other, so the loop steps by two. A
            // missing or read-only property is skipped.
            for (int intI = 0; intI < clcAttr.Count; intI += 2)
            {
                PropertyInfo obProperty = obControl.GetType().GetProperty(clcAttr[intI]);
                if (obProperty != null)
                {
                    if (obProperty.CanWrite == true)
                    {
                        Type spType = obProperty.PropertyType;
                        // Only the MultiLine value is handled for TextBoxMode. Property types not
                        // listed below are left unchanged.
                        if (spType.Name == "TextBoxMode" && clcAttr[intI + 1] == "MultiLine") obProperty.SetValue(obControl, TextBoxMode.MultiLine, null);
                        // Unit parses strings such as 100px or 50%.
                        if (spType == typeof(Unit)) obProperty.SetValue(obControl, new Unit(clcAttr[intI + 1]), null);
                        if (spType == typeof(Color)) obProperty.SetValue(obControl, Color.FromName(clcAttr[intI + 1]), null);
                        if (spType == typeof(int)) obProperty.SetValue(obControl, Convert.ToInt32(clcAttr[intI + 1]), null);
                        if (spType == typeof(Int16)) obProperty.SetValue(obControl, Convert.ToInt16(clcAttr[intI + 1]), null);
                        if (spType == typeof(string)) obProperty.SetValue(obControl, clcAttr[intI + 1], null);
                        if (spType == typeof(bool)) obProperty.SetValue(obControl, Convert.ToBoolean(clcAttr[intI + 1]), null);
                    }
                }
            }
        }

        public static object CreateControl(Control ctrl, string stControlType, string stAttr)
        {
            // The keyword is matched case-insensitively through ToLower. An unknown keyword
            // returns null and adds nothing.
            object obDataType = htControls[stControlType.ToLower()];
            if (obDataType == null) return null;
            object obControl = Activator.CreateInstance((Type)obDataType, null);
            // Attributes are applied before the control joins the parent's Controls collection.
            SetAttrs((Control)obControl, stAttr);
            ctrl.Controls.Add((Control)obControl);
            return obControl;
        }
        public static object GetValue()
        {
            return new object();
        }
        public static object SetValue(String stControlType, object Value)
        { 
            return new object();
        }
    }
}
