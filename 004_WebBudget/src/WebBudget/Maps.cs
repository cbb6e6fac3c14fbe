/*
 * Builds a clickable budget map for one configured map object. The constructor reads the object's
 * settings, then PrepareData loads the dictionary's records into a grid table and lookup tables.
 * FillPixels then turns the map bitmap into an array of packed RGB values. When a region is
 * chosen, GetInfo picks that region's database with ConnectionString and runs the report procedure
 * for endDate. GetInfoFromDS then renders the result as an HTML table. nameCorr and sprOKATO are
 * shared state: each is set by one step and read by a later one.
 */
using System;
using System.Web;
using System.Collections;
using System.Data;
using System.Drawing;

namespace WebBudget
{
  [Serializable]
  public class Maps
  {
    /// <summary>
    /// Every setting is read from a property of the user object objCode. The hashtables must be
    /// created before PrepareData, which fills them, and PrepareData runs before FillPixels, which
    /// needs MapServerPath.
    /// </summary>
    public Maps(string objCode)
    {
      MapDictionary = SqlCommon.GetUserObjectPropertyValue(objCode, "DICTIONARY");
      FieldColor = SqlCommon.GetUserObjectPropertyValue(objCode, "FIELD_DATA").ToString();
      MapInfoProc = SqlCommon.GetUserObjectPropertyValue(objCode, "SELECT_RECORDS_METHOD_SQL").ToString();
      MapClientPath = SqlCommon.GetUserObjectPropertyValue(objCode, "MAP_CLIENT").ToString();
      MapServerPath = SqlCommon.GetUserObjectPropertyValue(objCode, "MAP_SERVER").ToString();
      MapTitle = SqlCommon.GetUserObjectPropertyValue(objCode, "TITLE").ToString();
      CloseCode = SqlCommon.GetUserObjectPropertyValue(objCode, "CLOSE_CODE").ToString();

      colsToShow = new Hashtable();
      CorrToDBName = new Hashtable();
      ColorToCorr = new Hashtable();
      CorrToNameCorr = new Hashtable();
      colsASPtype = new Hashtable();
      CorrToCountPeople = new Hashtable();
      gridData = new DataTable();

      // PrepareData also reads MapDictionary, so it can only run after the property reads above.
      PrepareData();
      FillPixels();
    }

    #region Методы и переменные нужные для анализа карты

    /// <summary>
    /// Returns the population of region corr from the SUMMA column of sprOKATO, grouped with spaces
    /// (1234567 gives "1 234 567"). It returns an empty string if the table failed to load, no row
    /// matches, or SUMMA is null.
    /// </summary>
    private string GetCountPeople(int corr)
    {
      if (sprOKATO != null)
      {
        DataRow[] rows = sprOKATO.Select(string.Format("ate={0}", corr.ToString()));
        if ((rows.Length > 0) && (rows[0]["SUMMA"] != null) && (rows[0]["SUMMA"] != DBNull.Value))
        {
          string format = "{0:### ### ### ### ### ### ###}";
          // The leading "#" placeholders print nothing, but the literal spaces between them
          // remain, so Trim removes the leading blanks.
          return string.Format(format, Convert.ToInt32(rows[0]["SUMMA"])).Trim();
        }
      }
      return "";
    }

