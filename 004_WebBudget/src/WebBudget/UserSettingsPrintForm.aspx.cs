/*
 * Builds a printable HTML page from a List<String[]> that Page_Load reads from WBCache under
 * "printData" on the first request. Render writes the whole page itself, and the first element of
 * row 0 selects the layout. "PrintAutomat" prints a title and then, from row 2 on, operations,
 * suboperations and a tree of FUNCTION and CONDITION rows. "PrintTotal" prints a table with row 1
 * as its header. Tree rows hold kind, own id, parent id, a name or operator and, for conditions,
 * text in elements 0 to 4. AddSubItems walks that tree recursively, and AddSimpleItem draws each
 * node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	/// <summary>
	/// Summary description for UserSettingsPrintForm.
	/// </summary>
	public partial class UserSettingsPrintForm : System.Web.UI.Page
	{

		private List<String[]> m_printData;

		protected HtmlForm Form1;

		/// <summary>
		/// Every write made in Render goes through a UserSettingsHtmlTextWriter.
		/// </summary>
		protected override System.Web.UI.HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter writer)
		{
			return new UserSettingsHtmlTextWriter(writer);
		}

        /// <summary>
        /// Draws one tree node inside a PRE, indented by one tab per level (level 2 gives two tabs)
        /// before a superscript "|_". CONDITION shows element 3 in red and element 4 in black;
        /// FUNCTION shows OR, AND or NOT as a Russian word in blue. Any other kind prints empty
        /// bold text with no colour.
        /// </summary>
        private static void AddSimpleItem(System.Web.UI.HtmlTextWriter writer, String[] data, int level)
        {
            String delims = "";

            // Начинаем цветоукрашения
            writer.RenderBeginTag(HtmlTextWriterTag.Pre);
            for (int i = 0; i < level; i++)
            {
                delims += "\t";
            }
            writer.Write(delims);
            writer.RenderBeginTag(HtmlTextWriterTag.Sup);
            writer.Write("|_");
            writer.RenderEndTag();

            String text = "";

            if (data[0] == "CONDITION")
            {
                writer.AddAttribute("color", "#FF0000");
                writer.RenderBeginTag(HtmlTextWriterTag.Font);
                writer.Write("<STRONG> {0}</STRONG>", HttpUtility.HtmlEncode(data[3]));
                writer.RenderEndTag();
                text = data[4];
                // AddAttribute applies to the next RenderBeginTag, so this black colour goes to
                // the Font opened below for the condition text.
                writer.AddAttribute("color", "#000000");
            }
            if (data[0] == "FUNCTION")
            {
                switch (data[3])
                {
                    case "OR":
                        text = "ИЛИ";
                        break;
                    case "AND":
                        text = "И";
                        break;
                    case "NOT":
                        text = "НЕ";
                        break;
                    default:
                        text = "Неизвестная операция";
                        break;
                }
                writer.AddAttribute("color", "#0000FF");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Font);
            writer.Write("<STRONG> {0}</STRONG>", HttpUtility.HtmlEncode(text));
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.P);
        }

        /// <summary>
        /// Prints the node at index and then, for a FUNCTION, each following row whose parent id
        /// equals its id, one level deeper. It returns the index of the first row outside the
        /// subtree. For rows F(id 1), C(parent 1), F(id 2, parent 1), C(parent 2), C(parent 9)
        /// started at 0, it prints four nodes and returns 4. Children must directly follow their
        /// parent; the first unrelated row ends the walk.
        /// </summary>
        private static int AddSubItems(System.Web.UI.HtmlTextWriter writer, List<String[]> dataToPrint, int index, int level)
        {
            String[] data = dataToPrint[index];
            int NextIndex = index;

            AddSimpleItem(writer, data, level);
            NextIndex++;

            if (data[0] != "FUNCTION"
                || NextIndex >= dataToPrint.Count)
            {
                return NextIndex;
            }

            String mainID = data[1];
            data = dataToPrint[NextIndex];
            // At the end of the list data is not refreshed, so the index check is what ends the
            // loop there.
            while (data[2] == mainID
                && NextIndex < dataToPrint.Count)
            {
                NextIndex = AddSubItems(writer, dataToPrint, NextIndex, level + 1);
                if (NextIndex < dataToPrint.Count)
                {
                    data = dataToPrint[NextIndex];
                }
            }
            return NextIndex;
        }

		/// <summary>
		/// Для печати формы
		/// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			writer.Write("<HTML><HEAD><TITLE></TITLE></HEAD><BODY>");
			
			// In this layout row 0 supplies the title in element 1; row 1 is not read, because
			// printing starts at index 2.
			if (m_printData[0][0] == "PrintAutomat")
			{
				Logger.Info("Печатаем структуру автомата");
				writer.Write("<STRONG>{0}</STRONG><P>", HttpUtility.HtmlEncode(m_printData[0][1]));
				int index = 2;
				
				while (index < m_printData.Count)
				{
					String[] data = m_printData[index];
					
					// Вывод операций
					while ((index < m_printData.Count)
                        && data[0] == "OPERATION")
					{
						writer.AddAttribute("color", "#008000");
						writer.RenderBeginTag(HtmlTextWriterTag.Font);
						writer.Write("<STRONG> {0}</STRONG>", HttpUtility.HtmlEncode(data[3]));
						writer.RenderEndTag();
						writer.RenderBeginTag(HtmlTextWriterTag.P);
						
						index++;
						// Переход к следующей операции
						if (index < m_printData.Count)
						{
							data = (String[]) m_printData[index];
						}
					}
					
					// Вывод подопераций
					while (index < m_printData.Count && data[0] == "SUBOPERATION")
					{
						writer.RenderBeginTag(HtmlTextWriterTag.Pre);
						writer.AddAttribute("color", "#008000");
						writer.RenderBeginTag(HtmlTextWriterTag.Font);
						writer.Write(" <STRONG> - {0}", HttpUtility.HtmlEncode(data[3]));
						writer.RenderEndTag();
						writer.RenderEndTag();
						writer.RenderBeginTag(HtmlTextWriterTag.P);

						index++;
						// Переход к следующей операции
						if (index < m_printData.Count)
						{
							data = (String[]) m_printData[index];
						}
					}
					
					// Вывод структуры
                    if (data[0] == "FUNCTION" || data[0] == "CONDITION")
                    {
                        // AddSubItems consumes the whole subtree starting here, and the outer loop
                        // resumes at the row after it.
                        index = AddSubItems(writer, m_printData, index, 0);
                    }
				}
			}

			if (m_printData[0][0] == "PrintTotal")
			{
				Logger.Info("Печатаем итоги");

				writer.AddAttribute("border", "solid 1px");
				writer.RenderBeginTag(HtmlTextWriterTag.Table);

				writer.RenderBeginTag(HtmlTextWriterTag.Caption);
				writer.Write("<STRONG>Итог</STRONG>");
				writer.RenderEndTag();

				// Пишем заголовки
				String[] strSubStrings = (String[]) m_printData[1];
				writer.AddAttribute("bgcolor", "#80A0D0");
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				foreach (String str in strSubStrings)
				{
					writer.AddAttribute("align", "center");
					writer.RenderBeginTag(HtmlTextWriterTag.Th);
					writer.Write(HttpUtility.HtmlEncode(str));
					writer.RenderEndTag();
				}
				writer.RenderEndTag();

				// Пишем таблицу
				for (int i = 2; i < m_printData.Count; i++)
				{
					strSubStrings = (String[]) m_printData[i];
					writer.RenderBeginTag(HtmlTextWriterTag.Tr);
					for (int j = 0; j < strSubStrings.Length; j++)
					{
						// Все колонки, кроме последней, печатаем слева
						if (j < strSubStrings.Length - 1)
						{
							writer.AddAttribute("align", "left");
						}
						else
						{
							writer.AddAttribute("align", "right");
						}
						writer.RenderBeginTag(HtmlTextWriterTag.Td);
						writer.Write(HttpUtility.HtmlEncode(strSubStrings[j]));
						writer.RenderEndTag();
					}
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}

			writer.Write("</BODY></HTML>");
		}


		public void Page_Load(object sender, System.EventArgs e)
		{ 
			Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

			Logger.Debug("Открываем форму печати");

			// The data is read from the cache only on the first request, not on postbacks.
			if (!IsPostBack)
			{
				m_printData = WBCache.Get("printData") as List<String[]>;
			}
		}

		#region Web Form Designer generated code
		
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
