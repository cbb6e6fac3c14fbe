/*
 * Loads the file rows attached to a document record through the GZW_SELECT_DOC_FILES procedure and
 * copies their columns into parallel string arrays exposed as read-only properties. The
 * constructor must load first and fill second, because the fill sizes its arrays from the loaded
 * table. The mode number is passed to the procedure and also decides which columns the fill reads.
 * The raw table stays public in files for callers that need columns the arrays do not carry.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using AjaxPro;

using log4net;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
	public class DocumentFiles
	{
		/// <summary>
		/// Parallel arrays: entry i in each array describes row i of files, and all five are
		/// allocated with the table's row count.
		/// </summary>
		private string[] filePath;
		private string[] fileName;
		private string[] fileDate;
		private string[] fileNumber;
		private string[] fileDocNumber;
		public DataTable files;

		public string[] FilePath
		{
			get { return filePath; }
		}
		public string[] FileName
		{
			get { return fileName; }
		}
		public string[] FileDate
		{
			get { return fileDate; }
		}
		public string[] FileNumber
		{
			get { return fileNumber; }
		}
		public string[] FileDocNumber
		{
			get { return fileDocNumber; }
		}

		public DocumentFiles(int link, int mode)
		{
			LoadFilesData(link, mode);
			FillFilesData(mode);
		}


		private void LoadFilesData(int link, int mode)
		{
			try
			{
				SqlParameter paramLink = new SqlParameter("@nLink", link);
				SqlParameter paramMode = new SqlParameter("@nMode", mode);

				SqlParameter[] paramArray = {paramLink, paramMode};

				// The procedure name and both parameters are turned into command text, which is
				// then run as CommandType.Text with the current user's connection string and
				// timeout.
				string query = ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_DOC_FILES", paramArray);

				DataSet ds = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.Text, query, UserID.Current.CommandTimeout, UserID.ConnStartSQL);

				files = ds.Tables[0];

			}
			catch (SqlException ex)
			{
				// Appends the procedure, message and line of the SQL error to HelpLink as HTML
				// before rethrowing, so those details travel with the exception.
				ex.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
				throw ex;
			}

		}

		private void FillFilesData(int mode)
		{
			int rowsCount = files.Rows.Count;

			filePath = new string[rowsCount];
			fileDate = new string[rowsCount];
			fileNumber = new string[rowsCount];
			fileDocNumber = new string[rowsCount];
			fileName = new string[rowsCount];

			for (int i = 0; i < files.Rows.Count; i++)
			{
				filePath[i] = files.Rows[i]["FILE_PATH"].ToString();
				// Column choice by mode: 3 fills only FILE_PATH; 31 skips the default branch and
				// takes the date, the number and, from the TYPE column, the name; 32 and every
				// other mode take FILE_DATE and FILE_NAME. Arrays a mode does not touch keep null
				// entries, so with mode 3 FileDate[0] is null.
				switch (mode)
				{
					case 3: break;
					case 31: break;
					default:
						fileDate[i] = files.Rows[i]["FILE_DATE"].ToString();
						fileName[i] = files.Rows[i]["FILE_NAME"].ToString();
						break;
				}

				if (mode == 31)
				{
					fileDate[i] = files.Rows[i]["FILE_DATE"].ToString();
					fileNumber[i] = files.Rows[i]["FILE_NUMBER"].ToString();
					// FileName returns the fileName array itself, so writing through the property
					// fills the same array.
					FileName[i] = files.Rows[i]["TYPE"].ToString();

				}

				if (mode == 32)
				{
					fileDate[i] = files.Rows[i]["FILE_DATE"].ToString();
					FileName[i] = files.Rows[i]["FILE_NAME"].ToString();
				}
			}
		}

	}
}
