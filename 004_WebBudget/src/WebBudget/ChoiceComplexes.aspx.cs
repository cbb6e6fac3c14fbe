/*
 * A page that picks which complexes the user works with and stores the choice as a bit mask in
 * per-user settings. On load it reads the NASTR_SHOW_COMPLEX_CHOICE setting. If the setting starts
 * with "1" and exactly one complex is available, that complex's bit is saved and the setting is
 * switched to "2…" so later loads skip the choice. If it starts with "2", the saved mask is
 * returned in the hidden field "cid". Otherwise it falls through and shows the grid, and the
 * client then calls SaveElecteeMask.
 */
namespace WebBudget
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections.Specialized;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using AjaxPro;
    using Infragistics.WebUI.UltraWebGrid;

    /// <summary>
    /// Summary description for ChoiceComplexes.
    /// </summary>
    public class ChoiceComplexes : System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg;
        protected System.Web.UI.WebControls.CheckBox cbRem;
        protected System.Web.UI.WebControls.Button btOk;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        private DataTable dtComplexes;
        /// <summary>
        /// Stays 0 unless the single-complex branch runs.
        /// </summary>
        private int maska = 0;

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            AjaxPro.Utility.RegisterTypeForAjax(typeof(ChoiceComplexes));

            using (SqlConnection cn = SqlCommon.NewSqlConnection())
            {
                string nastrShow = SqlCommon.ExecuteScalar(cn, "select dbo.get_val('NASTR_SHOW_COMPLEX_CHOICE', 'CASE_VALUE', 0)");
                dtComplexes = ComplexesDataTable(cn);

                // IndexOf(...) == 0 tests that the setting starts with that digit; "1" with more
                // than one complex falls through to the grid.
                if (nastrShow.IndexOf("1") == 0 && dtComplexes.Rows.Count == 1)
                {
                    SaveNastrShow(cn, "2#Да#Нет"); // не спрашивать в следующий раз
                    // The bit for a complex is 1 << id, so id 3 gives 8; C# masks an int shift
                    // count to its low five bits, so id 33 would give 2.
                    maska = 1 << Convert.ToInt32(dtComplexes.Rows[0]["id"]);
                    SaveMaska(cn, maska);

                    RegisterHiddenField("cid", maska.ToString());
                    return;
                }
                else if (nastrShow.IndexOf("2") == 0)
                {
                    // The stored mask string is passed to the client unchanged.
                    RegisterHiddenField("cid", GetMaska(cn)); // выбранные ранее
                    return;
                }

                InitComplexesForShow();
            }
        }

        private void InitComplexesForShow()
        {
            uwg.DisplayLayout.Pager.StyleMode = PagerStyleMode.PrevNext;
            uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
            uwg.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
            uwg.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
            uwg.DisplayLayout.AllowSortingDefault = AllowSorting.Yes;
            uwg.DisplayLayout.ColWidthDefault = new Unit("");
            uwg.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
            uwg.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
            uwg.DisplayLayout.TableLayout = TableLayout.Fixed;
            uwg.DisplayLayout.RowsRange = 100;
            uwg.Browser = BrowserLevel.Xml;
            uwg.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
            uwg.DisplayLayout.AllowColSizingDefault = AllowSizing.Free;
            FontUnit fu = FontUnit.Point(8);
            uwg.Font.Size = fu; uwg.Font.Name = "Verdana";
            uwg.DisplayLayout.FrameStyle.Font.Size = fu; uwg.DisplayLayout.FrameStyle.Font.Name = "Verdana";
            uwg.DisplayLayout.HeaderStyleDefault.Font.Size = fu; uwg.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
            uwg.DisplayLayout.RowStyleDefault.Font.Size = fu; uwg.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";
            // Adds a bool "checked" column, which starts as DBNull, and a per-row "maska" holding
            // each complex's bit, before binding.
            dtComplexes.Columns.Add("checked", typeof(bool));
            dtComplexes.Columns.Add("maska", typeof(int));

            foreach (DataRow dr in dtComplexes.Rows)
            {
                int id = Convert.ToInt32(dr["id"]);
                dr["maska"] = 1 << id;
            }

            uwg.DataSource = dtComplexes;
            uwg.DataBind();

            // Base column names are lower-cased, and only "checked" and "title" stay visible.
            foreach (UltraGridColumn col in uwg.Columns)
            {
                string colname = col.BaseColumnName;
                col.BaseColumnName = colname.ToLower();
                col.Hidden = !Utils.IsStringsEqual(colname, "checked") && !Utils.IsStringsEqual(colname, "title");
            }

            // The checkbox column is made narrow, moved to the first position, and made the only
            // editable one.
            UltraGridColumn col1 = uwg.Columns.FromKey("checked");
            col1.Width = 30;
            col1.Move(0);
            col1.AllowUpdate = AllowUpdate.Yes;
            col1.Header.Caption = "M";

            col1 = uwg.Columns.FromKey("title");
            col1.Header.Caption = "Комплекс";

            btOk.Attributes["onclick"] = "ChoiceComlexes_OK(); return false;";
        }

        private static void SaveNastrShow(SqlConnection cn, string nastrShow)
        {
            SqlCommon.ExecuteNonQuery(cn, String.Format("exec set_val 'NASTR_SHOW_COMPLEX_CHOICE', 'CASE_VALUE', 0, '{0}'", nastrShow));
        }

        private static string GetMaska(SqlConnection cn)
        {
            string maska = SqlCommon.ExecuteScalar(cn, "select dbo.get_val('NASTR_USER_COMPLEX_MASK', 'int_value', 0)");
            return maska;
        }

        /// <summary>
        /// Public and static so that both Page_Load and the AJAX method SaveElecteeMask can write
        /// the mask over a connection they pass in.
        /// </summary>
        public static void SaveMaska(SqlConnection cn, int maska)
        {
            SqlCommon.ExecuteNonQuery(cn, String.Format("execute [dbo].[set_val] @cObj='NASTR_USER_COMPLEX_MASK',@cProp='INT_VALUE',@nUsers=0,@value = '{0}'", maska));
        }

        private static DataTable ComplexesDataTable(SqlConnection cn)
        {
            // Single quotes in the database name are doubled, and prefixing "" turns a null name
            // into an empty string.
            string sql = String.Format("execute master..[xp_logincomplex] '{0}', 'web', 0",
                ("" + WebBudget.UserID.Current.DataBase).Replace("'", "''"));
            return WebBudget.SqlCommon.ExecuteDataTable(cn, sql, new StringCollection[] { });
        }

        /// <summary>
        /// Static, so it opens its own connection; it saves the mask first and then switches the
        /// setting so the choice is not offered again.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static void SaveElecteeMask(int maska)
        {
            using (SqlConnection cn = SqlCommon.NewSqlConnection())
            {
                SaveMaska(cn, maska);
                SaveNastrShow(cn, "2#Да#Нет"); // не спрашивать в следующий раз
            }
        }
    }
}
