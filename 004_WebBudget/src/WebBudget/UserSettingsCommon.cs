/*
 * Builds Infragistics toolbars from a table of button rows, reads four selection-message texts for
 * a dictionary, and deletes a user's cached document and draft schema files. The helpers at the
 * end turn request values into SQL text, either as content for single-quoted literals or as bare
 * numbers. Toolbar errors are logged and rethrown. The message loader logs its errors and returns
 * null. Schema deletion logs file errors and does not pass them on.
 */
using System;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using Infragistics.WebUI.UltraWebGrid.ExcelExport;
using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.UltraWebToolbar;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraWebGrid;
namespace WebBudget{
  /// <summary>
  /// Класс, реализующий общие функции работы с настройками текущего пользователя
  /// </summary>
  [System.Serializable()]
  public class UserSettingsCommon {
    /// <summary>Строим панель инструментов 
    /// </summary>
    /// <param name="uwt">объект панели инструментов</param>
    /// <param name="buttons">массив кнопок</param>
    public static void SimpleMakeToolBar(UltraWebToolbar uwt, string[][] buttons) {
      // Each row is read by position: 0 is the item id or "---" for a separator, 1 the icon name,
      // 2 the JavaScript to run, 3 the tooltip or menu text, and 4 a group name that joins
      // consecutive rows into one drop-down menu.
      try {
        // k counts toolbar items: one per button, one per separator and one per whole menu group.
        // When the toolbar starts empty, uwt.Items[k] is therefore the item just added; rows A, B
        // and C (B and C in group X) and "---" give items 0, 1 and 2.
        int k = 0;
        for (int i = 0; i < buttons.Length; i++) {
          if (buttons[i][0] != "---") {
            if (buttons[i][4] != "") //есть подменю
            {
              UltraWebMenu uwm = new UltraWebMenu();
              uwm.WebMenuTarget = WebMenuTarget.HorizontalMenu;
              uwm.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
              uwm.JavaScriptFilename = "ks_scripts/ig_webmenu.js";
              uwm.ImageDirectory = "";
              //кеширование браузером страниц html убивает свежесть и слетает скин
              uwm.EnableViewState = false;
              Item ir = null;
              Item rootItem = uwm.Items.Add("");

              uwm.HoverItemStyle.BackColor = Color.FromArgb(180, 180, 180);
              uwm.ItemStyle.Cursor = Cursors.Hand; //если курсор - стрелка, у типа Pointer, - он клики ловит, а меню не открывается!
              uwm.IslandStyle.BackColor = Color.LightGray;
              uwm.ItemStyle.BorderWidth = Unit.Pixel(0);
              uwm.ItemStyle.BorderStyle = BorderStyle.Solid;
              uwm.ItemStyle.Font.Size = 10;
              uwm.ItemPaddingSubMenus = 0;
              uwm.ItemSpacingSubMenus = 0;

              uwm.ItemSpacingTop = 0;
              uwm.ItemPaddingTop = 0;
              uwm.BorderCollapse = true;
              uwm.ItemSpacingTop = 0;
              uwm.ExpandEffects.Delay = 0;
              uwm.ExpandEffects.RemovalDelay = 50;
              uwm.ExpandEffects.Duration = 0;
              //Меню появится резким "опусканием сверху вниз"
              uwm.ExpandEffects.Type = ExpandEffectType.SlideDown;
              uwm.TopAligment = TextAlignment.Left;

              uwm.ImageDirectory = "images";
              uwm.TopLevelItemImageUrl = "ig/ig_tblsortdesc.gif";
              string themeName = buttons[i][4];
              bool first = true;
              // This loop consumes every consecutive row with the same group name, starting with
              // the row that opened the group; a row whose text is "---" becomes a 2-pixel gray
              // divider.
              for (; i < buttons.Length && buttons[i][4] == themeName; i++) {
                if (buttons[i][3] != "---") {
                  ir = rootItem.Items.Add(buttons[i][3]); //уровень 1 название меню
                  ir.TargetUrl = "javascript: " + buttons[i][2].Trim(); // уровень 1 действие
                  //цвет текста пунктов
                  ir.Style.Height = Unit.Pixel(20);
                  ir.Style.BackColor = Color.LightGray;
                  ir.Style.Font.Size = 12;
                }
                else {
                  ir = rootItem.Items.Add("");
                  ir.Style.Height = Unit.Pixel(2);
                  ir.Style.BackColor = Color.Gray;
                  ir.Style.BorderDetails.WidthTop = Unit.Pixel(1);
                  ir.Style.BorderDetails.ColorTop = Color.LightGray;
                  ir.Style.BorderDetails.WidthBottom = Unit.Pixel(1);
                  ir.Style.BorderDetails.ColorBottom = Color.LightGray;
                }
                ir.Style.BorderDetails.WidthLeft = Unit.Pixel(1);
                ir.Style.BorderDetails.ColorLeft = Color.DimGray;
                ir.Style.BorderDetails.WidthRight = Unit.Pixel(1);
                ir.Style.BorderDetails.ColorRight = Color.DimGray;
                // Only the first entry gets the dark top border; after the loop ir is the last
                // entry, which gets the dark bottom border.
                if (first) {
                  ir.Style.BorderDetails.WidthTop = Unit.Pixel(1);
                  ir.Style.BorderDetails.ColorTop = Color.DimGray;
                  first = false;
                }
              }
              // The inner loop stops one row past the group, and stepping back lets the outer
              // increment land on that row instead of skipping it.
              i--;
              ir.Style.BorderDetails.WidthBottom = Unit.Pixel(1);
              ir.Style.BorderDetails.ColorBottom = Color.DimGray;
              //Цвет фона пунктов при наведении мыши 
              uwm.HoverItemStyle.BackColor = Color.Gray;
              //цвет фона меню
              uwm.IslandStyle.BackColor = Color.LightGray;
              uwm.ItemStyle.BorderWidth = Unit.Pixel(0);
              uwm.ItemStyle.BorderStyle = BorderStyle.Solid;
              uwm.ItemStyle.Font.Size = 10;
              uwm.BorderCollapse = true;
              uwm.ItemSpacingTop = 0;
              uwm.TopAligment = TextAlignment.Left;
              uwt.Items.Add(uwm);

              // The item just added is taken as TBCustom and keyed by the group name, the same way
              // plain buttons are keyed by their id.
              TBCustom uiB111 = (TBCustom)uwt.Items[k];
              uiB111.Key = themeName;
              uiB111.Width = Unit.Pixel(24);
            }
            else {
              ImageButton btn = new ImageButton() { ToolTip = buttons[i][3], ID = buttons[i][0], ImageUrl = string.Format("images/skin/{0}.ico", buttons[i][1]) };
              // Returning false from onclick keeps the image button from posting the page back, so
              // only the script runs.
              btn.Attributes["onclick"] = string.Format("{0} return false;", buttons[i][2]);
              uwt.Items.Add(btn);
              TBCustom uiB111 = (TBCustom)uwt.Items[k];
              uiB111.Key = buttons[i][0];
              uiB111.Width = Unit.Pixel(24);
            }
          }
          else {
            uwt.Items.AddSeparator() ;
          }
          k++;
        }
      }
      catch (Exception ex) {
        Logger.Error("Ошибка построения панели инструментов ", ex);
        throw ;
      }
    }
 
