using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
  /// <summary>
  /// Страница выбора варианта печати.
  /// Параметры URL (corrMap, repGen, repNum, mode, nMode, cShablon, print) передаются адресату,
  /// выбранный вариант печати сохраняется в кэше:
  ///
  /// corrMap - соответствие корректировок (таблица БД CORRECT_MAP, столбец nCode).
  ///
  /// repGen - вид отчета (Form - по субъектам РФ, Mun_form - по муниципалитетам);
  /// 
  /// repNum - номер/код отчета (для форм #1 - "RepGraph", #2 - "RepGraphB", #3 - "RepGraphC");
  ///
  /// mode -
  ///   параметры выборки периодов кассовых расходов для данных из отчетов ОФ ОМСУ:
  ///   mh - месяц(мес) + год(мес);
  ///   kh - квартал(кв) + год(кв);
  ///   yh - год(год);
  ///   cm - год(мес) + год(мес);
  ///   cq - год(кв) + год(кв);
  ///   cy - год(год) + год(год)
  ///   или
  ///   параметры для данных из отчетов ЭФ:
  ///   1 - Отчет без детализации, 0 - Детальные строки отчета
  ///
  /// nMode -
  ///   параметры выборки периодов кассовых расходов для данных из отчетов ОФ ОМСУ:
  ///   m - год(мес),
  ///   q - год(кв),
  ///   y - год(год)
  ///   или
  ///   параметры для данных из отчетов ЭФ:
  ///   0 - на дату, 1 - на период
  ///
  /// cShablon - указатель, отображается ли колонка "Наименование",
  ///
  /// print - печать таблицы или матрицы (1 - матрица, 0 - таблица).
  /// </summary>
  public partial class ChoicePrintVariant : System.Web.UI.Page
  {
    private string corrMap;
    private string repGen;
    private string repNum;
    private string mode;
    private string nMode;
    private string cShablon;
    private string print;

    private string addr;

    protected void Page_Load(object sender, EventArgs e)
    {
      corrMap = Request.QueryString["corrMap"];
      repGen = Request.QueryString["repGen"];
      repNum = Request.QueryString["repNum"];
      mode = Request.QueryString["mode"];
      nMode = Request.QueryString["nMode"];
      print = Request.QueryString["print"];
      cShablon = Request.QueryString["cShablon"];

      // All incoming parameters are passed on unchanged to reportCreate.aspx through
      // redirect.html, with message1=1 added.
      addr = string.Format("redirect.html?addr=reportCreate.aspx&corrMap={0}&repGen={1}&repNum={2}&mode={3}&nMode={4}&cShablon={5}&print={6}&message1=1",
        corrMap, repGen, repNum, mode, nMode, cShablon, print
        );

      try
      {
        // Response.Redirect ends the request with ThreadAbortException, so the code after it does
        // not run. The catch below rethrows it.
        if (WBCache.Get("PrintVariants") == null)
        {
          WBCache.Set(null, "SelectedPrintVariants");
          Response.Redirect(addr);
        }

        // Variants are separated by '\r' and written as "name:value", with '\n' trimmed.
        // "A:1\r\nB:2" gives A→1 and B→2.
        string[] arrPrintVariants = WBCache.Get("PrintVariants").ToString().Split('\r');
        WBCache.Set(null, "SelectedPrintVariants");

        int lenArrPrintVariants = arrPrintVariants.Length;

        string printVariant;
        string[] strMas;

          // A single entry is chosen without asking. Its value is the part after the first colon,
          // or the whole line if there is none, so "a:b:c" yields "b".
          if (lenArrPrintVariants == 1)
          {
            printVariant = arrPrintVariants[0].Trim('\n');
            if (arrPrintVariants[0].IndexOf(':') > -1)
            {
              string afs = arrPrintVariants[0].Trim('\n');
              strMas = afs.Split(':');
              printVariant = strMas[1];
            }
            WBCache.Set(printVariant, "SelectedPrintVariants");
            WBCache.Set(null, "PrintVariants");

            Response.Redirect(addr);
          }

          int i = 0;
          foreach (string str in arrPrintVariants)
          {
            string printStr = str.Trim('\n');
            string[] varStr = printStr.Split(':');

            // With several entries, lines that do not split into exactly two parts get no button.
            if (varStr.Length == 2)
            {
              string var = varStr[1];

              string varName = varStr[0];

              Button btnVar = new Button();
              // The index keeps IDs unique when values repeat. Button_Click takes the text between
              // the first two '|', so a value must not contain '|'.
              btnVar.ID = string.Format("btn|{0}|{1}", var, i);
              btnVar.Text = varName.Trim();
              btnVar.Style[HtmlTextWriterStyle.TextAlign] = "center";
              btnVar.Style[HtmlTextWriterStyle.BackgroundColor] = "#e0e0e0";
              btnVar.Style[HtmlTextWriterStyle.BorderColor] = "#404040";
              btnVar.Style[HtmlTextWriterStyle.BorderStyle] = "solid";
              btnVar.Style[HtmlTextWriterStyle.BorderWidth] = "1px";
              btnVar.Style[HtmlTextWriterStyle.Width] = "250px";
              btnVar.Style[HtmlTextWriterStyle.Height] = "25px";
              btnVar.Style[HtmlTextWriterStyle.Left] = "10px";
              // Buttons are stacked 27px apart from 50px, so the third one (i = 2) sits at 104px.
              btnVar.Style[HtmlTextWriterStyle.Top] = (50 + (i * 27)).ToString() + "px";
              btnVar.Style[HtmlTextWriterStyle.Position] = "relative";
              

              // Buttons are rebuilt on every load, including the postback, which lets the click
              // event find its control. PrintVariants must still be cached at that point.
              btnVar.Click += new EventHandler(Button_Click);

              pnContainer.Style[HtmlTextWriterStyle.Width] = "300px";
              pnContainer.Controls.Add(btnVar);

              i++;
            }
            
          }

      }
      catch (Exception ex)
      {
        ex.HelpLink += string.Format("Ошибка выбора варианта печати");
        throw ex;
      }

    }

    /// <summary>
    /// Runs after Page_Load has rebuilt addr. The chosen value is stored and the list cleared, so
    /// the next visit goes straight through.
    /// </summary>
    protected void Button_Click(object sender, EventArgs e)
    {
      Button btnVar = sender as Button;
      string varID = btnVar.ID;
      string[] varStr = varID.Split('|');
      string var = varStr[1];
      WBCache.Set(var, "SelectedPrintVariants");
      WBCache.Set(null, "PrintVariants");

      Response.Redirect(addr);
    }
    
  }
}
