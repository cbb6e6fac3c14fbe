/*
 * Formats Infragistics web grids and drop-down lists for reports. Both header builders reset the
 * grid and then build it from their arguments. Fixed columns come first and fill the header's
 * height, followed by one block of sub-columns per top-level caption, and each block is topped by
 * a merged group header. The hashtable passed in is cleared and refilled with each caption's
 * starting column position. The cell helpers place a single background image in a cell, and the
 * list helper cuts item texts to a width-derived character count.
 */
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;






namespace Allabex.Reports
{
    public class WebReportsDesign
    {
        //закрашиваем ячейку грида в зависиости от статуса отклонения
        public static void SetBackImageWebGrid(UltraGridCell Cells, string patchImage)
        {
            Cells.Style.BackgroundImage = patchImage;
            // The CSS rules keep a single copy of the image at the cell's left edge, centred
            // vertically.
            Cells.Style.CustomRules = "Background-repeat:no-repeat;background-position: 0px 50%";
        }
        

        public static void SetBackImageWebGridMin(UltraGridCell Cells)
        {
            // Uses the same styling as SetBackImageWebGrid with a fixed app-relative image path;
            // SetBackImageWebGridMax differs only in the image.
            Cells.Style.BackgroundImage = @"~\Reports\Images\sun_min.png";
            Cells.Style.CustomRules = "Background-repeat:no-repeat;background-position: 0px 50%";
        }

        public static void SetBackImageWebGridMax(UltraGridCell Cells)
        {
            Cells.Style.BackgroundImage = @"~\Reports\Images\sun_max.png";
            Cells.Style.CustomRules = "Background-repeat:no-repeat;background-position: 0px 50%";
        }
        
        /// <summary>
        /// Функция формирует заголовок таблицы, добавля двухуровневый: в верхнем уровне месяца, в нижнем функцию
        /// </summary>
        /// <param name="WebGrid">таблица которую форматируем</param>
        /// <param name="begHeads">статические колонки</param>
        /// <param name="movHeads">функции (подколонки) для хеадера</param>
        /// <param name="headS">месяца верхнего хеадера</param>
        /// <param name="hashColumns"></param>
        /// <returns></returns>
        public static bool SetHeaderUltraWebGried(UltraWebGrid WebGrid,
                                              WebReports.ColumnInfo[] begHeads, WebReports.ColumnInfo[] movHeads,
                                              string[] headS,
                                              Hashtable hashColumns)
        {
            // Existing bands and rows are reset before any column is added, and the caller's map
            // is cleared, so the map only ever holds this call's captions.
            WebGrid.ResetBands();
            WebGrid.ResetRows();
            WebGrid.ResetRows();
            hashColumns.Clear();

            int m = 0, t = 0;
            //беним таблицу перовоначальными (статическими) колонками
            foreach (WebReports.ColumnInfo ci in begHeads)
            {
                // Fixed columns are keyed by their caption, so captions within begHeads must be
                // distinct. m tracks the next column position and t the next header X position.
                WebGrid.Columns.Add(ci.capution, ci.capution);
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Move(m);
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.RowLayoutColumnInfo.OriginX = t++;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.RowLayoutColumnInfo.OriginY = 0;
                // SpanY 3 lets each fixed header fill all three header rows: the two rows of group
                // headers and the row of sub-headers below them.
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.RowLayoutColumnInfo.SpanY = 3;

                WebGrid.Bands[0].Columns.FromKey(ci.capution).Width = ci.width;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.Style.VerticalAlign = VerticalAlign.Middle;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.Style.HorizontalAlign = HorizontalAlign.Center;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).CellStyle.Wrap = true;
                m++;
            }