    /// <summary>Получаем список строк форматирования "Select"</summary>
    /// <param name="dictName">cлoвaрь, для которого получаем строки</param>
    /// <returns>массив из 4-х строк форматирования</returns>
    public static string[] GetSelectFormats(string dictName) {
      try {
        // Four procedure calls in one batch return result sets copied in order into the none, one,
        // some and all slots; a table without rows ends in the catch and a null result.
        string[] msgText = new string[4];
        string sqlText = String.Format(@"execute get_val_1 '{0}', 'MSG_SEL_NONE',null 
                                                execute get_val_1 '{0}', 'MSG_SEL_ONE',null 
                                                execute get_val_1 '{0}', 'MSG_SEL_SOME',null 
                                                execute get_val_1 '{0}', 'MSG_SEL_ALL',null ", EscapeSqlString(dictName));

        DataSet ds = SqlCommon.ExecuteDataSet(sqlText);

        for (int tNum = 0; tNum < ds.Tables.Count; tNum++) {
          msgText[tNum] = ds.Tables[tNum].Rows[0][0].ToString();
        }
        // Only the single-selection text is reshaped: text ending in a parenthesised list keeps
        // just the part between the parenthesis and the last comma, so "Chosen (item, 1)" becomes
        // "item"; other text is kept.
        Regex regExpr = new Regex(@"^.*\((.*),.*\)$");
        if (regExpr.IsMatch(msgText[1])) {
          Match m = regExpr.Match(msgText[1]);
          msgText[1] = m.Groups[1].Value;
        }
        return msgText;
      }
      catch (Exception e) {
        Logger.Error("Ошибка получения формата строки", e);

      }
      return null;
    }
    
    /// <summary>Удаляем фаил кэшированной схемы документа</summary>
    /// <param name="docCode">код документа</param>
    public static void RemoveDocumentSchema(string docCode) {
      Logger.Debug("Удаляем если есть кэшированные схемы документа и черновика");
      // Cached schemas live under TempFolder\CACHES\SCHEMAS\<user name>\, one file per document
      // code, so only the current user's cache is touched.
      string shemaPath = string.Format("{0}\\{1}\\SCHEMAS\\{2}\\", PathProvider.TempFolder , "CACHES", UserID.Current.Name);
      string fileName = shemaPath + docCode;
      // The draft name puts "T" in front of the second underscore-separated part, so "DOC_12_A"
      // maps to "DOC_T12_A".
      string[] codeParts = docCode.Split(new char[] { '_' });
      codeParts[1] = string.Format("T{0}", codeParts[1]);
      string draftFileName = string.Join("_", codeParts);

      try {
        // Missing files are skipped without error.
        if (File.Exists(fileName)) {
          File.Delete(fileName);
          Logger.Debug(String.Format("Удалили кэшированную схему документа {0}", docCode));
        }
        if (File.Exists(shemaPath + draftFileName)) {
          File.Delete(shemaPath + draftFileName);
          Logger.Debug(String.Format("Удалили кэшированную схему черновика документа {0}", docCode));
        }


      }
      catch (Exception ex) {
        Logger.Error("Ошибка удаления кэшированной схемы документа или черновика", ex);
      }
    }

    /// <summary>Экранируем строку для вставки в SQL как строковый литерал</summary>
    protected static string EscapeSqlString(string value) {
      // Each single quote is doubled, so O'Neil becomes O''Neil inside a quoted SQL literal; null
      // stays null and formats as empty text.
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>Пропускаем в SQL только целое число, иначе NULL</summary>
    protected static string SqlNumberOrNull(string value) {
      long number;
      // The value is trimmed and must parse as a 64-bit integer. " 42 " gives "42", while "4.2",
      // "abc", null or a number beyond the long range give the literal NULL.
      if (value != null && long.TryParse(value.Trim(), out number)) {
        return number.ToString();
      }
      return "NULL";
    }

  }
}
