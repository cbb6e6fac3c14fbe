/*
 * Wraps one named HTTP cookie for the current ASP.NET request. WriteCookie adds a sub-value to the
 * held cookie object and sends it in the response. ReadCookie looks the sub-value up in the
 * request's cookies and URL-decodes it.
 */
using System;
using System.Web;

namespace Allabex.Reports {
	public class WebRepCookie {
		#region Private

		private HttpCookie cookie;
		private string nameCookie = "";
		#endregion
		#region Public

		#region Functions
		/// <summary>
		/// Leaves cookie null, so WriteCookie works only after the name-taking constructor has
		/// created the cookie; ReadCookie needs only the name.
		/// </summary>
		public WebRepCookie() { }
		/// <param name="nameCookieP"></param>
		public WebRepCookie(string nameCookieP) {
			this.nameCookie = nameCookieP;
			this.cookie = new HttpCookie(nameCookie);
		}
		/// <param name="nameValue"></param>
		/// <param name="value"></param>
		public bool WriteCookie(string nameValue, string value) {
			// Adding an existing key appends to it, so the value reads back comma-joined. Each
			// call also resets expiry to 20 days from now and adds the cookie to the response
			// again.
			cookie.Values.Add(nameValue, value);
			cookie.Expires = DateTime.Now.AddDays(20);
			System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
			return true;
		}
		/// <param name="nameValue"></param>
		/// <param name="value"></param>
		public bool ReadCookie(string nameValue, ref string value) {
			try {
				// A missing cookie throws here and is caught as false; a missing sub-key returns
				// false directly; on false, value is left unchanged.
				if (System.Web.HttpContext.Current.Request.Cookies[this.nameCookie].Values[nameValue] != null)
					value = HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.Cookies[this.nameCookie].Values[nameValue].ToString());
				else
					return false;
			} catch (Exception) { return false; }
			return true;
		}

		#endregion
		#region Property
		/// <summary>
		/// Changing the name affects ReadCookie only; the cookie already created keeps its old
		/// name.
		/// </summary>
		public string NameCookie { get { return this.nameCookie; } set { nameCookie = value; } }
		#endregion
		#endregion

	}
}
