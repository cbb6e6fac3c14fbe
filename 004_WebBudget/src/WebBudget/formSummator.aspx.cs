/*
 * Shows a Summator result as a read-only grid. On the first request, setup values come from a
 * cache entry named by idc, and a Summator is built, analysed and stored under a random key. Later
 * requests pass that key as srn and reuse it. InitWebForm orders the columns: service columns, key
 * columns, value columns, the count, then the sum columns.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;


using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Allabex.Core.MetaData;
using Allabex.Core.Configuration;
using ExtJSPattern;

namespace WebBudget
{
    /// <summary>
    /// Summary description for WebForm1.
    /// </summary>
    public partial class FormSummator : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        #region Web Form Designer generated code
        /// <summary>
        /// Set by Page_Load before InitWebForm reads it.
        /// </summary>
        private Summator summator;
        /// <summary>
        /// Hex cache key of the current summator; it arrives as srn and is sent back to the client
        /// as _summRN.
        /// </summary>
        private string rn;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
           
            rn = Request.QueryString["srn"];
            if (Utils.IsStringEmpty(rn))
            {
                StringDictionary sd = WBCache.Get(Request.QueryString["idc"]) as StringDictionary;
                if (sd == null)
                    throw new Exception("Не извлечены из кеша начальные параметры сумматора");

                // StringDictionary returns null for an absent key, so missing setup values reach
                // the Summator constructor as null.
                string sett = sd["setts"]; 
                string lpid = sd["lpID"];
                string srcrows = sd["docData"];
                string cells = sd["links"];

                summator = new Summator(
                    lpid,
                    srcrows,
                    sett,
                    cells);
                
                summator.Analize();
                // The key is 128 random bits written as hex, so keys of different summators
                // do not collide and cannot be predicted.
                byte[] rnd = new byte[16];
                RandomNumberGenerator.Create().GetBytes(rnd);
                // The 16 bytes become 32 hex digits once the dashes are removed, as in 0A-1B
                // turning into 0A1B.
                rn = BitConverter.ToString(rnd).Replace("-", "");
                WBCache.Set(summator, "summator" + rn, WBCache.MODE.INPROC_FILES);
            }
            else {
                
                // Both branches use the INPROC_FILES cache mode, so a key created in the branch
                // above finds its entry here.
                summator = WBCache.Get("summator" + rn, WBCache.MODE.INPROC_FILES) as Summator;
                if( summator == null ) 
                    throw new Exception("Не извлечен из кеша сумматор");
            }
            InitWebForm();
        }

        /// <summary>
        /// init
        /// </summary>
        private void InitWebForm()
        {
            ExtGridModel gridModel = new ExtGridModel(summator.Result);
            ExtColumnModel columnModel = gridModel.ExtColumnModelOBJ;
    
            // закрываем редактирование всех колонок
            foreach (ExtColumn item in gridModel.ExtColumnModel)
            {
                item.editable = false;
                // A sum column's id is the source column id plus six more characters. Its header
                // becomes ИТОГ with the title of the id minus those last six characters, and every
                // other column keeps its own title.
                item.header = !summator.ColumnsSumma.Contains(item.id) ?
                    summator.ColumnTitle(item.id) :
                    "ИТОГ (" + summator.ColumnTitle(item.id.Substring(0, item.id.Length - 6)) + ")";
            }

            // Обрабатываем колонки специфического фильтра
            // [0] "summator_picter"
            // [1] "summator_picter_mode"
            // [2] "summator_rowidx"
            // [3] "summator_count"

            // Скрываем сервисные колонки
            ExtColumn column = columnModel.MoveExtColumn("summator_picter", 0);
            column.hidden = true;

            // 1-я колонка
            column = columnModel.MoveExtColumn("summator_picter_mode", 1);
            column.crenderer = "extColumn_image";
            column.imgData = ",images/icons/sigma.png,images/icons/sigma.png";
            column.width = 30;

            // 2-я  колонка НЕвидна
            columnModel.ByName("summator_rowidx").hidden = true;
            
            // 3-я и 4-я колонки отображаются значения
            column = columnModel.ByName("summator_count");
            column.width = 50;
            column.header = "Кол-во";
            column.align = "center";

            // переотображаем в пользовательские колонки
            int i = 2; // 0,1,2,3 системные (2 - unvisible)

            // key com -> value com -> ord
            for (int col = 0; col < summator.ColumnsShow.Count; col++)
            {
                // замещаем
                if (Utils.IsStringsEqual(summator.ColumnsMode[col], (int)Summator.INFOMODE.KEYCOM))
                    columnModel.MoveExtColumn(summator.ColumnsShow[col].ToString(), i++);
            }

            // value com 
            for (int col = 0; col < summator.ColumnsShow.Count; col++)
            {
                // ColumnsMode and ColumnsShow are read by the same index. Key columns take
                // positions from 2 upward, then value columns continue the same counter, so both
                // groups keep their order from ColumnsShow.
                if (Utils.IsStringsEqual(summator.ColumnsMode[col], (int)Summator.INFOMODE.VALUECOM))
                    columnModel.MoveExtColumn(summator.ColumnsShow[col].ToString(), i++);
            }

            // The count column goes right after the last key or value column.
            columnModel.MoveExtColumn("summator_count", i++);

            // обработаем summa
            for (int col = 0; col < columnModel.itemsColumnModel.Count; col++)
            {
                ExtColumn ec = columnModel.itemsColumnModel[col];
                // Sum columns, found by id in ColumnsSumma, take the next positions after the
                // count and are right-aligned.
                if (summator.ColumnsSumma.Contains(ec.id))
                {
                    columnModel.MoveExtColumn(ec.id, i++);
                    ec.align = "right";
                }
            }

            // data client source
            gridModel.ID = "grid";
            gridModel.ArrData = ExtGridModel.GetArrayData(summator.Result, gridModel.ExtColumnModelOBJ);
            gridModel.m_sourceMode = ExtGridModel.SOURCEMODE.CLIENT;
            ClientScript.RegisterArrayDeclaration("_grModel", UtilsConvert.ConvertJsonNS(gridModel));

            // идентифицируем на каждую сумму (чтобы снова сумматор мог открыть и завернуть данные по ключу)
            ClientScript.RegisterArrayDeclaration("_summRN", UtilsConvert.ConvertJsonNS(rn));
        }
        #endregion
    }


}