            //выполняемые функции
           foreach (string str in headS)
            {
                string name = "";
                foreach (WebReports.ColumnInfo ci in movHeads)
                {
                    // Appending the running column index m keeps each key unique even though every
                    // block repeats the same captions. With 2 fixed columns, movHeads captions A
                    // and B, and two entries in headS, the keys are A2, B3, A4 and B5, while the
                    // visible header text stays A or B.
                    name = ci.capution + m.ToString();
                    WebGrid.Columns.Add(name, ci.capution); //создаем колонки
                    WebGrid.Bands[0].Columns.FromKey(name).Move(m++);

                    WebGrid.Bands[0].Columns.FromKey(name).Format = ci.format;
                    WebGrid.Bands[0].Columns.FromKey(name).NullText = "";

                    WebGrid.Bands[0].Columns.FromKey(name).Width = ci.width;
                    WebGrid.Bands[0].Columns.FromKey(name).Format = ci.format;

                    //стиль ячеек
                    WebGrid.Bands[0].Columns.FromKey(name).CellStyle.HorizontalAlign = HorizontalAlign.Right;
                    WebGrid.Bands[0].Columns.FromKey(name).Header.Style.VerticalAlign = VerticalAlign.Middle;
                    WebGrid.Bands[0].Columns.FromKey(name).Header.Style.HorizontalAlign = HorizontalAlign.Center;

                                                                            }
            }

           // Starting at index t skips the t fixed-column headers. Each later header is moved to
           // the bottom header row with height 1, below where the group headers go.
           for (int i =t;i<WebGrid.DisplayLayout.Bands[0].HeaderLayout.Count;i++)
            {
                ColumnHeader clh = WebGrid.DisplayLayout.Bands[0].HeaderLayout[i] as ColumnHeader;
                clh.RowLayoutColumnInfo.OriginY = 2;
                clh.RowLayoutColumnInfo.SpanY = 1;
            }


            //ставим хедер функции(выполняемым функциям) в верхний уровень, обьединяя при этом на два уровня (нижний и верхний
            int nSpanX = movHeads.Length;
            foreach (string str in headS)
            {
                // Each group header sits at the current X position t in the top two rows and spans
                // movHeads.Length columns, so it covers exactly its own block. With 2 fixed
                // columns and 2 sub-columns, the first group starts at X 2 and the second at X 4.
                ColumnHeader ch = new ColumnHeader(true);
                ch.Caption = str;
                ch.RowLayoutColumnInfo.OriginX = t;
                ch.RowLayoutColumnInfo.OriginY = 0;
                ch.RowLayoutColumnInfo.SpanY = 2;

                ch.Style.VerticalAlign = VerticalAlign.Middle;
                ch.Style.HorizontalAlign = HorizontalAlign.Center;

                // The map pairs the full caption with its starting X. Hashtable.Add throws
                // ArgumentException on a repeated key, so the entries of headS must be distinct.
                hashColumns.Add(str, t);
                WebGrid.DisplayLayout.Bands[0].HeaderLayout.Add(ch);
                ch.RowLayoutColumnInfo.SpanX = nSpanX;

                // Advancing t by the block width places the next group header directly after this
                // block.
                t += nSpanX;
            }

            return true;
        }



        /// <summary>
        /// Функция формирует заголовок таблицы, добавля двухуровневый: в верхнем уровне месяца, в нижнем функцию
        /// </summary>
        /// <param name="WebGrid">таблица которую форматируем</param>
        /// <param name="begHeads">статические колонки</param>
        /// <param name="movHeads">функции (подколонки) для хеадера</param>
        /// <param name="headS">месяца верхнего хеадера</param>
        /// <param name="hashColumns"></param>
        /// <returns></returns>
        public static bool SetHeaderUltraWebGried(UltraWebGrid WebGrid,
                                              WebReports.ColumnInfo[] begHeads, WebReports.ColumnInfo[] movHeads,
                                              string[] headS,
            Hashtable hashColumns, int nPos, int SpanYBeg, int SpanYMov)
        {
            // Builds the header the same way as the overload above, with these differences. Fixed
            // headers take SpanYBeg rows and sub-headers take SpanYMov rows. All headers are bold.
            // Sub-columns disallow row filtering. Group captions drop their first nPos characters.
            WebGrid.ResetBands();
            WebGrid.ResetRows();
            WebGrid.ResetRows();
            hashColumns.Clear();

            int m = 0, t = 0;
            //беним таблицу перовоначальными (статическими) колонками
            foreach (WebReports.ColumnInfo ci in begHeads)
            {
                WebGrid.Columns.Add(ci.capution, ci.capution);
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Move(m);
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.RowLayoutColumnInfo.OriginX = t++;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.RowLayoutColumnInfo.OriginY = 0;
                // Unlike the other overload, the height here comes from the caller. Group headers
                // still take rows 0 and 1, and sub-headers still start at row 2, whatever is
                // passed.
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.RowLayoutColumnInfo.SpanY = SpanYBeg;

                WebGrid.Bands[0].Columns.FromKey(ci.capution).Width = ci.width;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.Style.VerticalAlign = VerticalAlign.Middle;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.Style.HorizontalAlign = HorizontalAlign.Center;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).Header.Style.Font.Bold = true;
                WebGrid.Bands[0].Columns.FromKey(ci.capution).CellStyle.Wrap = true;
                m++;
            }

