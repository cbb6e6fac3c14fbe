/*
 * A serializable set of public string and integer fields with an empty constructor and no logic;
 * nothing here sets, checks or reads the values.
 */
using System;

namespace App_Code.WebSigner
{
	[Serializable]
	public class SignerSettings
	{
		public string Mode;
		public string ObjCode;
		public string SqlTable;
		public string Links;
		public int ParamToOcx;
		public string FilterOid;
		public int SecretKeyValidity;
		public int NumDaysWarnBeforeCertEnd;
		public string NastrKeyId;
		public string IssuerFilter;
		public string ServerPath;
		public string XCryptVersion;
		public string TspUrl;
		public string AnalitCode;
		public string Comment;

		public SignerSettings()
		{
		}
	}
}
