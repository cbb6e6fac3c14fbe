/*
 * Builds the main navigator page. A request carrying an "action" parameter is answered as a JSON
 * endpoint: the posted node is converted by GetJsonData, written to the response, and the response
 * ends. Otherwise the page title gets the version and user names, the main-menu toolbar is built,
 * and several client arrays are registered. These hold dates, toolbar items, user and account
 * info, message counts, the agent interval and desktop settings. SetUserInfo derives the user
 * record from the account table, and nodeJSON formats one tree node as single-quoted JSON-like
 * text.
 */
using Allabex.Core;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.MessageManager;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Webservice.Lib;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
	public partial class Navigator : System.Web.UI.Page
	{
        protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }

        protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)Context.ApplicationInstance; } }

        protected System.Web.UI.HtmlControls.HtmlForm Form1;

		/// <summary>
		/// Получение элеметов навигатора
		/// 2016-05-19
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{

			this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			//если запрос с формы навигатора за получением JSON
			if (Request["action"] != null)
			{
				// The posted "node" form value is passed as is, and the string returned by
				// GetJsonData is the whole response body.
				string NodeRelID = GetJsonData(Request.Form["node"]);

				Response.Write(NodeRelID);

				// Response.End stops page processing, so neither the title, the toolbar nor the
				// client arrays are produced for JSON requests.
				Response.End();
			}

			//заполняем заголовок страницы версией и информацией о пользователе
            Header.Title = string.Format("{2} ({0}) :: ({1})", "13.1.1.6515", UserID.Current.Name, UserID.Current.ComplexName);

			//устанавливаем тулбар
			ExtToolBar extTB = new ExtToolBar("MAIN_MENU", BaseToolbarAdapter.Visible.Yes);

			// The current, begin and end dates of the operational day come from this one instance
			// and are each converted from YMD format.
			UserSqlDates usd = UserSqlDates.Instance;
			ClientScript.RegisterArrayDeclaration("_dc", JsonConvert.SerializeObject(Request.QueryString["d"], new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }));
            ClientScript.RegisterArrayDeclaration("_dn", JsonConvert.SerializeObject(ConfigurationManager.AppSettings["DaysPreChange"]));
            ClientScript.RegisterArrayDeclaration("_tb", JsonConvert.SerializeObject(extTB.extItemsTB));            
			ClientScript.RegisterArrayDeclaration("_cd", JsonConvert.SerializeObject(Utils.GetShowDate())); //Дата блокировки документов
			ClientScript.RegisterArrayDeclaration("_d1", JsonConvert.SerializeObject(CustomDateTime.ConvertToDMYP(usd.Current, CustomDateTime.DF.YMD))); //Текущий операционный день (base_day)
			ClientScript.RegisterArrayDeclaration("_d2", JsonConvert.SerializeObject(CustomDateTime.ConvertToDMYP(usd.Begin, CustomDateTime.DF.YMD))); //Начало текущей операционной даты
			ClientScript.RegisterArrayDeclaration("_d3", JsonConvert.SerializeObject(CustomDateTime.ConvertToDMYP(usd.End, CustomDateTime.DF.YMD)));  //Конец текущей операционной даты
			ClientScript.RegisterArrayDeclaration("_ui", JsonConvert.SerializeObject(SetUserInfo())); //Информация о пользователе

            //Чтение информации о типе и колчиество сообщений (Тип - 0 - информационный, 1- администратора), (Количество >=0 добавляется перед тектом [max 10])
            ClientScript.RegisterArrayDeclaration("_mi",
                JsonConvert.SerializeObject(
                    DomainProxy<MessageDBInfo>.ExecuteCommand(
                        new DomainCommand<MessageDBInfo>(new MessageManagerAdapter().GetDBInfo),
                        CommandArgumentsBuilder.Create()))); //Информация о сообщениях

            ClientScript.RegisterArrayDeclaration("_mt", JsonConvert.SerializeObject(UsersSettings.GetObjPropValue("NASTR_PM_AGENT_INTERVAL", "INT_VALUE", 0)));
            ClientScript.RegisterArrayDeclaration("_dt", JsonConvert.SerializeObject(Desktop.Settings));

		}

        /// <summary>
        /// Заполнения информации о пользователе.
        /// Если пользователю не назначен счет, то в роли счета ставим 0,
        /// Счет будет определен после назначения первого счета
        /// 22-01-2020
        /// </summary>        
        private UsersInfo SetUserInfo()
        {
            // Only the first table of the loaded outcome is used below.
            CommandArguments ca = CommandArgumentsBuilder.Create(new object[] { null, true });
            DataTable dtAcc = DomainProxy<UserInfoOutcome>.ExecuteCommand(
                       new DomainCommand<UserInfoOutcome>(new UserInfoAdapter().LoadOutcome), ca).Data.Tables[0];

            string user = UserID.Current.Name;
            // A user with no accounts gets IsNoneRel set and only a name and admin flag, and no
            // account fields.
            if ((dtAcc == null) || (dtAcc.Rows.Count == 0))
            {
                return new UsersInfo
                {
                    IsNoneRel = true,
                    Name = user,
                    IsAdmin = UserID.Current.Adm == 1
                };
            }
            else
            {                
                // The first row serves as the result carrier: its ACCOUNT and CACCOUNT cells are
                // overwritten in the DataTable with the values from the row marked DEFAULT=1.
                DataRow row = dtAcc.Rows[0];
                DataRow[] rows = dtAcc.Select("[DEFAULT]=1");
                // The default account gets a leading "0", so "12345" becomes "012345". With no
                // default row the account is the number 0.
                row["ACCOUNT"] = rows.Length == 0 ? (object)0 : "0" + Utils.CellValue(rows[0], "ACCOUNT");
                row["CACCOUNT"] =  rows.Length == 0 ? "Не задан" : Utils.CellValue(rows[0], "CACCOUNT");
                // A default row whose CACCOUNT is empty also shows the "not set" placeholder, not
                // an empty string.
                row["CACCOUNT"] = Utils.IsStringEmpty(row["CACCOUNT"]) ? "Не задан" : row["CACCOUNT"];
                return new UsersInfo
                {
                    Name = user,
                    IsNoneRel = false,
                    IsAdmin = UserID.Current.Adm == 1,
                    rowInfo = row,
                    account = Utils.CellValue(row, "ACCOUNT"),
                    caccount = Utils.CellValue(row, "CACCOUNT"),
                    Corr = Utils.CellValue(row, "CCORR"),
                    CorrName = Utils.CellValue(row, "CORR_N")
                };
            }
        }

        /// <summary>
        /// Метод создает JSON-узел навигатора
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string nodeJSON(NavigatorNode item, string expandedNodes, bool expandNode)
        {
            // A null node yields a fixed leaf with id -1 and the no-access icon.
            if (item == null)
            {
                return "{'id':'-1','text':'Нет доступа','leaf':1,'iconCls':'nav_ic_access_no'}";
            }

            bool isFold = item.IsFold;
            // The icon class is "nav_ic_" followed by the lower-cased image name, so "Folder"
            // gives "nav_ic_folder".
            string icon = string.Format("nav_ic_{0}", item.Image.ToLower());

            // In the name, single quotes become double quotes, CR becomes a space and LF is
            // removed, so "Plan 'A'\r\n" turns into Plan "A" followed by a space and cannot end
            // the single-quoted text.
            string name = item.Name;
            // The id combines RelID and Link, as in "RelID,Link". Folders get leaf 0, and expanded
            // is true either when expandNode is set or when Link appears in expandedNodes.
            return string.Format("{{'id':'{0},{5}','text':'{1}','leaf':{2},'iconCls':'{3}','expanded':{4},'x_link':'{5}', 'x_nodetype':'{6}', 'x_linkvar':'{7}', 'x_objCode':'{8}', 'x_image':'{9}'}}",
                                                    item.RelID,
                                                    name.Replace("'", "\"").Replace("\r", " ").Replace("\n", ""),
                                                    isFold ? 0 : 1,
                                                    icon,
                                                    expandNode ? "true" : Utils.ExistInStrArray(expandedNodes, item.Link).ToString().ToLower(),
                                                    item.Link,
                                                    item.NodeSType,
                                                    item.Link_Var,
                                                    item.Code,
                                                    item.Image.ToLower());
        }
	}
}
