/*
 * Reads the client SSL certificate of the current HTTP request, so both properties need
 * HttpContext.Current to be set. SerialNumber is empty unless the certificate has a non-empty
 * subject. The expiry warning is built by BaseCryptoService only when a serial number is present,
 * from the certificate's ValidUntil and the configured number of warning days.
 */
using System.Web;
using Allabex.Core.Configuration;
using Allabex.Core.Security;

namespace WebBudget
{
	public static class CryptoService
	{
		public static string SerialNumber
		{
			get
			{
				if (HttpContext.Current.Request.ClientCertificate.Subject.Length > 0)
				{
					return HttpContext.Current.Request.ClientCertificate.SerialNumber;
				}
				return string.Empty;
			}
		}

		public static string GetWarningMessageBeforeCertEnd
		{
			get
			{
				bool showWarning = true;
				if (!Utils.IsStringEmpty(SerialNumber))
				{
					return BaseCryptoService.GetWarningMessageBeforeCertEnd("Срок действия сертификата SSL", HttpContext.Current.Request.ClientCertificate.ValidUntil, SystemSettings.Instance.NumDaysWarnBeforeCertEnd, ref showWarning);
				}
				return string.Empty;
			}
		}
	}
}