    /// <summary>
    /// Loads the records for the grid by running the SQL stored in the dictionary's own
    /// SELECT_RECORDS_METHOD_SQL property, and reads the column layout from the dictionary's form
    /// schema.
    /// </summary>
    private void PrepareData()
    {
      string SQL_Text = SqlCommon.GetUserObjectPropertyValue(MapDictionary, "SELECT_RECORDS_METHOD_SQL").ToString();
      DataTable dtData = SqlCommon.ExecuteDataSet(SQL_Text).Tables[0];
      DataRowCollection dtSchema = FormSchema.GetSchema(MapDictionary).Fields.Tables[0].Rows;

      foreach (DataRow dr in dtSchema)
      {
        // Only fields with VISIBLE "1" or "3" are shown. Their names are stored in lower case, and
        // Hashtable.Add throws if the schema lists the same field twice.
        if ((dr["VISIBLE"].ToString() == "1") || (dr["VISIBLE"].ToString() == "3"))
        {
          colsToShow.Add(dr["FIELD_DATA"].ToString().ToLower(), dr["TITLE"].ToString().ToLower());
          colsASPtype.Add(dr["FIELD_DATA"].ToString().ToLower(), dr["ASPTYPE"].ToString().ToLower());
        }
      }
      ////заполняем gridData
      foreach (DataColumn dc in dtData.Columns)
        gridData.Columns.Add(dc.ColumnName);

      foreach (DataRow dr in dtData.Rows)
      {
        gridData.Rows.Add(dr.ItemArray);
        if ((dr.Table.Columns.Contains("COLOR")) && (dr.Table.Columns.Contains("CORR")) && (dr.Table.Columns.Contains("CORR")))
        {
          // If several rows share a COLOR or CORR, the first one seen keeps the mapping and later
          // rows are ignored.
          if (!ColorToCorr.ContainsKey(dr["COLOR"].ToString()))
            ColorToCorr.Add(dr["COLOR"].ToString(), dr["CORR"].ToString());

          if (!CorrToNameCorr.ContainsKey(dr["CORR"].ToString()))
            CorrToNameCorr.Add(dr["CORR"].ToString(), dr["NOTE"].ToString());

          if (!CorrToDBName.ContainsKey(dr["CORR"].ToString()))
            CorrToDBName.Add(dr["CORR"].ToString(), dr["DBNAME"].ToString());
        }
      }
      ////переименуем колонки для отображения в грид
      foreach (DataColumn dc in gridData.Columns)
        if (colsToShow.ContainsKey(dc.ColumnName))
          gridData.Columns[dc.ColumnName].Caption = colsToShow[dc.ColumnName].ToString();

      // A failure loading the population table is only logged, so sprOKATO stays null and
      // GetCountPeople returns an empty string.
      try
      {
        sprOKATO = SqlCommon.ExecuteDataSet("VJ_REPORT_DRAMEVIA_ATE").Tables[0] as DataTable;
      }
      catch (Exception er)
      {
        Logger.Error("Ошибка выполнения XP 'VJ_REPORT_DRAMEVIA_ATE'", er);
      }
    }

    /// <summary>
    /// Stores each pixel's packed colour at MapPixels[x, y]. The image must be at most 1000 pixels
    /// wide and high to fit the 1000×1000 array.
    /// </summary>
    private void FillPixels()
    {
      // MapServerPath is appended to the application root's physical path, so it must be written
      // as a path relative to that root.
      Bitmap bmp = (Bitmap)Image.FromFile(HttpContext.Current.Server.MapPath("") + MapServerPath);
      int BmpImageWidth = bmp.Size.Width;
      int BmpImageHeight = bmp.Size.Height;
      for (int i = 0; i < BmpImageWidth; i++)
        for (int j = 0; j < BmpImageHeight; j++)
        {
          Color cr = bmp.GetPixel(i, j);
          // Alpha is ignored. For example, R=255, G=0, B=0 packs to 16711680.
          MapPixels[i, j] = (256 * 256 * cr.R) + (256 * cr.G) + cr.B;
        }
    }

    /// <summary>
    /// Formats an amount with space-grouped thousands, a comma decimal separator and exactly len
    /// fraction digits. For example, -1234.5 with len 2 becomes "- 1 234,50".
    /// </summary>
    private string Format(decimal nValue, int len)
    {
      string str_value = "";
      if (nValue < 0)
        str_value = "- ";
      nValue = nValue < 0 ? -1 * nValue : nValue;
      // A len outside 1..12 skips formatting and returns the sign prefix plus the plain absolute
      // value.
      if ((len > 12) || (len < 1))
        return str_value + nValue;

      string mask = "{0:### ### ### ### ### ### ###." + "############".Substring(0, len) + "}";
      string str = string.Format(mask, nValue).Trim();
      str = str.Replace(".", ",");
      // The "#" placeholders drop a zero integer part, so 0.5 with len 1 formats to ",5" and
      // becomes "0,5" here.
      str = nValue < 1 ? "0" + str : str;
      if (str == "")
        return str_value + "0," + "000000000000".Substring(0, len);
      else if (str.IndexOf(',') != -1)
        if (str.Split(',')[1].Length > 12)
          return str_value + str;
        else
          return str_value + str + "000000000000".Substring(0, len - str.Split(',')[1].Length);
      else
        return str_value + str + "," + "000000000000".Substring(0, len);
    }

