/*
 * Prepares the SQL command text for a union report made of several child squery reports.
 * GetStringsForSqueryUnion reads the child link rows and builds, for each child, its save
 * parameters, its link and a settings-fetch command. It then copies setting values and filter
 * selections from the union's own controls into the matching child controls through ApplyUnion2Rc.
 * Only after that copy does it build one exec command per child control set, so those commands
 * carry the copied values. Each of the four results holds one CRLF-terminated line per entry.
 */
using System;
using System.Data;
using Allabex.Reports;
using System.Collections;

namespace ReportProject
{
    public class SqueryUnionOperations
    {
        /// <summary>
        /// Returns "#" followed by the trimmed value of the first row, or a bare "#" when there is
        /// no row, so each parameter always adds one separator. For example, folder "rep", no
        /// archive, file "r.xls" and no email give "#rep##r.xls#".
        /// </summary>
        static string BuildParam(DataRow[] drrParam)
        {
            string strParam;
            if (drrParam.Length > 0)
            {
                strParam = "#" + drrParam[0]["value"].ToString().Trim();
            }
            else
            {
                strParam = "#";
            }
            return strParam;
        }

        public static string[] GetStringsForSqueryUnion(ReportControls rc, DataSet dsUnion,  ReportControls[] rcArr)
        {
            // Maps each child link row's link, as text, to its link_state, which is the link of
            // the child report. ApplyUnion2Rc uses this map to find the child control set.
            Hashtable link2Squery = new Hashtable();
            // получаем 0) запросы выполнения дочерних squery-отчетов,
            //          1) запросы получения настроек дочерних squery-отчетов, 
            //          2) параметры сохранения дочерних squery-отчетов, 
            //          3) линки дочерних squery-отчетов
            string[] strings = new string[4];
            // Index 0 is filled only at the end, from rcArr.
            strings[1] = "";
            strings[2] = "";
            strings[3] = "";

            // в цикле по линкам на дочерние отчеты;
            DataRow[] linkRows = dsUnion.Tables[0].Select("obj_code='SQUERY_LINK_SQUERY'");
            foreach (DataRow r in linkRows)
            {
                // Hashtable.Add throws on a duplicate key, so each SQUERY_LINK_SQUERY link must be
                // unique.
                link2Squery.Add(r["link"].ToString(), r["link_state"].ToString());

                // запрос-параметры отчета
                string strParam = "";

                // Путь к папке сохранения
                DataRow[] drrParamDir = dsUnion.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_SHABLON_DIR'", r["link"]));
                // The filter above inserts the link without quotes, so it is compared with link_up
                // as a number.
                strParam += BuildParam(drrParamDir);

                // добавляем имя архива
                DataRow[] drrParamArch = dsUnion.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_SHABLON_ARCH'",r["link"]));
                strParam += BuildParam(drrParamArch);

                // добавляем имя файла
                DataRow[] drrParamFile = dsUnion.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_SHABLON_FILE'", r["link"]));
                strParam += BuildParam(drrParamFile);

                // отправка по email
                DataRow[] drrParamEmail = dsUnion.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_SHABLON_EMAIL'", r["link"]));
                strParam += BuildParam(drrParamEmail);

                // strings[2] and strings[3] each gain one line per link row in this same loop, so
                // line N of each belongs to the same child. strings[1] gets a settings-fetch
                // command for that child, tagged with the union report's link.
                strings[2] += strParam + "\r\n";
                strings[3] += r["link_state"].ToString().Trim() + "\r\n";

                // запрос получения настроек отчета
                strings[1] += string.Format("exec m_get_print_nastr @nVar={0},@nLinkPack={1},@nMode=1\r\n", r["link_state"].ToString(), rc.Link());
            }

            // привязываем к результирующему отчету настройки из объединения
            ApplyUnion2Rc(rc, rcArr, dsUnion.Tables[0].Select("orders=0 and obj_code='SQUERY_LINK_NASTR'"), 
                dsUnion.Tables[0].Select("orders=0 and obj_code='SQUERY_LINK_OTBOR'"),
                link2Squery  );

            // One exec line per element of rcArr, in array order, counted apart from the link rows
            // above. The copy just made uses only mapping rows with orders 0.
            string[] strArr = new string[rcArr.Length];
            int linkIdx = 0;

            // обработка squery-дочерних отчетов
            foreach (ReportControls rcSquery in rcArr)
            {
                // переменный запрос-выполнения отчета
                string strParam = ReportUtils.createParamString(rcSquery);
                // strParam is the text ReportUtils.createParamString returns for this child
                // control set.
                strArr[linkIdx] = string.Format("exec m_exec_squery {0},{1}", rcSquery.Link(), strParam);
                linkIdx++;
            }

            string strVarTypeRepTP = "";
            foreach (string s in strArr)
            {
                strVarTypeRepTP += s + "\r\n";
            }

            // сохраняем запрос-выполнения отчетов
            strings[0] = strVarTypeRepTP;

            return strings;
        }

        /// <summary>
        /// Changes the child controls in place and returns the same array. For each mapping row,
        /// link_n is looked up in link2Squery to pick the child set, link_state picks the child
        /// control and link_self picks the union control. A missing key yields null, which
        /// Convert.ToInt32 turns into 0.
        /// </summary>
        private static ReportControls[] ApplyUnion2Rc(ReportControls rcUnion, ReportControls[] rcArr, DataRow[] drNastrs, DataRow[] drOtbors, Hashtable link2Squery)
        {
            foreach (DataRow r in drNastrs)
            {
                foreach (ReportControls rc in rcArr)
                {
                    if (rc.Link() != Convert.ToInt32(link2Squery[r["link_n"].ToString()]))
                        continue;
                    foreach( ReportCommonControl common in rc.CommonControls() )
                    {
                        if (common.Link() != Convert.ToInt32(r["link_state"]))
                            continue;
                        foreach (ReportCommonControl commonUnion in rcUnion.CommonControls())
                        {
                            if (commonUnion.Link() != Convert.ToInt32(r["link_self"]))
                                continue;

                            // If several union controls share the same link_self, the last one's
                            // value is the one that stays.
                            common.Value = commonUnion.Value;

                        }
                    }
                }
            }

            foreach (DataRow otbor in drOtbors)
            {
                foreach (ReportControls rc in rcArr)
                {
                    if (rc.Link() != Convert.ToInt32(link2Squery[otbor["link_n"].ToString()]))
                        continue;
                    foreach ( ReportOtbor ro in rc.Otbors() )
                    {
                        if (ro.Link() != Convert.ToInt32(otbor["link_state"]))
                            continue;
                        foreach (ReportOtbor ro2 in rcUnion.Otbors())
                        {
                            if (ro2.Link() != Convert.ToInt32(otbor["link_self"]))
                                continue;
                            // Filter rows are matched the same way as the settings above, and both
                            // the check state and the selected user squery are copied.
                            ro.Check = ro2.Check;
                            ro.SelectedUserSquery = ro2.SelectedUserSquery;
                        }
                    }
                }
            }
            return rcArr;
        }
    }
}
