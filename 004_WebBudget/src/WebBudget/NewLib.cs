/*
 * Print helpers that spell out numbers and dates through TemplateFunctions and maintain
 * object_var_records rows. They also build a report settings table, which CalcTemplName uses to
 * choose an Excel template. getRepNastr merges the caller's values with the defaults from
 * m_get_print_nastr, and replParam substitutes those settings into text. Numeric SQL arguments
 * pass through SqlNumber before being formatted into statements.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.Core.Functions;
using Allabex.Core.Repmaker;


namespace WebBudget
{
  public class NewLib
  {

    public static string summaprop1(double summa1, bool nm_propis, bool nm_padeg, bool nm_equ)
    {
      return Allabex.Core.Functions.TemplateFunctions.ЧИСЛОПРОП(summa1, nm_propis,
          nm_padeg, nm_equ);
    }

    /// <summary>
    /// Maps the flags to a ДАТАПРОП mode: both false gives 2, long year alone gives 4, and
    /// dt_m_word true gives 0 whatever dt_long_year is.
    /// </summary>
    public static string dateprop1(DateTime dat, bool dt_long_year, bool dt_m_word)
    {
      int mode = 0;
      if (!dt_long_year && !dt_m_word) mode = 2;
      if (dt_long_year && !dt_m_word) mode = 4;

      return Allabex.Core.Functions.TemplateFunctions.ДАТАПРОП(dat, mode);
    }

    public static void clearOVR(string link)
    {
      SqlCommon.ExecuteNonQuery(string.Format("delete from object_var_records where link_up={0}", SqlNumber(link)));
    }

    public static void addOVR(string link, string rec)
    {
      SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_records (LINK_UP,RECORD) values ({0},{1})", SqlNumber(link), SqlNumber(rec)));
    }

    /// <summary>
    /// Parses the text as a 64-bit integer and prints it back, so only integer text reaches the
    /// SQL, e.g. " 42 " becomes "42". Non-numeric text throws FormatException and out-of-range text
    /// throws OverflowException.
    /// </summary>
    private static string SqlNumber(string value)
    {
      return long.Parse(value.Trim(), System.Globalization.CultureInfo.InvariantCulture)
        .ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Quotes the value as an N string literal with single quotes doubled, e.g. O'Neil becomes
    /// N'O''Neil'; null becomes N''.
    /// </summary>
    private static string SqlString(string value)
    {
      return "N'" + (value ?? "").Replace("'", "''") + "'";
    }

    /// <summary>
    /// Case-insensitive replace of every match; inserted text is not searched again.
    /// </summary>
    public static string replaceCsIS(string source, string oldVal, string newVal)
    {
      string s = source;

        int index = s.ToUpper().IndexOf(oldVal.ToUpper());
        while (index > -1)
        {
          s = s.Substring(0, index) + newVal + s.Substring(index + oldVal.Length);
          // The search resumes after the inserted text, e.g. replacing "x" with "yx" in "aXa"
          // gives "ayxa", and the next search starts at index 3 and finds nothing.
          index = s.ToUpper().IndexOf(oldVal.ToUpper(), index + newVal.Length);
        }

      return s;
    }

    /// <summary>
    /// Builds a two-column nastr/value table from the caller's strings. It then adds each default
    /// from m_get_print_nastr whose name is not already present, so caller values take precedence
    /// over defaults.
    /// </summary>
    public static DataTable getRepNastr(string repNum, string mode, string texts, string checks,
        string combo, string options, string otVals, string treeNames)
    {
      using (SqlConnection conn = SqlCommon.NewSqlConnection()) {
        DataTable dt = new DataTable();
        object[] _ar = new object[2];
        string sId = repNum;
        string sVals;
        // In texts and checks, '*' separates name from value and '$' ends each entry, while combo
        // entries end with ','. All become name=value; pairs, so each part must end with its
        // separator or its last entry runs into the next part.
        sVals = (texts.Replace('*', '=').Replace('$', ';')) +
            (checks.Replace('*', '=').Replace('$', ';').Replace("false", "0").Replace("true", "1")) +
            (combo.Replace(',', ';'));
        string[] opts = options.Split('$');
        string str = "";
        foreach (string opt in opts) {
          if (opt != "") {
            string s = opt.Split('*')[0];
            // Option entries "name*index" are stored with index plus one, e.g. "ORD*0$" adds
            // "ORD=1;".
            int i = System.Convert.ToInt32(opt.Split('*')[1]) + 1;
            string si = i.ToString();
            // ReSharper disable ReturnValueOfPureMethodIsNotUsed
            str = str + s + "=" + si + ";";
            // ReSharper restore ReturnValueOfPureMethodIsNotUsed
          }
        }

        sVals = sVals + str;

        dt.Columns.Add("nastr");
        dt.Columns.Add("value", Type.GetType("System.Object"));
        if (otVals == null)
          otVals = "";
        if (treeNames == null)
          treeNames = "";
        string[] aotVals = otVals.Split('$');
        string[] taotVals = treeNames.Split('|');
        string[] avals = sVals.Split(';');
        foreach (string avale in avals) {
          if (avale != "") {
            // Each non-empty entry must contain '='. The value is stored as an int if it parses,
            // else as a DateTime, else as text, and an empty value stays an empty string.
            _ar[0] = avale.Split('=')[0];
            string se = avale.Split('=')[1];
            if (!string.IsNullOrEmpty(se)) {
              try {
                _ar[1] = System.Convert.ToInt32(se);
              }
              catch (Exception) {
                try {
                  _ar[1] = System.Convert.ToDateTime(se);
                }
                catch (Exception) {
                  _ar[1] = se;
                }
              }
            }
            else {
              //[20081216.1] - обработать вариант пустой строки
              _ar[1] = se;
            }
            // Rows.Add copies the array's values into a new row, so reusing _ar for the next entry
            // leaves earlier rows unchanged.
            dt.Rows.Add(_ar);
          }
        }
        // otVals entries are separated by '$' and treeNames entries by '|'. An entry without '='
        // is stored under nOtborLink, and an entry with '=' keeps its first two parts as text.
        foreach (string aotVal in aotVals) {
          if (aotVal != "") {
            string[] sv = aotVal.Split('=');
            if (sv.Length == 0) {
              _ar[0] = "nOtborLink";
              _ar[1] = "";
              dt.Rows.Add(_ar);
            }
            else if (sv.Length == 1) {
              _ar[0] = "nOtborLink";
              _ar[1] = sv[0];
              dt.Rows.Add(_ar);
            }
            else {
              _ar[0] = sv[0];
              _ar[1] = sv[1];
              dt.Rows.Add(_ar);
            }
          }
        }
        foreach (string taotVal in taotVals) {
          if (taotVal != "") {
            string[] sv = taotVal.Split('=');
            if (sv.Length == 0) {
              _ar[0] = "nOtborLink";
              _ar[1] = "";
              dt.Rows.Add(_ar);
            }
            else if (sv.Length == 1) {
              _ar[0] = "nOtborLink";
              _ar[1] = sv[0];
              dt.Rows.Add(_ar);
            }
            else {
              _ar[0] = sv[0];
              _ar[1] = sv[1];
              dt.Rows.Add(_ar);
            }
          }
        }

        DataSet ds;

        // A null mode looks the defaults up by object code; any other mode looks them up by repNum
        // as a number.
        if (mode == null) {
          ds = SqlCommon.ExecuteDataSet(conn,
            string.Format("exec m_get_print_nastr @cObj={0}", SqlString(sId)));
        }
        else {
          ds = SqlCommon.ExecuteDataSet(conn,
            string.Format("exec m_get_print_nastr @nVar={0}", SqlNumber(repNum)));
        }

        foreach (DataRow row in ds.Tables[0].Rows) {
          DataRow[] rows = dt.Select(string.Format("nastr = '{0}'",row[0].ToString()));
          if (rows.GetLength(0) == 0) {
            _ar[0] = row[0];
            _ar[1] = row[1];
            dt.Rows.Add(_ar);
          }
        }

        // REPORT_NAME gets the default "%T_%N5" when the procedure's result has no row of that
        // name; this check ignores the caller's rows.
        if (ds.Tables[0].Select(string.Format("{0}='REPORT_NAME'", ds.Tables[0].Columns[0])).GetLength(0) == 0)
          dt.Rows.Add(new object[] { "REPORT_NAME", "%T_%N5" });
        return dt;
      }
    }

    /// <summary>
    /// Replaces each nastr with its value, case-insensitively and in row order. Rows whose name and
    /// value match, ignoring case and surrounding spaces, are skipped. Text inserted by an earlier
    /// row can be replaced again by a later row.
    /// </summary>
    public static string replParam(string str, DataTable dt)
    {
      string s = str;
        foreach (DataRow row in dt.Rows)
        {
          if (row["nastr"].ToString().Trim().ToUpper() != row["value"].ToString().Trim().ToUpper())
            s = replaceCsIS(s, row["nastr"].ToString().Trim(), row["value"].ToString().Trim());
        }
      return s;
    }

    /// <summary>
    /// Вычисление имени шаблона печати  
    /// </summary>
    /// <returns></returns>
    public static string CalcTemplName(string repNum, string mode, string cShablon,DataTable dt)
    {
      // Uses repNum as the object code unless mode is non-empty, in which case the code of the
      // object behind the object_var row is looked up. The user template property is tried before
      // the general one, and a non-empty cShablon overrides both.
      string s = repNum;
      if (!String.IsNullOrEmpty(mode)) 
        s = SqlCommon.ExecuteScalar(string.Format("select code from s_objects where link=(select object from object_var where link={0})",
            SqlNumber(repNum)));
      var SQuery = SqlCommon.GetUserObjectPropertyValue(s, "NASTR_XL_USER_SHABLON");
      
      if (SQuery == "") SQuery = SqlCommon.GetUserObjectPropertyValue(s, "NASTR_XL_SHABLON");
      if (!String.IsNullOrEmpty(cShablon))
        SQuery = cShablon;

      string tn;
      if (SQuery == "")
      {
        // An empty mode skipped the code lookup above, yet it is not null, so it still reaches
        // this formula branch.
        if (mode != null)
        {
          SQuery = getTemplName(repNum);
          if (SQuery == "")
          {
            Logger.Error("Не указан шаблон печати документа:" + s + "(" + s + ")");
            return null;
          }

          // Fills the formula from getTemplName with the settings and strips '@'. It then switches
          // ';' to ',' and .T. and .F. to ИСТИНА and ЛОЖЬ before CalcFormula evaluates it.
          string sVals = replParam(SQuery, dt, 1).Replace("@", "");

            tn = Allabex.Core.Repmaker.Compiler.CalcFormula.CalculateString(null,
              sVals.Replace(';', ',').Replace(".T.", "ИСТИНА").Replace(".F.", "ЛОЖЬ"));

          // ".xlt" is appended unless it is already present in any letter case, e.g. "rep" becomes
          // "rep.xlt" while "A.XLT" is kept.
          if (tn.ToLower().IndexOf(".xlt") == -1)
            tn = tn + ".xlt";
        }
        else {
          Logger.Error("Не указан шаблон печати документа:" + s + "(" + s + ")");
          return null;
        }
      }
      else
      {
        tn = SQuery;
        if (tn.ToLower().IndexOf(".xlt") == -1) tn = tn + ".xlt";
      }

      return tn;
    }

    private static string replParam(string str, DataTable dt, int mode)
    {
      string s = str;
        foreach (DataRow row in dt.Rows)
        {
          if (row["nastr"].ToString().Trim().ToUpper() != row["value"].ToString().Trim().ToUpper())
          {
            if (row["value"] is string)
            {
                  s = replaceCsIS(s, "@" + row["nastr"].ToString().Trim(), row["nastr"].ToString().Trim());
                  s = replaceCsIS(s, "\"" + row["nastr"].ToString().Trim() + "\"", row["nastr"].ToString().Trim());
                  s = replaceCsIS(s, row["nastr"].ToString().Trim(), "\"" + row["value"].ToString().Trim() + "\"");
            }
            else s = replaceCsIS(s, row["nastr"].ToString().Trim(), row["value"].ToString().Trim());

          }
        }
      return s;
    }

    /// <summary>
    /// Returns the value stored for repNum under either the SQUERY_REPORT or the QUERY_REPORT
    /// property.
    /// </summary>
    private static string getTemplName(string repNum)
    {
      return SqlCommon.ExecuteScalar(
        string.Format("select value from object_var_values where (property={0}or property={2})and link_up={1}",
        SqlCommon.GetObjectId("SQUERY_REPORT"), SqlNumber(repNum),
        SqlCommon.GetObjectId("QUERY_REPORT")));
    }
  }
}