    /// <summary>
    /// Renders the report rows as a 650-pixel HTML table. The header shows nameCorr, the report
    /// date and the population. Plan and executed amounts use 2 decimals, the percentage uses 1,
    /// and the date shows its first 10 characters.
    /// </summary>
    private string GetInfoFromDS(System.Data.DataSet ds, int corr)
    {
      if ((ds == null) || (ds.Tables == null) || (ds.Tables[0] == null))
      {
        return "Нет информации (null).";
      }
      string[] color = { "#FFFFFF", "#CCFFCC", "#FFFF99", "#FFCC99", "#CCFFFF" };
      // endDate must be in yyyyMMdd form. It is reordered to dd.MM.yyyy for the header.
      string reportDate = string.Format("{0}.{1}.{2}", endDate.Substring(6, 2), endDate.Substring(4, 2), endDate.Substring(0, 4));
      string textFont = "<font style='FONT-SIZE:11px;COLOR:#000000;FONT-FAMILY:Tahoma'>";
      string titleFont = "<font style='FONT-SIZE:12px;COLOR:#000000;FONT-FAMILY:Tahoma'>";

      string text = "<table border='0' bgColor='0' cellSpacing='1' cellPadding='1' width=650>";
      text += "<tr bgColor='" + color[4] + "'><td colspan='2' align='center'>" + titleFont + nameCorr + "</td>";
      text += "<td align='right'>" + titleFont + "Дата :</td>";
      text += "<td align='center' colspan='2'>" + titleFont + reportDate + "</td></tr>";
      text += "<tr bgColor='" + color[4] + "'>";
      text += "<td align='left' colspan='3'>" + titleFont + "Население</td>";
      text += "<td align='center' colspan='2'>" + titleFont + GetCountPeople(corr) + "</td>";
      text += "</tr>";
      text += "<tr bgColor='" + color[4] + "'>";
      text += "<td width=250 align='center'>" + titleFont + "НАИМЕНОВАНИЕ</td>";
      text += "<td width=150  align='center'>" + titleFont + "ПЛАН, (руб.)</td>";
      text += "<td width=150  align='center'>" + titleFont + "ИСПОЛНЕНО, (руб.)</td>";
      text += "<td width=50  align='center'>" + titleFont + "% исполнения</td>";
      text += "<td width=50  align='center'>" + titleFont + "Дата</td>";
      text += "</tr>";
      for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
      {
        DataRow dr = ds.Tables[0].Rows[i];
        int c = 0;
        // COLOR selects the row background from the palette. A null value uses the first (white)
        // entry, and so does a value of 5 or more.
        if ((dr["COLOR"] != null) && (dr["COLOR"] != DBNull.Value) && ((int)dr["COLOR"] < 5))
          c = (int)dr["COLOR"];
        string Name = dr["NAME"].ToString();
        string nextName = "";
        if (i < ds.Tables[0].Rows.Count - 1)
          nextName = ds.Tables[0].Rows[i + 1]["NAME"].ToString();
        string Plan = "";
        if ((dr["PLAN"] != null) && (dr["PLAN"] != DBNull.Value))
        {
          decimal val = Convert.ToDecimal(dr["PLAN"]);
          Plan = Format(val, 2);
        }
        string Isp = "";
        if ((dr["ISP"] != null) && (dr["ISP"] != DBNull.Value))
        {
          decimal val = Convert.ToDecimal(dr["ISP"]);
          Isp = Format(val, 2);
        }
        string Proc = "";
        if ((dr["PROC"] != null) && (dr["PROC"] != DBNull.Value))
        {
          decimal val = Convert.ToDecimal(dr["PROC"]);
          Proc = Format(val, 1);
        }
        string date = "";
        if ((dr["DATE"] != null) && (dr["DATE"] != DBNull.Value) && (dr["DATE"].ToString().Length > 9))
          date = dr["DATE"].ToString().Substring(0, 10);

        // A row whose name has no leading spaces, followed by a row whose name does, is treated as
        // a group heading. It is drawn as one cell spanning all 5 columns, with no figures.
        if (Name.TrimStart(' ') == Name)
          if (nextName.TrimStart(' ') != nextName)
          {
            text += "<tr bgColor='" + color[c] + "'>";
            text += "<td align='left' colspan='5'>" + textFont + dr["NAME"].ToString() + "</td>";
            text += "</tr>";
            continue;
          }

        text += "<tr bgColor='" + color[c] + "'>";
        text += "<td align='left'>" + textFont + Name + "</td>";
        text += "<td align='right'>" + textFont + Plan + "</td>";
        text += "<td align='right'>" + textFont + Isp + "</td>";
        text += "<td align='center'>" + textFont + Proc + "</td>";
        text += "<td align='center'>" + textFont + date + "</td>";
        text += "</tr>";
      }
      text += "</table>";
      return text;
    }

