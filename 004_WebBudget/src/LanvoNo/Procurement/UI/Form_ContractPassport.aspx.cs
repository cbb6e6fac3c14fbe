/*
 * Shows a read-only contract passport page. Page_Load reads the contract link from the request on
 * every request and sets the page title. Only on the first GET with a positive link does it call
 * LoadData and then SetLabelsData, in that order, because SetLabelsData reads the m_FullInfoTable
 * that LoadData fills. LoadData runs one query and keeps the first result table. SetLabelsData
 * copies row 0 of that table into the labels, and it splits multi-line columns into public arrays
 * that the markup can index to build table rows.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;
using System.Data.SqlClient;
using LanvoNo.Procurement.Util;
using System.Text.RegularExpressions;

namespace LanvoNo.Procurement.UI
{
  /// <summary>
  /// Форма документа Паспорт Контракта.
  /// </summary>
  public partial class FormContractPassport: Pages.BasicPublicPage, System.Web.SessionState.IRequiresSessionState
  {
    #region === CONSTANTS ==============================
    /// <summary>
    /// Suffix that Page_Load appends after the site prefix in the page title.
    /// </summary>
    private const string csThisPageTitle = "Паспорт Контракта";
    #endregion

    #region == POST AND METHODS ===========================================
    /// <summary>
    /// Holds the whole result set, but only table 0 is ever read.
    /// </summary>
    private DataSet ds;
    /// <summary>
    /// First result table of the query; it stays null when the query returns no tables.
    /// </summary>
    private DataTable m_FullInfoTable;
    /// <summary>
    /// Runs GZW_CONTRACT_INFO_FULL for m_link and keeps its first table in m_FullInfoTable for
    /// SetLabelsData.
    /// </summary>
    private void LoadData()
    {
      SqlParameter pLink = new SqlParameter("@Link", SqlDbType.Int);
      pLink.Value = m_link; ;
      SqlParameter[] parameters = new SqlParameter[] { pLink, };
      // ProcurementUtil turns the procedure name and parameter array into one string, which is run
      // as CommandType.Text, so pLink reaches the server only through sQuere.
      string sQuere = ProcurementUtil.GetQueryFromSqlParameters("GZW_CONTRACT_INFO_FULL", parameters);
      
      try
      {
        // The connection string, the timeout and a start-up SQL all come from the current
        // WebBudget user context.
        ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.Text,
                                       sQuere, 
                                       WebBudget.UserID.Current.CommandTimeout, WebBudget.UserID.ConnStartSQL);
        if(ds.Tables.Count >= 1)
        {
          m_FullInfoTable = ds.Tables[0];
        }
      }
      catch (System.Data.SqlClient.SqlException ex)
      {
        // SQL errors get the procedure, message and line number appended to HelpLink after a <br>,
        // and the same exception object is then rethrown to the caller.
        ex.HelpLink = ex.HelpLink + string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
        throw ex;
      }
      catch (Exception ex)
      {
        // Any other failure gets a generic "error loading the Contract document" note appended to
        // HelpLink before it is rethrown.
        ex.HelpLink = ex.HelpLink + "Ошибка при загрузке документа Контракт";
        throw ex;
      }
    }
    #endregion

    #region === PAGE METHODS ==============================
    /// <summary>
    /// Optional title element; it is set only when the markup declares it.
    /// </summary>
    protected HtmlGenericControl pageTitle;
    /// <summary>
    /// Contract key read from the page parameter; a value of zero or less means no data is loaded.
    /// </summary>
    public int m_link;

    protected void Page_Load(object sender, EventArgs e)
    {
      // Resolved on every request, postbacks included, so m_link is always current for the markup.
      m_link = GetLinkFromPageParameter();

      if (pageTitle != null)
      {
        pageTitle.InnerText = "WEB-Торги-JALNOZO" + " :: " + csThisPageTitle;
      }
      // Data loads only on the first request and only for a positive link; for example, link 0
      // leaves every label with its markup text.
      if (!IsPostBack && m_link > 0)
      {
        LoadData();
        SetLabelsData();
      }
    }
    #endregion

    #region === FILL DATA =================================
    /// <summary>
    /// kbkCode[i], kbkName[i] and kbkSumm[i] come from the same position in three newline-separated
    /// columns, so they line up only when each column has the same number of non-empty lines.
    /// </summary>
    public string[] kbkName;
    public string[] kbkCode;
    public string[] kbkSumm;
    /// <summary>
    /// prodInc, prodName and prodIzm are split by line like the kbk arrays, while prodCount is
    /// built by regex matching instead.
    /// </summary>
    public string[] prodInc;
    public string[] prodName;
    public string[] prodIzm;
    public string[] prodCount;
    protected Label ReportDate;
    protected Label ContractName;
    protected Label ContractSubj;
    protected Label ContractGrbs;
    protected Label ContractCustomer;
    protected Label ContractPerformer;
    protected Label ContractAmount;
    protected Label ContractDateOrder;
    protected Label ContractWayOrdering;
    protected Label ContractFinanseSource;
    protected Label ContractClaimNumber;
    protected Label ContractAvanse;

    /// <summary>
    /// Second section of the passport: the stage report header and the sent, returned and approved
    /// dates for each approval step.
    /// </summary>
    protected Label stageReportDate;
    protected Label stageContractNumber;
    protected Label d_to_cord;
    protected Label d_ret_cord;
    protected Label d_ok_cord;
    protected Label d_to_otv;
    protected Label d_ret_otv;
    protected Label d_ok_otv;
    protected Label d_to_see;
    protected Label d_ret_see;
    protected Label d_ok_see;
    protected Label d_to_fin;
    protected Label d_ret_fin;
    protected Label d_ok_fin;
    protected Label d_to_zak;
    protected Label d_ret_zak;
    protected Label d_ok_zak;

    protected Label proc_begin_date;
    protected Label proc_end_date;

    protected Label zbp_sum;
    protected Label zbp_d_form;
    protected Label zbp_d_vkl;
    protected Label zbp_d_min;
    protected Label zbp_s_min;
    protected Label zbp_d_grbs;
    protected Label zbp_s_grbs;

    protected Label resultsum;
    

    /// <summary>
    /// Copies row 0 into the labels: text columns are used as they are, dates are formatted as
    /// day.month.four-digit-year, and money is formatted with two decimals; DBNull becomes an empty
    /// string.
    /// </summary>
    private void SetLabelsData()
    {
      // With no rows, every label keeps its markup text and every array stays null.
      if (m_FullInfoTable.Rows.Count > 0)
      {
        ReportDate.Text = m_FullInfoTable.Rows[0]["TODAY"] != DBNull.Value ? m_FullInfoTable.Rows[0]["TODAY"].ToString() : "";
        ContractSubj.Text = m_FullInfoTable.Rows[0]["PREDMET"] != DBNull.Value ? m_FullInfoTable.Rows[0]["PREDMET"].ToString() : "";
        ContractName.Text = m_FullInfoTable.Rows[0]["NUMBER"] != DBNull.Value ? m_FullInfoTable.Rows[0]["NUMBER"].ToString() : "";
        ContractGrbs.Text = m_FullInfoTable.Rows[0]["GRBS"] != DBNull.Value ? m_FullInfoTable.Rows[0]["GRBS"].ToString() : "";

        // The INN suffix is added only when the name is present; POST_INN itself is not checked,
        // and DBNull.Value.ToString() gives an empty string, so a missing INN shows as "Name
        // ИНН:".
        ContractPerformer.Text = m_FullInfoTable.Rows[0]["POST_NAME"] != DBNull.Value ? m_FullInfoTable.Rows[0]["POST_NAME"].ToString() + " ИНН:" + m_FullInfoTable.Rows[0]["POST_INN"].ToString() : "";
        ContractWayOrdering.Text = m_FullInfoTable.Rows[0]["RAZMESH"] != DBNull.Value ? m_FullInfoTable.Rows[0]["RAZMESH"].ToString() : "";
        ContractFinanseSource.Text = m_FullInfoTable.Rows[0]["FINANS"] != DBNull.Value ? m_FullInfoTable.Rows[0]["FINANS"].ToString() : "";
        // The cast needs the column to be a datetime type, and ToString("dd.MM.yyyy") gives
        // two-digit day and month with a four-digit year.
        ContractDateOrder.Text = m_FullInfoTable.Rows[0]["DATE_RAZM"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["DATE_RAZM"]).ToString("dd.MM.yyyy");
        ContractCustomer.Text = m_FullInfoTable.Rows[0]["ZAKAZ_NAME"] != DBNull.Value ? m_FullInfoTable.Rows[0]["ZAKAZ_NAME"].ToString() + " ИНН:" + m_FullInfoTable.Rows[0]["ZAKAZ_INN"].ToString() : "";
        ContractClaimNumber.Text = m_FullInfoTable.Rows[0]["pzz_num"] != DBNull.Value ? m_FullInfoTable.Rows[0]["pzz_num"].ToString() : "";
        // f2 rounds to two decimals with no group separator; for example 1234.5 becomes "1234.50",
        // using the current culture's decimal mark.
        ContractAmount.Text = m_FullInfoTable.Rows[0]["CENA"] == DBNull.Value ? "" : ((decimal)m_FullInfoTable.Rows[0]["CENA"]).ToString("f2");
        ContractAvanse.Text = "";

        ContractName.Text = m_FullInfoTable.Rows[0]["NUMBER"] != DBNull.Value ? m_FullInfoTable.Rows[0]["NUMBER"].ToString() : "";

        // The split on '\n' drops empty entries, so "a\n\nb" gives ["a","b"]; DBNull gives a
        // single empty string, so the markup still renders one blank row.
        kbkCode = m_FullInfoTable.Rows[0]["kbk_code"] != DBNull.Value ? m_FullInfoTable.Rows[0]["kbk_code"].ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "" };
        kbkName = m_FullInfoTable.Rows[0]["kbk_name"] != DBNull.Value ? m_FullInfoTable.Rows[0]["kbk_name"].ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "" };
        kbkSumm = m_FullInfoTable.Rows[0]["kbk_sum"] != DBNull.Value ? m_FullInfoTable.Rows[0]["kbk_sum"].ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "" };

        stageReportDate.Text = m_FullInfoTable.Rows[0]["TODAY"] != DBNull.Value ? m_FullInfoTable.Rows[0]["TODAY"].ToString() : "";
        stageContractNumber.Text = m_FullInfoTable.Rows[0]["NUMBER"] != DBNull.Value ? m_FullInfoTable.Rows[0]["NUMBER"].ToString() : "";

        d_to_cord.Text = m_FullInfoTable.Rows[0]["d_to_cord"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_to_cord"]).ToString("dd.MM.yyyy");
        d_ret_cord.Text = m_FullInfoTable.Rows[0]["d_ret_cord"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ret_cord"]).ToString("dd.MM.yyyy");
        d_ok_cord.Text = m_FullInfoTable.Rows[0]["d_ok_cord"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ok_cord"]).ToString("dd.MM.yyyy");
        d_to_otv.Text = m_FullInfoTable.Rows[0]["d_to_otv"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_to_otv"]).ToString("dd.MM.yyyy");
        d_ret_otv.Text = m_FullInfoTable.Rows[0]["d_ret_otv"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ret_otv"]).ToString("dd.MM.yyyy");
        d_ok_otv.Text = m_FullInfoTable.Rows[0]["d_ok_otv"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ok_otv"]).ToString("dd.MM.yyyy");
        d_to_see.Text = m_FullInfoTable.Rows[0]["d_to_see"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_to_see"]).ToString("dd.MM.yyyy");
        d_ret_see.Text = m_FullInfoTable.Rows[0]["d_ret_see"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ret_see"]).ToString("dd.MM.yyyy");
        d_ok_see.Text = m_FullInfoTable.Rows[0]["d_ok_see"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ok_see"]).ToString("dd.MM.yyyy");
        d_to_fin.Text = m_FullInfoTable.Rows[0]["d_to_fin"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_to_fin"]).ToString("dd.MM.yyyy");
        d_ret_fin.Text = m_FullInfoTable.Rows[0]["d_ret_fin"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ret_fin"]).ToString("dd.MM.yyyy");
        d_ok_fin.Text = m_FullInfoTable.Rows[0]["d_ok_fin"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ok_fin"]).ToString("dd.MM.yyyy");
        d_to_zak.Text = m_FullInfoTable.Rows[0]["d_to_zad"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_to_zad"]).ToString("dd.MM.yyyy");
        d_ret_zak.Text = m_FullInfoTable.Rows[0]["d_ret_zad"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ret_zad"]).ToString("dd.MM.yyyy");
        d_ok_zak.Text = m_FullInfoTable.Rows[0]["d_ok_zad"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_ok_zad"]).ToString("dd.MM.yyyy");

        // The procedure start date repeats the approval date already written to d_ok_zak, so this
        // line must stay after the one that fills d_ok_zak.
        proc_begin_date.Text = d_ok_zak.Text;
        proc_end_date.Text = m_FullInfoTable.Rows[0]["d_otrabot"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["d_otrabot"]).ToString("dd.MM.yyyy");

        zbp_d_form.Text = m_FullInfoTable.Rows[0]["zbp_d_form"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["zbp_d_form"]).ToString("dd.MM.yyyy");
        zbp_d_grbs.Text = m_FullInfoTable.Rows[0]["zbp_d_grbs"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["zbp_d_grbs"]).ToString("dd.MM.yyyy");
        zbp_d_min.Text = m_FullInfoTable.Rows[0]["zbp_d_min"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["zbp_d_min"]).ToString("dd.MM.yyyy");
        zbp_d_vkl.Text = m_FullInfoTable.Rows[0]["zbp_d_vkl"] == DBNull.Value ? "" : ((DateTime)m_FullInfoTable.Rows[0]["zbp_d_vkl"]).ToString("dd.MM.yyyy");
        zbp_s_grbs.Text = m_FullInfoTable.Rows[0]["zbp_s_grbs"] == DBNull.Value ? "" : ((decimal)m_FullInfoTable.Rows[0]["zbp_s_grbs"]).ToString("f2");
        zbp_s_min.Text = m_FullInfoTable.Rows[0]["zbp_s_min"] == DBNull.Value ? "" : ((decimal)m_FullInfoTable.Rows[0]["zbp_s_min"]).ToString("f2");
        zbp_sum.Text = m_FullInfoTable.Rows[0]["zbp_sum"] == DBNull.Value ? "" : ((decimal)m_FullInfoTable.Rows[0]["zbp_sum"]).ToString("f2");
        // Absolute difference between zbp_s_min and zbp_s_grbs, with a missing value counted as 0;
        // for example, 100.00 and 250.50 give "150.50".
        resultsum.Text = (Math.Abs(
                                  ((m_FullInfoTable.Rows[0]["zbp_s_min"] != DBNull.Value ? (decimal)m_FullInfoTable.Rows[0]["zbp_s_min"] : 0)
                                - ((m_FullInfoTable.Rows[0]["zbp_s_grbs"] != DBNull.Value ? (decimal)m_FullInfoTable.Rows[0]["zbp_s_grbs"] : 0))))).ToString("f2");

        // DBNull.Value is not null, so a missing value goes through ToString() as an empty string,
        // and Split with RemoveEmptyEntries then yields an empty array rather than one blank
        // entry.
        prodInc = m_FullInfoTable.Rows[0]["prod_inc"] != null ? m_FullInfoTable.Rows[0]["prod_inc"].ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "" };
        prodName = m_FullInfoTable.Rows[0]["prod_name"] != null ? m_FullInfoTable.Rows[0]["prod_name"].ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "" };
        prodIzm = m_FullInfoTable.Rows[0]["prod_izm"] != null ? m_FullInfoTable.Rows[0]["prod_izm"].ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { "" };
        string names = m_FullInfoTable.Rows[0]["prod_count"] != null ? m_FullInfoTable.Rows[0]["prod_count"].ToString() : "";
        // Counts are taken as numbers with a dot and four digits after it, not as lines;
        // "12.5000\n3.2500" gives ["12.5000","3.2500"], "7" alone matches nothing, and "1.23456"
        // gives "1.2345".
        MatchCollection matches = Regex.Matches(names, @"\d+\.\d{4}");
        // Sized to the match count, so prodCount can be shorter than prodName when some count
        // lines do not fit the pattern.
        prodCount = new string[matches.Count];
        int i = 0;
        foreach (Match match in matches)
        {
          if (!String.IsNullOrEmpty(match.Value))
          {
            prodCount[i] = match.Value;
            i++;
          }
        }
      }
    }

    #endregion
  }
}