            //выполняемые функции
            foreach (string str in headS)
            {
                string name = "";
                foreach (WebReports.ColumnInfo ci in movHeads)
                {
                    // Keys follow the same caption-plus-index scheme as above, for example A2, B3.
                    name = ci.capution + m.ToString();
                    WebGrid.Columns.Add(name, ci.capution); //создаем колонки
                    WebGrid.Bands[0].Columns.FromKey(name).Move(m++);

                    WebGrid.Bands[0].Columns.FromKey(name).Format = ci.format;
                    WebGrid.Bands[0].Columns.FromKey(name).NullText = "";

                    WebGrid.Bands[0].Columns.FromKey(name).Width = ci.width;
                    WebGrid.Bands[0].Columns.FromKey(name).Format = ci.format;

                    //стиль ячеек
                    WebGrid.Bands[0].Columns.FromKey(name).CellStyle.HorizontalAlign = HorizontalAlign.Right;
                    WebGrid.Bands[0].Columns.FromKey(name).Header.Style.VerticalAlign = VerticalAlign.Middle;
                    WebGrid.Bands[0].Columns.FromKey(name).Header.Style.HorizontalAlign = HorizontalAlign.Center;

                    WebGrid.Bands[0].Columns.FromKey(name).Header.Style.Font.Bold = true;
                    WebGrid.Bands[0].Columns.FromKey(name).AllowRowFiltering = false;
                }
            }

            for (int i = t; i < WebGrid.DisplayLayout.Bands[0].HeaderLayout.Count; i++)
            {
                ColumnHeader clh = WebGrid.DisplayLayout.Bands[0].HeaderLayout[i] as ColumnHeader;
                clh.RowLayoutColumnInfo.OriginY = 2;
                clh.RowLayoutColumnInfo.SpanY = SpanYMov;
            }




            //ставим хедер функции(выполняемым функциям) в верхний уровень, обьединяя при этом на два уровня (нижний и верхний
            int nSpanX = movHeads.Length;
            foreach (string str in headS)
            {
                ColumnHeader ch = new ColumnHeader(true);
                // Only the displayed caption is cut. With nPos 3, an entry "xx Март" shows as
                // "Март", while hashColumns keeps the full "xx Март" as its key. An nPos greater
                // than an entry's length throws ArgumentOutOfRangeException.
                ch.Caption = str.Substring(nPos);
                ch.RowLayoutColumnInfo.OriginX = t;
                ch.RowLayoutColumnInfo.OriginY = 0;
                ch.RowLayoutColumnInfo.SpanY = 2;

                ch.Style.VerticalAlign = VerticalAlign.Middle;
                ch.Style.HorizontalAlign = HorizontalAlign.Center;
                ch.Style.Font.Bold = true;

                hashColumns.Add(str, t);
                WebGrid.DisplayLayout.Bands[0].HeaderLayout.Add(ch);
                ch.RowLayoutColumnInfo.SpanX = nSpanX;

                t += nSpanX;
            }

            return true;
        }


        /// <summary>
        /// Обрезаем надписи (субъекты) в комбо боксах.
        /// </summary>
        /// <param name="drpList"></param>
        /// <param name="widthDrp"></param>
        public static void ParnetLabelFilter(DropDownList drpList, double widthDrp,double widthScreen)
        {
            // The product is truncated to int before the integer division by 8. For example,
            // widthScreen 1280 and widthDrp 0.25 give 320, and then a limit of 40 characters.
            int countChar = (int)(widthScreen*widthDrp)/8;
            for (int i = 0; i < drpList.Items.Count; i++)
            {
                // Only items longer than the limit are cut, to exactly countChar characters. A
                // limit of zero empties them, and a negative product makes Substring throw
                // ArgumentOutOfRangeException.
                if (drpList.Items[i].Text.Length > countChar)
                {
                    drpList.Items[i].Text = drpList.Items[i].Text.Substring(0, countChar);
                }
            }
        }


    }
}
