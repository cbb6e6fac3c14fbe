/*
 * Builds an HTML print form for one report record and sends the browser to it. Page_Load reads the
 * record key and document type from the query string and fills a DataSet with a "data" table from
 * the document's stored print SQL and a "Header" table with the report date, the correspondent
 * name and one FooterN column per footer line. It serialises the DataSet to XML and runs XSLT
 * templates over it, writing each result as a UTF-16 .htm file in a folder named from the current
 * date and time. For DOCUMENTS_FNREP it writes five pages, otherwise one, and then redirects to
 * the main page.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Encoding = System.Text.Encoding;
using System.Text;

using Allabex.Core.Repmaker;

namespace WebBudget
{
    public class SVod28n : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected new System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }

        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }

        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the response as non-cacheable, so each request reruns the queries and rebuilds
            // the files.
            Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            var lastconn = new SqlConnection(UserID.Current.ConnectionString);
            string current = Request.QueryString["stDoc"];
            // The document name becomes part of the output file name, so any name with characters
            // that are invalid in a file name is rejected before it reaches the file system.
            if (current != null && current.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Недопустимое имя документа", "stDoc");
            
            string[] arg_print = new string[Request.QueryString["print"].Split(',').Length];
            arg_print = Request.QueryString["print"].Split(',');
            // Parsing the first comma-separated value as a long and formatting it back means only
            // a normalised integer goes into the SQL below: " 0042" becomes "42", and non-numeric
            // text throws FormatException.
            arg_print[0] = long.Parse(arg_print[0]).ToString();

            DataSet ds = new DataSet("ds");

            string cmdtext = SqlCommon.GetUserObjectPropertyValue(current, "PRINT_SELECT_RECORDS_SQL");
            // The stored print query uses the [nLink] placeholder for the record key.
            cmdtext = cmdtext.Replace("[nLink]", arg_print[0]);
            // Each double quote in the stored SQL becomes two single quotes, so "x" turns into
            // ''x''.
            cmdtext = cmdtext.Replace("\"", "''");

            ds = SqlCommon.ExecuteDataSet(cmdtext); //Выполняем запрос MSSQL, заранее подготовленный
            // The table is renamed because the XSLT templates select the elements named by the
            // table names.
            ds.Tables[0].TableName = "data";

            // Style 104 formats date_in as dd.mm.yyyy, and name is the first s_corr name whose
            // link matches the report's corr_in.
            var gov = SqlCommon.ExecuteDataSet("select [date_in]=convert(varchar(10), date_in, 104),[name]=(select top 1 name from s_corr where link =reports.corr_in)  from REPORTs where link=" + arg_print[0]);

            // Copy is needed because a DataTable that already belongs to one DataSet cannot be
            // added to another.
            ds.Tables.Add(gov.Tables[0].Copy());
            ds.Tables[1].TableName = "Header";
            // DOCUMENTS_FNREP1 uses the v_fnrep1 templates, and every other document,
            // DOCUMENTS_FNREP included, uses v_fnrep.
            string xsltName = "v_fnrep"; if (current == "DOCUMENTS_FNREP1") xsltName = "v_fnrep1";

            string bottoma = SqlCommon.GetUserObjectPropertyValue(current, "NASTR_XL_FOOTER");
            // Apostrophes are doubled so the footer fits inside the SQL string literal, and a
            // missing footer setting is passed as an empty string; dbo.ReplaceRepVars returns the
            // footer after its own substitutions.
            bottoma = SqlCommon.GetScalar(String.Format("select dbo.ReplaceRepVars('{0}')", (bottoma ?? String.Empty).Replace("'", "''")));
            bottoma = NewLib.replaceCsIS(bottoma, "Today2", NewLib.dateprop1(DateTime.Now, true, true));
            bottoma = NewLib.replaceCsIS(bottoma, "Today", NewLib.dateprop1(DateTime.Now, false, false));

            // Turning CRLF into LF lets the split below give lines without a trailing CR, so
            // "A\r\nB" gives Footer1 = "A" and Footer2 = "B".
            bottoma = bottoma.Replace(Convert.ToChar(13).ToString() + Convert.ToChar(10).ToString(), Convert.ToChar(10).ToString());
            
            var rrr = bottoma.Split(Convert.ToChar(10));
            // Footer columns are added even when the header query returned no row, but values are
            // written only to the first header row.
            for (int I = 0; I < rrr.Length; I++)
            {
                ds.Tables[1].Columns.Add();
                ds.Tables[1].Columns[ds.Tables[1].Columns.Count - 1].ColumnName = "Footer" + (I + 1).ToString();

                if (ds.Tables[1].Rows.Count > 0)
                    ds.Tables[1].Rows[0]["Footer" + (I + 1).ToString()] = rrr[I];
            }

            XmlDocument doc = new XmlDocument();
            // GetXml names the root after the DataSet ("ds") and each row element after its table
            // ("data", "Header"), which is the shape the templates read.
            doc.LoadXml(ds.GetXml());
            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            StringBuilder sb = new StringBuilder();
            TextWriter tw = new StringWriter(sb);
            // The folder name comes from the current culture's short date and time, with dots and
            // colons replaced, so requests in the same minute share a folder and overwrite each
            // other's files.
            string folderrr = DateTime.Now.ToShortDateString().Replace('.', '_') + "_" + DateTime.Now.ToShortTimeString().Replace(':', '_');
            if (current == "DOCUMENTS_FNREP")
            {
                myXslTrans.Load(Server.MapPath(String.Format("templates\\{0}_1.xslt", xsltName)));
                FileInfo tf = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + "_1.htm");
                // Any file left by an earlier request in the same minute is deleted before the new
                // one is written.
                if (tf.Exists) tf.Delete();
                myXslTrans.Transform(doc, null, tw);
                // The transform output escapes <br/> as character references, so those are turned
                // back into real line-break tags before saving.
                File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + "_1.htm", sb.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));

                myXslTrans.Load(Server.MapPath(String.Format("templates\\{0}_2.xslt", xsltName)));
                tf = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + "_2.htm");
                if (tf.Exists) tf.Delete();
                // tw writes into sb, so clearing sb before each later transform keeps pages from
                // running together.
                sb.Length = 0;
                myXslTrans.Transform(doc, null, tw);
                File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + "_2.htm", sb.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));

                myXslTrans.Load(Server.MapPath(String.Format("templates\\{0}_3.xslt", xsltName)));
                tf = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + "_3.htm");
                if (tf.Exists) tf.Delete();
                sb.Length = 0;
                myXslTrans.Transform(doc, null, tw);
                File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + "_3.htm", sb.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));

                myXslTrans.Load(Server.MapPath(String.Format("templates\\{0}.xslt", xsltName)));
                tf = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + ".htm");
                if (tf.Exists) tf.Delete();
                sb.Length = 0;
                myXslTrans.Transform(doc, null, tw);
                File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + ".htm", sb.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));

                // The tabstrip page also comes from the same XML document.
                myXslTrans.Load(Server.MapPath("templates\\tabstrip.xslt"));
                tf = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + "tabstrip.htm");
                if (tf.Exists) tf.Delete();
                sb.Length = 0;
                myXslTrans.Transform(doc, null, tw);
                File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + "tabstrip.htm", sb.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));
            }
            else
            {
                myXslTrans.Load(Server.MapPath(String.Format("templates\\{0}.xslt", xsltName)));
                FileInfo tf = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + ".htm");
                if (tf.Exists) tf.Delete();
                myXslTrans.Transform(doc, null, tw);
                File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + ".htm", sb.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));
            }

            Response.Redirect(PathProvider.Current.MapUserVirtualPrint(@"HTMLREPS\" + xsltName + @"\" + folderrr) + "\\" + current + ".htm");
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion

    }
}
