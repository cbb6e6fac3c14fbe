using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Allabex.Core.Configuration;
using App_Code.WebSigner;

namespace WebBudget
{
	/// <summary>
	/// Подписание ЭЦП документов objcode с линками links (mode SIGN; ANALITSIGN - со сменой
	/// аналитического признака analitcode и комментарием comment) и удаление подписей (mode DELETE).
	/// Данные берутся с сервера или из файлов клиента, положенных в кэш под dataSessionId.
	/// Подпись ставит клиент (XCrypt), сервер отдает данные и сохраняет подписи через AjaxMethod.
	/// </summary>
	public class FormSign : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbObj;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormSign));

			SignerSettings settings = new SignerSettings();
			settings.Mode = Request.QueryString["mode"];
			settings.ObjCode = Request.QueryString["objcode"];
			settings.Links = Request.QueryString["links"];
			settings.AnalitCode = Request.QueryString["analitcode"];
			settings.Comment = Request.QueryString["comment"] ?? "";
			settings.SqlTable = SqlCommon.GetUserObjectPropertyValue(settings.ObjCode, "SQL_TABLE_NAME");
			settings.FilterOid = SqlCommon.GetUserObjectPropertyValue("NASTR_EDS_OID", "CHAR_VALUE");
			int.TryParse(SqlCommon.GetUserObjectPropertyValue("NASTR_EDS_PRIVATE_KEY_VALIDITY", "INT_VALUE"), out settings.SecretKeyValidity);
			settings.NumDaysWarnBeforeCertEnd = SystemSettings.Instance.NumDaysWarnBeforeCertEnd;
			settings.ServerPath = Request.PhysicalApplicationPath;

			// файлы клиента кладет в кэш под dataSessionId форма первички
			IDataForSignGetter dataGetter;
			string dataSessionId = Request.QueryString["dataSessionId"];
			if (!string.IsNullOrEmpty(dataSessionId))
				dataGetter = new DataForSignGetterFromClientFiles(WBCache.Get(dataSessionId) as Dictionary<int, string>);
			else if (settings.Mode == "ANALITSIGN")
				dataGetter = new DataForAnaliticSignGetterFromServer(settings);
			else
				dataGetter = new DataForSignGetterFromServer(settings);

			// подписи файлов (таблица IMAGES) отправляются на сервис через папку сессии
			ISignatureSaver signatureSaver;
			if (settings.SqlTable == "IMAGES")
			{
				Directory.CreateDirectory(PathProvider.Current.MapPhisical(String.Format(@"UPLOADS_GATE\TO_SERVICE\{0}\{1}", UserID.Current.Name, Session.SessionID)));
				signatureSaver = new SignatureSaverUploadService(settings.ObjCode, settings.Links);
			}
			else
				signatureSaver = new SignatureSaverServer(settings.ObjCode, settings.Links);

			WebSigner signer = new WebSigner(settings, dataGetter, signatureSaver);
			WBCache.Set(signer, Session.SessionID);

			lbObj.Text = signer.GetHtmlCodeXCryptObject(settings.ServerPath);
			ClientScript.RegisterHiddenField("sessionId", Session.SessionID);
			ClientScript.RegisterHiddenField("signerSettings", AjaxPro.JavaScriptSerializer.Serialize(settings));
		}

		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public static List<DataForSign> GetDataForSign(string sessionId)
		{
			return WebSigner.GetSigner(sessionId).GetDataForSign();
		}

		/// <summary>
		/// Сохранить подписи, поставленные клиентом; возвращает адрес протокола
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public static string Sign(string sessionId, List<DataForSign> d)
		{
			return WebSigner.GetSigner(sessionId).Sign(d);
		}

		/// <summary>
		/// Удалить подписи документов; возвращает адрес протокола
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public static string Delete(string sessionId)
		{
			return WebSigner.GetSigner(sessionId).Delete();
		}

		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public static string GetReport(string sessionId)
		{
			return WebSigner.GetSigner(sessionId).GetReport();
		}
	}
}