    /// <summary>
    /// Returns the connection string for region corr. With no DBNAME mapped it uses the default.
    /// Otherwise it sets the current user key to the mapped server and database, reads
    /// UserID.ConnString, and then puts the original values back.
    /// </summary>
    public string ConnectionString(int corr)
    {
      if (Utils.IsStringEmpty(CorrToDBName[corr.ToString()]))
        return UserID.ConnString;

      string tempCS = "";

      UserID key = UserID.Current;
      string sqlServer = key.SqlServer;
      string database = key.DataBase;
      // The brackets are removed before splitting, so "[srv].[db]" becomes the server "srv" and
      // the database "db".
      string temp = CorrToDBName[corr.ToString()].ToString();
      temp = temp.Replace("[", "");
      temp = temp.Replace("]", "");
      string[] arr = temp.Split('.');
      if (arr.Length == 2)
      {
        key.SqlServer = arr[0];
        key.DataBase = arr[1];
        tempCS = UserID.ConnString;
        key.SqlServer = sqlServer;
        key.DataBase = database;
        UserID.Current = key;
        return tempCS;
      }
      // Five parts are read as a four-part dotted server name plus the database.
      if (arr.Length == 5)
      {
        key.SqlServer = string.Format("{0}.{1}.{2}.{3}", arr[0], arr[1], arr[2], arr[3]);
        key.DataBase = arr[4];
        tempCS = UserID.ConnString;
        key.SqlServer = sqlServer;
        key.DataBase = database;
        UserID.Current = key;
        return tempCS;
      }
      // Any other number of dot-separated parts cannot be resolved and raises an exception.
      throw new Exception(string.Format("Не определен сервер и БД [{0}]", CorrToDBName[corr.ToString()]));
    }

    /// <summary>
    /// Mode 1 asks the procedure for the consolidated budget. Any other mode reports the single
    /// region and takes its title from the grid's NOTE column. If that region is missing from the
    /// grid, nameCorr keeps the previous title.
    /// </summary>
    public string GetInfo(int corr, int mode)
    {

      try
      {

        string mdbpath = ConnectionString(corr);
        string sql;
        // Single quotes in endDate are doubled because the date is placed inside a quoted SQL
        // literal.
        string safeDate = endDate == null ? null : endDate.Replace("'", "''");
        if (mode == 1)
        {
          sql = string.Format("VJ_REPORT_DRAMEVIA @corr={0},@date='{1}',@mode={2}", corr.ToString(), safeDate, 1);
          nameCorr = "Консолидированный бюджет";
        }
        else
        {
          sql = string.Format("VJ_REPORT_DRAMEVIA @corr={0},@date='{1}'", corr.ToString(), safeDate);
          if ((gridData.Select("CORR=" + corr.ToString()).Length > 0) && (gridData.Select("CORR=" + corr.ToString())[0].Table.Columns.Contains("NOTE")))
            nameCorr = gridData.Select("CORR=" + corr.ToString())[0]["NOTE"].ToString();
        }

        System.Data.DataSet newDataSet = SqlCommon.ExecuteDataSet(mdbpath, sql);
        return GetInfoFromDS(newDataSet, corr);

      }
      catch (Exception er)
      {
        // Adds the region context to HelpLink and rethrows the same exception to the caller.
        er.HelpLink += "<br>Ошибка при получении информации о районе";
        throw er;
      }
    }
    #endregion

    #region Геттеры и сеттеры для переменных

    public string TitleRegion
    {
      get
      {
        return MapTitle;
      }
    }

    public string PathClient
    {
      get
      {
        return MapClientPath;
      }
    }

    public Hashtable GetShowingColumns
    {
      get
      {
        return colsToShow;
      }
    }

    public Hashtable GetColorToCorr
    {
      get
      {
        return ColorToCorr;
      }
    }

    public Hashtable GetASPtype
    {
      get { return colsASPtype; }
    }

    public Hashtable GetCorrNames
    {
      get { return CorrToNameCorr; }
    }

    public DataTable GetGridData
    {
      get { return gridData; }
    }

    /// <summary>
    /// Returns the shared array filled by FillPixels, not a copy, so changes made by a caller
    /// affect this instance.
    /// </summary>
    public int[,] GetPixelsMap
    {
      get { return MapPixels; }
    }

    #endregion

    #region Переменные класса
    /// <summary>
    /// These are filled once from the map object's properties in the constructor.
    /// </summary>
    private string MapDictionary;
    private string FieldColor;
    private string MapInfoProc;
    private string MapClientPath;
    private string MapServerPath;
    private string MapTitle;
    private string CloseCode;

    //Ассоциативный массив: колонка в грид -> Название колонки (caption)
    private Hashtable colsToShow;

    //Ассоциативный массив: Цвет -> Код организации
    private Hashtable ColorToCorr;

    //Ассоциативный массив: Код организации -> Название БД на сервере
    private Hashtable CorrToDBName;

    //Ассоциативный массив: Код организации -> Имя организации
    private Hashtable CorrToNameCorr;

    //Ассоциативный массив: Имя корр -> Тип данных
    private Hashtable colsASPtype;

    //Ассоциативный массив: Код организации -> Количество жителей
    private Hashtable CorrToCountPeople;

    //Данные грида
    private DataTable gridData;

    //Информация о пикселях на карте
    private int[,] MapPixels = new int[1000, 1000];

    //Справочник ОКАТО
    private DataTable sprOKATO;

    //Переменная для хранения информации о том, для какого района выбрана информация
    private string nameCorr;

    //Параметры для отображения информации
    public String endDate;
    public String startDate;
    #endregion

  }
}
