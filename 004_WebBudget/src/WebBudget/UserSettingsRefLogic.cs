/*
 * Fills a grid with a dictionary's rows so a user can tick the entries linked to a document
 * property, then writes the ticked set back. MakeReferGrid must run first, because it stores what
 * the other members read later. It keeps the document, property, type, dictionary name, checkbox
 * column and currently selected codes in fields for GetCheckFieldKey, the instance SaveRefers and
 * GetPropertyValue. The type "LIMIT" takes its own path at each step: the dictionary name arrives
 * directly, one procedure supplies rows and ticks, and saving sends only the difference. Every SQL
 * batch is built as text through the base class helpers.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using System.Data;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace WebBudget {
  /// <summary>
  /// Класс, реализующий общие функции работы с настройками текущего пользователя
  /// для штатных типов свойств, имеющих встроенный редактор
  /// </summary>
  /// 
  [System.Serializable()]
  public class UserSettingsRefLogic : UserSettingsCommon {
    /// <summary>Код документа, для которого выбираем значения</summary>
    string m_documentCode;
    /// <summary>Код свойства, для которого выбираем значения</summary>
    string m_propertyCode;
    /// <summary>Тип этого свойства</summary>
    string m_propertyType;
    /// <summary>Имя словаря, выбираемых объектов</summary>
    string m_dictName;
    /// <summary>Кодовое имя колонки с чек-боксами, которая будет закрыта</summary>
    string m_closeField;
    /// <summary>Список кодов выбранных элементов</summary>
    List<string> m_checkedList;

    /// <summary>Настраиваем сетку, по которой будет выбираться refer
    /// </summary>
    /// <param name="docCode">кoд документa</param>
    /// <param name="propCode">кoд свойcтвa</param>
    /// <param name="propType">тип свойcтвa</param>
    /// <param name="dictLink">кoд словаря, из свойства которого берётся имя словаря для выборки refer-a</param>
    /// <param name="userId">идентификатор текущего пользователя</param>
    /// <param name="uwGrid">таблица, которая настраивается</param>
    public void MakeReferGrid(string docCode, string propCode, string propType, string dictLink, string userId, UltraWebGrid uwGrid) {
      Logger.Debug("Выбираем данные для настройки типа Refer");
      m_documentCode = docCode;
      m_propertyCode = propCode;
      m_propertyType = propType;

      // dictLink goes in as an integer id or NULL and is resolved to a dictionary code name,
      // except for LIMIT, where dictLink already is that name.
      string sqlText = String.Format("select dbo.obj_code({0})", SqlNumberOrNull(dictLink));
      try {
        DataSet ds;
        if (propType != "LIMIT") {
          ds = SqlCommon.ExecuteDataSet(sqlText);
          m_dictName = ds.Tables[0].Rows[0][0].ToString();
        }
        else {
          m_dictName = dictLink;
        }
        // The CLOSE_CODE setting names the result column whose value is each row's code. That code
        // is used as the row key, as the hidden key cell and for matching saved selections.
        sqlText = String.Format("select dbo.get_val('{0}','CLOSE_CODE',{1})", EscapeSqlString(m_dictName), SqlNumberOrNull(userId));
        ds = SqlCommon.ExecuteDataSet(sqlText);
        string closedFields = ds.Tables[0].Rows[0][0].ToString();
        sqlText = String.Format("exec GET_OBJECT_FIELDS '{0}'", EscapeSqlString(m_dictName));
        ds = SqlCommon.ExecuteDataSet(sqlText);
        int n = 0;
        // формируем колонки грида
        foreach (DataRow r in ds.Tables[0].Rows) {
          // Each visible field becomes a column keyed by its lowercase FIELD_DATA, the key later
          // matched against result column names; blank names are skipped.
          string fieldLCode = r["FIELD_DATA"].ToString().ToLower();

          if (fieldLCode.Trim() == "") {
            continue;
          }

          // Only bit 1 of VISIBLE counts: 3 or 1 shows the column, 2 or 0 hides it. A non-numeric
          // value throws into the catch.
          int fieldBit = Int32.Parse(r["VISIBLE"].ToString());

          if ((fieldBit & 1) == 0) {
            continue;
          }

          // n tracks the index of the column just added, which holds when the grid starts with no
          // columns.
          uwGrid.Columns.Add(fieldLCode, r["TITLE"].ToString());
          uwGrid.Columns[n].Header.Style.HorizontalAlign = HorizontalAlign.Center;
          uwGrid.Columns[n].AllowUpdate = AllowUpdate.No;
          // The "checked" field becomes the only editable column, a centred checkbox, and its key
          // is kept for GetCheckFieldKey.
          if (fieldLCode == "checked") {
            uwGrid.Columns[n].Type = ColumnType.CheckBox;
            uwGrid.Columns[n].Width = Unit.Percentage(5);
            uwGrid.Columns[n].CellStyle.HorizontalAlign = HorizontalAlign.Center;
            uwGrid.Columns[n].AllowUpdate = AllowUpdate.Yes;
            m_closeField = fieldLCode;
          }
          n++;
        }
        // With no visible column the method returns before any rows are loaded, leaving
        // m_checkedList as it was.
        if (uwGrid.Columns.Count == 0) {
          Logger.Error("GET_OBJECT_FIELDS не вернул ни одной видимой колонки. Ничего не выводим.");
          return;
        }
        // A hidden column keyed "#@#", titled with the property type, receives each row's code.
        int iKey = uwGrid.Columns.Add("#@#", propType);
        uwGrid.Columns[iKey].Hidden = true;

        switch (propType) {
          // для выбора мульти-статуса выбираем все статусы, которые есть в таблице заранее отобранных для документа, заодно отмечаем выбранные заранее
          case "REFER_02": {
              // Records already linked through get_tfd go into #bbb. Every note of the three
              // system status objects and of the dictionary is returned sorted by text, with
              // CHECKED and OLD_CHECKED set to 1 when its LINK is in #bbb.
              sqlText = String.Format(
                  "if object_id('tempdb..#bbb') is not null drop table #bbb create table #bbb (record int) insert #bbb(record) " +
                  "execute get_tfd '{0}','{1}','','sys', @nUser = 0" +
                  "SELECT [MARKER]=0,[CHECKED]=CASE WHEN B.RECORD IS NULL THEN 0 ELSE 1 END,[OLD_CHECKED]=CASE WHEN B.RECORD IS NULL THEN 0 ELSE 1 END,0 AS DEL, " +
                  "SN.LINK AS NOTE, SN.CODE AS CODE, " +
                  "SN.VALUE AS CNOTE FROM S_NOTE SN left join " +
                  " #BBB B ON(SN.LINK=B.RECORD) WHERE SN.OBJECT in (select link from dbo.obj_id_m('SYS_STAT_ORDERS, SYS_STAT_EODEVENTS, SYS_STAT_EODDOCSTATUS, {2}'))" +
                  " ORDER BY CNOTE " +
                  "DROP TABLE #BBB",
                  EscapeSqlString(m_dictName), EscapeSqlString(propCode),
                  EscapeSqlString(m_dictName));
              break;
            }
          // для лимитов и отборов отдельная хранимка
          case "LIMIT": {
            // For LIMIT one procedure returns the rows together with a "checked" column marking
            // the current selection.
            sqlText = String.Format("EXECUTE G_OTBOR_SHOW {0},'{1}'", SqlNumberOrNull(userId), EscapeSqlString(dictLink));
              break;
            }
          default:
            // All other types list the whole dictionary.
            sqlText = String.Format("exec dbo.LIST @cObjCode='{0}'", EscapeSqlString(m_dictName));
            break;
        }

        ds = SqlCommon.ExecuteDataSet(sqlText);
        // теперь добавляем и заполняем строки
        m_checkedList = new List<string>();
        // The user's saved selections are sorted so the BinarySearch below finds them; both calls
        // use the same default string comparison.
        if (propType != "LIMIT") {
          sqlText = String.Format("select record from dbo.get_val_rec_user('{0}', '{1}',{2})", EscapeSqlString(docCode), EscapeSqlString(propCode), SqlNumberOrNull(userId));
          DataSet dv = SqlCommon.ExecuteDataSet(sqlText);
          for (int i = 0; i < dv.Tables[0].Rows.Count; i++) {
            m_checkedList.Add(dv.Tables[0].Rows[i][0].ToString());
          }
          m_checkedList.Sort();
        }
        int k = 0;
        // n now points at the checkbox column, where each row's tick is written.
        n = uwGrid.Columns.IndexOf("checked");
        foreach (DataRow dr in ds.Tables[0].Rows) {
          uwGrid.Rows.Add(dr[closedFields].ToString());
          // Result columns are copied to grid columns by lowercase name; columns without a
          // matching key are dropped.
          foreach (DataColumn dc in ds.Tables[0].Columns) {
            string colName = dc.ColumnName.ToLower();
            if (uwGrid.Columns.FromKey(colName) != null) {
              int kk = uwGrid.Columns.IndexOf(colName);
              uwGrid.Rows[k].Cells[kk].Value = dr[dc].ToString();
            }
          }
          //Выставляем значения для столбцов
          string code = dr[closedFields].ToString();
          if (propType != "LIMIT") {
            // A row is ticked when its code is among the saved selections, e.g. code "15" with
            // saved {"15","7"}.
            int iCheck = m_checkedList.BinarySearch(code);
            uwGrid.Rows[k].Cells[n].Value = (iCheck >= 0);
          }
          else {
            // For LIMIT any positive "checked" value ticks the row and records its code, so
            // m_checkedList matches the ticks shown; 0 leaves the row unticked.
            int iCheck = int.Parse(dr["checked"].ToString());
            if (iCheck > 0) {
              m_checkedList.Add(code);
            }
            uwGrid.Rows[k].Cells[n].Value = (iCheck > 0);
          }
          
          uwGrid.Rows[k].Cells[iKey].Value = dr[closedFields].ToString();
          k++;
        }
      }
      catch (Exception e) {
        // The SQL text in use at the failure is logged and the exception rethrown.
        Logger.Error(String.Format("Ошибка получения значений Refer [{0}]", sqlText), e);
        throw;
      }
    }

    /// <summary>Получаем имя колонки с чек-боксами. На ее события реагирует jscommon
    /// </summary>
    /// <returns>кодовое имя</returns>
    public string GetCheckFieldKey() {
      // Throws unless MakeReferGrid found a visible "checked" column.
      if (m_closeField == null || m_closeField == "")
        throw new Exception("Поле колонки чекбоксов не определено");
      return m_closeField;
    }

    /// <summary>Сохраняем коды выбранных элементов</summary>
    /// <param name="parentCode">код вышестоящего документа, для свойства типа "фильтр"</param>
    /// <param name="userId">идентификатор пользователя</param>
    /// <param name="strValues">массив строк с выбранными кодами</param>
    /// <returns>true, если все прошло удачно, иначе - false</returns>
    public bool SaveRefers(string parentCode, string userId, string[] strValues) {
      // For LIMIT the parent document code replaces the stored code as the object being saved, and
      // it stays for later calls.
      if (this.m_propertyType == "LIMIT") {
        this.m_documentCode = parentCode;
      }
      // The remembered codes are passed as the removal set and the submitted codes as the addition
      // set. Only on success do the submitted codes become the remembered set, so the next save
      // compares against them.
      if (!SaveRefers(m_documentCode, m_propertyCode, m_propertyType, userId, m_checkedList.ToArray(), strValues)) {
        return false;
      }
      m_checkedList = new List<string>();
      m_checkedList.AddRange(strValues);
      return true;
    }
    /// <summary>Сохраняем значение</summary>
    /// <returns>true в случае успешного сохранения</returns>
    public static bool SaveRefers( string objCode, string propCode,string propType, string userId, string[] delValues, string[] addValues) {
      Logger.Debug("Сохраняем значения выбранных элементов REFER");
      string sqlText = "";

      try {
        string dictCode;
        string linkField;
        if (propType != "LIMIT") {
          // For other types the dictionary comes from the property's OBJ_DICT id, turned into its
          // code name; no resulting row means false. The old and new sets are then passed in full.
          sqlText = String.Format("exec admin_Obj_Prop_Value @LinkClass=0,@CodeObject='{0}', @Adm={3}, @CodeProperty='{1}', @User_id={2}",
              EscapeSqlString(objCode), EscapeSqlString(propCode), SqlNumberOrNull(userId), UserID.Current.UserNastrAdm);
          DataSet dsTmp = SqlCommon.ExecuteDataSet(sqlText);
          dictCode = dsTmp.Tables[0].Rows[0]["OBJ_DICT"].ToString();

          sqlText = String.Format("select dbo.obj_code({0})", dictCode);
          dsTmp = SqlCommon.ExecuteDataSet(sqlText);
          if (dsTmp.Tables.Count == 0 || dsTmp.Tables[0].Rows.Count == 0) {
            Logger.Error("Не удалось определить имя словаря");
            return false;
          }
          dictCode = dsTmp.Tables[0].Rows[0][0].ToString();
          linkField = "record";
        }
        else {
          //Для лимита сохраняем только изменения: снятые и добавленные записи
          dictCode = objCode;
          linkField = "LINK";
          // For LIMIT only the difference is sent: old {1,2,3} and new {2,4} become removals {1,3}
          // and additions {4}.
          List<string> removedValues = new List<string>();
          foreach (string delValue in delValues) {
            if (Array.IndexOf(addValues, delValue) < 0) {
              removedValues.Add(delValue);
            }
          }
          List<string> addedValues = new List<string>();
          foreach (string addValue in addValues) {
            if (Array.IndexOf(delValues, addValue) < 0) {
              addedValues.Add(addValue);
            }
          }
          addValues = addedValues.ToArray();
          delValues = removedValues.ToArray();
        }
        // Both temporary tables, every insert and the procedure call form one batch, so the tables
        // exist when the procedure runs. Empty codes are skipped and non-numeric ones become NULL
        // rows.
        sqlText = String.Format("create table #TMP_INS_LINKS ({0} int) ", linkField);
        foreach (string link in addValues) {
          if (!Utils.IsStringEmpty(link)) {
            sqlText += String.Format(" insert into #TMP_INS_LINKS ({0})values({1})", linkField, SqlNumberOrNull(link));
          }
        }
        sqlText += String.Format(" create table #TMP_DEL_LINKS ({0} int) ", linkField);
        foreach (string link in delValues) {
          if (!Utils.IsStringEmpty(link)) {
            sqlText += String.Format(" insert into #TMP_DEL_LINKS ({0}) values({1})", linkField, SqlNumberOrNull(link));
          }
        }
        if (propType != "LIMIT") {
          sqlText += String.Format(" execute SET_TFD '{0}', '{1}','{2}'", EscapeSqlString(objCode), EscapeSqlString(propCode), EscapeSqlString(dictCode));
          // @nUser is appended only when userId is not the literal text "NULL".
          if (userId != "NULL") sqlText += String.Format(", @nUser ={0}", SqlNumberOrNull(userId));
        }
        else {
          //Сохраняем для лимита
          sqlText += String.Format("exec G_OTBOR_SET {0},'{1}' ", SqlNumberOrNull(userId), EscapeSqlString(objCode));
          // After G_OTBOR_SET the temporary tables are dropped, and g_adm_change_property records
          // the change with the number of newly added records, not the full selection size.
          sqlText += "if object_id('tempdb..#TMP_INS_LINKS') is not null drop table #TMP_INS_LINKS if object_id('tempdb..#TMP_DEL_LINKS') is not null drop table #TMP_DEL_LINKS ";
          sqlText += String.Format(" execute g_adm_change_property '{0}','{1}','Отобрано записей : {2}',{3}", EscapeSqlString(objCode), EscapeSqlString(propCode), addValues.Length, SqlNumberOrNull(userId));
        }
        // Any failure is logged with the batch text and returns false.
        SqlCommon.ExecuteNonQuery(sqlText);
        return true;
      }
      catch (Exception e) {
        Logger.Error(String.Format("Ошибка сохранения кодов выделенных элементов[{0}]", sqlText), e);
      }
      return false;
    }
    /// <summary>
    /// Получаем текущее значение свойства пользователя
    /// </summary>
    /// <param name="userId">код пользователя</param>
    /// <returns>значение свойства, или сoобщение об ошибке "$GET_PROP_ERROR$"</returns>
    public string GetPropertyValue(string userId) {
      Logger.Debug(String.Format("Получаем значение свойства документа {0}, свойства {1} для пользователя {2}",
        m_documentCode, m_propertyCode, userId));
      string sqlText = String.Format("exec admin_Obj_Prop_Value @LinkClass=0,@CodeObject='{0}',@CodeProperty='{1}',@Adm={2}", EscapeSqlString(m_documentCode), EscapeSqlString(m_propertyCode),UserID.Current.UserNastrAdm);
      try {
        // @User_id is appended only when userId is not the literal text "NULL".
        if (userId != "NULL") {
          sqlText += String.Format(",@User_id = {0}", SqlNumberOrNull(userId));
        }
        DataSet ds = SqlCommon.ExecuteDataSet(sqlText);
        // The VALUE column of the first row is returned. Any failure, including an empty result,
        // yields the marker "$GET_PROP_ERROR$".
        return ds.Tables[0].Rows[0]["VALUE"].ToString();
      }
      catch (Exception e) {
        Logger.Error(String.Format("Ошибка получения теущего значения [{0}]", sqlText), e);
      }
      return "$GET_PROP_ERROR$";
    }
    /// <summary>Преобразуем данные, полученные от клиента
    /// </summary>
    /// <param name="allData">массив, полученный от клиента</param>
    /// <returns>преобразованный массив</returns>
    public List<string[]> ConvertReferStruct(string[] allData) {
      Logger.Debug("Преобразуем данные полученные от клиента в формат для печати");
      // Element 0 is a one-item "PrintTotal" marker, then each client string is split on "#_#", so
      // "12#_#Name" becomes {"12", "Name"}; an empty input gives just the marker.
      string del = "#_#";
      List<string[]> retArray = new List<string[]>();
      Regex r = new Regex(del);
      retArray.Add(new string[1] { "PrintTotal" });
      foreach (string s in allData) {
        retArray.Add(r.Split(s));
      }
      return retArray;
    }
  }
}
