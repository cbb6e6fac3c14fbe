/*
 * Edits one setting named by Session["stObject"]. Page_Load fetches the setting's type, value and
 * caption through WEB_GET_NASTR_TYPE and builds matching inputs through ControlWrap. It also
 * builds a save button whose handler re-encodes the inputs in the same format and stores them via
 * SET_VAL. For list types, the stored value is a number followed by the option captions, all
 * separated by '#'. Inputs and the button are rebuilt on every request so the click handler can
 * read posted state, and cDataType set in Page_Load tells the handler how to encode.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Microsoft.ApplicationBlocks.Data;
using WebBudget;

namespace WebBudget
{
   public class EditSettings : System.Web.UI.Page
   {
      protected System.Web.UI.HtmlControls.HtmlForm Form1;
      private String cDataType;

      #region Web Form Designer generated code

      protected new System.Web.Profile.DefaultProfile Profile
      {
         get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
      }

      protected new ASP.global_asax ApplicationInstance
      {
         get { return (ASP.global_asax)Context.ApplicationInstance; }
      }
      #endregion

      /// <summary>
      /// pos counts from 1 at the lowest bit; for N = 5 (binary 101), positions 1 and 3 are true
      /// and 2 is false.
      /// </summary>
      static bool bittest(int N, int pos)
      {

         return ((N >> (pos - 1)) & 1) == 1;
      }

      protected void Page_Load(object sender, System.EventArgs e)
      {
         this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
         // An empty object name renders nothing, including no save button.
         String cnStr = Session["stObject"].ToString();
         if(cnStr.Length == 0)
            return;
         String cs = Session["connectionString"].ToString();
         SqlConnection cn = new SqlConnection(cs);
         cn.Open();
         // UserID.ConnStartSQL runs on the new connection before any other command.
         SqlHelper.ExecuteNonQuery(cn, CommandType.Text, UserID.ConnStartSQL, UserID.CmdTimeout);
         SqlDataAdapter da = new SqlDataAdapter("WEB_GET_NASTR_TYPE", cn);
         da.SelectCommand.CommandType = CommandType.StoredProcedure;
         da.SelectCommand.Parameters.Add("@cObj", SqlDbType.VarChar, 100);
         da.SelectCommand.Parameters["@cObj"].Value = cnStr;

         // Only the first returned row is read.
         SqlDataReader reader = da.SelectCommand.ExecuteReader();
         reader.Read();
         cDataType = reader["DATA_TYPE"].ToString();
         String Stri = reader["cVALUE"].ToString();
         String StrName = reader["NASTR_N"].ToString();


         Control WebForm1 = FindControl("Form1");
         // InitControlWrap is called before any CreateControl; the caption label and a line break
         // come first.
         ControlWrap.InitControlWrap();
         ControlWrap.CreateControl(WebForm1, "label", "Width=2000; Text=" + StrName);
         ControlWrap.CreateControl(WebForm1, "label", "Text=<br>");
         if(cDataType == "CASE_VALUE")
         {
            string[] stype1;
            int ntype1 = 0;
            // For "2#A#B#C", radios A, B and C are created and the second one is checked. On a
            // postback the posted choice stands instead.
            stype1 = Stri.Split('#');
            ntype1 = Convert.ToInt16(stype1[0]);
            int ntp1 = stype1.Length;
            for(int i = 1; i < ntp1; i++)
            {
               Control field = (Control)ControlWrap.CreateControl(WebForm1, "radiobutton", "Text=" + stype1[i] + "; Width=200; GroupName = Nastr");
               if(i == ntype1 && !this.IsPostBack)
               {
                  ((RadioButton)field).Checked = true;
               }
               ControlWrap.CreateControl(WebForm1, "label", "Text=<br>");
            }
         }
         if(cDataType == "BIT_VALUE")
         {
            // The yes/no radios have the fixed IDs c1 and c2 and share group Nastr; the value "1"
            // checks yes and "0" checks no.
            Control field = (Control)ControlWrap.CreateControl(WebForm1, "radiobutton", "ID = c1; Text=Да; Width=200; GroupName = Nastr");
            if(Stri == "1" && !this.IsPostBack)
            {
               ((RadioButton)field).Checked = true;
            }
            ControlWrap.CreateControl(WebForm1, "label", "Text=<br>");
            field = (Control)ControlWrap.CreateControl(WebForm1, "radiobutton", "ID = c2; Text=Нет; Width=200; GroupName = Nastr");
            if(Stri == "0" && !this.IsPostBack)
            {
               ((RadioButton)field).Checked = true;
            }
            ControlWrap.CreateControl(WebForm1, "label", "Text=<br>");
         }
         if(cDataType == "MCASE_VALUE")
         {
            string[] stype1;
            int ntype1 = 0;
            stype1 = Stri.Split('#');
            // The leading number is a bitmask, and option i tests bit ntp1 - i, so the first
            // option is the highest bit. For "5#A#B#C", ntp1 = 4, so A (bit 3) and C (bit 1) are
            // checked and B (bit 2) is not.
            ntype1 = (Convert.ToInt16(stype1[0]));
            int ntp1 = stype1.Length;
            for(int i = 1; i < ntp1; i++)
            {
               Control field = (Control)ControlWrap.CreateControl(WebForm1, "checkbox", "Text=" + stype1[i] + "; Width=200; GroupName = Nastr");
               if(bittest(ntype1, ntp1 - i) && !this.IsPostBack)
               {
                  ((CheckBox)field).Checked = true;
               }
               ControlWrap.CreateControl(WebForm1, "label", "Text=<br>");
            }
         }
         if(cDataType == "CHAR_VALUE" || cDataType == "NUMERIC_VALUE" || cDataType == "INT_VALUE")
         {
            // Text, numeric and integer settings share one textbox holding the raw value, with no
            // format check here.
            Control field = (Control)ControlWrap.CreateControl(WebForm1, "textbox", "Width=200");
            if(!this.IsPostBack)
            {
               ((TextBox)field).Text = Stri;
            }
         }

         // The button and its Click wiring are recreated on each load so that ASP.NET can raise
         // the click on postback.
         Control bt = (Control)ControlWrap.CreateControl(WebForm1, "Button", "Width=100; Text=Сохранить");
         ((Button)bt).Click += new System.EventHandler(this.WebForm1_Click);
         cn.Close();
      }

      #region Web Form Designer generated code
      override protected void OnInit(EventArgs e)
      {
         //
         // CODEGEN: Данный вызов является обязательным для конструктора веб-форм ASP.NET.
         //
         InitializeComponent();
         base.OnInit(e);
      }

      /// <summary>
      /// Требуемый метод для поддержки конструктора — не изменяйте
      /// содержимое этого метода с помощью редактора кода.
      /// </summary>
      private void InitializeComponent()
      {

      }
      #endregion
      private void WebForm1_Click(object sender, System.EventArgs e)
      {
         bool chk;
         string valStr1 = "";
         int valInt1 = 0;
         bool caseFound = false;
         string valStr = "";
         // Walks Form1's direct children in creation order, which matches the caption order, and
         // matches controls by their lowercase type name.
         foreach(Control co in FindControl("Form1").Controls)
         {

            // For BIT_VALUE only the first radio (Да) is examined. Unchecked gives "0", checked
            // gives "1", and valStr1 is cleared so no captions are appended.
            if(co.GetType().Name.ToLower() == "radiobutton" && cDataType == "BIT_VALUE")
            {
               valStr1 = ((RadioButton)co).Text;
               chk = ((RadioButton)co).Checked;
               String tm = chk.ToString();
               if(tm == "False" && valStr1 == "Да")
               {
                  valStr = "0";
               }
               else
               {
                  valStr = "1";
               }
               valStr1 = "";
               break;
            }
            // valStr1 collects every caption. valInt1 counts radios up to and including the first
            // checked one, giving its 1-based index. With B checked among A, B and C, this yields
            // 2 and "#A#B#C". The CheckBox cast works because RadioButton derives from CheckBox.
            if(co.GetType().Name.ToLower() == "radiobutton" && cDataType == "CASE_VALUE")
            {
               valStr1 = valStr1 + "#" + ((RadioButton)co).Text;

               if(((CheckBox)co).Checked == false)
               {
                  if(!caseFound) valInt1++;
                  continue;
               }
               else
               {
                  if(!caseFound) valInt1++;
                  caseFound = true;
                  continue;
               }
            }
            // Each box shifts the mask left and adds its state, so the first box becomes the
            // highest bit. With A checked, B clear and C checked, the mask goes 1, 2, 5 and the
            // result is "5#A#B#C", matching the decoding in Page_Load.
            if(co.GetType().Name.ToLower() == "checkbox")
            {
               valStr1 = valStr1 + "#" + ((CheckBox)co).Text;
               valInt1 = valInt1 * 2 + Convert.ToInt16(((CheckBox)co).Checked);
            }


            // The textbox holds the whole value, so the loop stops here.
            if(co.GetType().Name.ToLower() == "textbox")
            {
               valStr = ((TextBox)co).Text;
               break;
            }


         }
         // The MCASE_VALUE test keeps an all-clear mask as "0". For BIT_VALUE and the text types
         // valInt1 stays 0, so valStr keeps what the loop set.
         if(valInt1 > 0 || cDataType == "MCASE_VALUE")
         {
            valStr = valInt1.ToString();
         }
         valStr += valStr1;

         // The object name is read again from the session, and an empty name skips saving.
         String cnStr = Session["stObject"].ToString();
         if(cnStr.Length == 0)
            return;
         String cs = Session["connectionString"].ToString();

         SqlConnection cn = new SqlConnection(cs);
         cn.Open();
         SqlHelper.ExecuteNonQuery(cn, CommandType.Text, UserID.ConnStartSQL, UserID.CmdTimeout);
         // user_id(suser_sname()) resolves the current database user inside the batch; the object,
         // type and value go in as parameters.
         String Commnd = "declare @nUser int select @nUser= user_id(suser_sname()) EXECUTE SET_VAL @cObj,@cType,@nUser,@cValue";
         SqlCommand cmd = new SqlCommand(Commnd, cn);
         cmd.Parameters.AddWithValue("@cObj", cnStr);
         cmd.Parameters.AddWithValue("@cType", cDataType);
         cmd.Parameters.AddWithValue("@cValue", valStr);
         cmd.ExecuteNonQuery();
         cn.Close();
         // After the save the browser is sent to Navigator.aspx.
         Response.Redirect("Navigator.aspx");
      }
   }
}
