/*
 * Routes a navigator node to the form that opens it. The gate link from the query string is
 * resolved to an object id, whose properties and form schema are then loaded. Depending on object
 * code, node type, varlink and the schema's OBJECT_INIT_METHOD, the page redirects to FormAccState
 * or A_FormDocList, or registers a startup script that runs the init functions and closes the
 * window.
 */
using System;
using System.Data.SqlClient;

using WebBudget;
using Microsoft.ApplicationBlocks.Data;

// подключим необходимые пространства имен для работы с таблицами и графическими элементами
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

// подключим работу с сессионным объектом
using System.Web.SessionState;
using System.Security.AccessControl;


namespace WebBudget
{
	///<summary>
	///	Summary description for ProxyNavigator.
	///</summary>
	public class ProxyNavigator : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlHead Wait;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		//---------------------------------------------------------------------------
		protected void Page_Load(object sender, System.EventArgs e)
		{
			string gateLink = Request.QueryString["link"];
			string sRn = Request.QueryString["rn"];
			string nodeType = Request.QueryString["nodetype"];
            string varLink = Request.QueryString["varlink"];

			// A missing, empty or non-integer link stops the page with an exception. Only the
			// parsed integer goes into the query.
			if( Utils.IsStringEmpty( gateLink ) )
			{
				throw new Exception( "Пустое значение gateLink" );
			}

			int gateLinkValue;
			if( !int.TryParse( gateLink.Trim(), out gateLinkValue ) )
			{
				throw new Exception( "Некорректное значение gateLink" );
			}

			string findObjByGate = string.Format("SELECT object FROM gate WHERE link = {0}", gateLinkValue);
			// res is the gate's object id. It is used to load the properties and is passed on as
			// the go parameter.
			string res = SqlCommon.GetScalar( findObjByGate );

			ObjectProperties objProps = ObjectProperties.ByObjectID( res ); // считываем свойства объекта в класс с помощью запроса к реестру метаданных
			if( objProps == null )
			{
				throw new Exception( string.Format( "Не определены свойства объекта для [{0}]", res ) );
			}

			FormSchema schema = FormSchema.GetSchema( objProps.Code );
			if( schema == null )
			{
				throw new Exception( string.Format( "Не определена схема для [{0}]", objProps.Code ) );
			}

            // Account-state objects opened from a node whose type starts with NODE_VRNAS, ignoring
            // case and surrounding spaces, and that carry a varlink go straight to FormAccState in
            // mode ac. A fresh rn from 0 to 999999 is generated for that call.
            if (Utils.IsStringsEqual("DOCUMENTS_ACCSTATE", objProps.Code)
                && nodeType.Trim().ToUpper().IndexOf("NODE_VRNAS") == 0 && !Utils.IsStringEmpty(varLink))
            {
                int rnd = new Random().Next(1000000);
                string s_rn = rnd.ToString();

                string strUrl = string.Format("FormAccState.aspx?dt={0}&dl={1}&rn={2}&dm=ac", objProps.Code, varLink, s_rn);
                // Response.Redirect with a single argument ends the response.
                Response.Redirect(strUrl);
                return;
            }

			string objInit = schema.ValueInSchemaProperties( "OBJECT_INIT_METHOD" );

			// && binds tighter than ||. The list page opens when there is no init method, or when
			// the node type is NODE_SQUERY_FILTER_ARM and varlink is set. An init method with
			// NODE_SQUERY_FILTER_ARM and an empty varlink therefore falls through.
			if(	Utils.IsStringEmpty( objInit ) || Utils.IsStringsEqual( nodeType, "NODE_SQUERY_FILTER_ARM" ) && !Utils.IsStringEmpty( varLink ) )
			{
				Response.Redirect(string.Format("A_FormDocList.aspx?link={0}&rn={1}&go={2}&nt={3}&vl={4}", gateLink, sRn, res, nodeType, varLink));
				return;
			}

			string pvsFunc = XMLParserUserFunction.PseudoFunctions( objInit );
			// The init method is turned into a call list and split on the separator, with empty
			// parts dropped.
			string[] pvsLinesInit = pvsFunc.Split( new string[]{";HacksSeparatorFunction();"}, StringSplitOptions.RemoveEmptyEntries );

			for( int i = 0; i < pvsLinesInit.Length; i++ )
			{
				if( !Utils.IsStringEmpty( pvsLinesInit[i] ) )
				{
					// просмотрим функции выполняемые при запуске ОИМ
					switch( pvsLinesInit[i].Split( new string[]{"#parameterstart#"}, StringSplitOptions.None )[0].ToLower() )
					{
							// если найдена точка входа в функцию, выполняющую отчет, выполним скрипт на JavaScript

						case "boexecshow":
							// The function name is the text before #parameterstart#, lowercased.
							// Every startup script here uses the key OIM, and a key registers only
							// once per page, so only the first script in a request takes effect.
							RegisterStartupScript(
								"OIM",
								string.Format(
@"<script>window.close();var rn = Math.round(Math.random() * 1000000);window.open('FormAccState.aspx?dt={0}&dl=&rn='+rn+'&dm=bo', '_blank', SettingsEditWindow());</script>",
								objProps.Code));
							// continue skips the generic script for this call.
							continue;
							
						case "grosbuhshow":
							RegisterStartupScript(
								"OIM",
								string.Format(
@"<script>window.close();var rn = Math.round(Math.random() * 1000000);window.open('FormAccState.aspx?dt={0}&dl=&rn='+rn+'&dm=gb', '_blank', SettingsEditWindow());</script>",
								objProps.Code));
							continue;

						case "dispenselist":
						case "accstatelist":
							// Both names open the document list, and the redirect ends the
							// response.
							Response.Redirect(string.Format("A_FormDocList.aspx?link={0}&rn={1}&go={2}&nt={3}&vl={4}", gateLink, sRn, res, nodeType, varLink));
							continue;
					}

					// Any other function converts the whole init method, not just this call, into
					// JavaScript that closes the window after it runs.
					string s = XMLParserUserFunction.JSFunctionsFromXML( objInit );

					RegisterStartupScript( "OIM", "<script>" + s + ";window.close();</script>" );
				}

			}

		}
	}
}
