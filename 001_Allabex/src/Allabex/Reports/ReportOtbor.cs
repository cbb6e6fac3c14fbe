/*
 * Holds one report filter's settings, built from database rows: the filter row, its property rows,
 * a table of selected records and a dictionary row that supplies open and close codes. The main
 * constructor reads identifiers and turns the selected-records table into a comma-separated list,
 * a display string and a check flag. It then fills the code, dictionary and extra parameters from
 * the property rows using one of two schemes. Last, it sets the Own and Required levels from the
 * dictionary code. SetSqueryProperty can later refresh the selection from a new links table, and
 * callers read everything back through the accessor methods and properties.
 */
using System;
using System.Data;

namespace Allabex.Reports
{
    [Serializable]
    public class ReportOtbor
    {
        /// <summary>
        /// Set to true only at the end of the full constructor. It stays false when the input check
        /// returns early, and in the link-only constructor.
        /// </summary>
        public bool fill = false;

        public int m_link;
        public int m_otbor_selected;
              
        public string m_name;
        public int m_orders;
        public int m_link_self;
        public int m_link_state;
        public string m_otbor_links = "";
        public string m_otbor_dictionary;
        public string m_otbor_code;
        public string m_otbor_close_code;
        public string m_otbor_open_code;
        public string m_otbor_parameters;
        public string m_otbor_value;
        public bool m_otbor_check;
        public bool m_enabled = true;

        /// <summary>
        /// -1 means no level is assigned. The constructor changes these only for certain dictionary
        /// codes.
        /// </summary>
        public int m_own = -1;
        public int m_required = -1;

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool Check
        {
            get { return m_otbor_check; }
            set { m_otbor_check = value; }
        }

        public int Required
        {
            get { return m_required; }
        }

        public int Own
        {
            get { return m_own; }
        }

        /// <summary>
        /// squeryType chooses which property codes are read, and union chooses whether m_link or
        /// m_orders is appended to the code. links may be null, which is treated as nothing
        /// selected.
        /// </summary>
        public ReportOtbor(DataRow otbor, DataRow[] otborProperties, bool squeryType, DataTable links, DataRow dictParam, bool union)
        {
            // On missing input the error is logged and the object keeps only its field defaults,
            // so fill stays false.
            if (otbor == null || otborProperties == null || otborProperties.Length == 0)
            {
                global::ReportProject.Logger.Error("Данные по контролу отчета незаполнены!");
                return;
            }
            
            m_link = Convert.ToInt32(otbor["link"]);
            m_name = otbor["name"].ToString();
            
            m_orders = Convert.ToInt32(otbor["orders"]);
            // A DBNull link_self becomes 0, because Convert.ToInt32 would throw on DBNull.
            m_link_self = otbor["link_self"] != DBNull.Value ? Convert.ToInt32(otbor["link_self"]) : 0;
            
            if (links != null)
            {
	            string otbor_value =String.Format("Отобрано элементов:{0}",links.Rows.Count);
	            if (links.Rows.Count==0)
	            {
	                otbor_value="Не отобрано";
	            }
	            m_otbor_value =otbor_value;            
	            m_otbor_check = links.Rows.Count>0;
	            // Each record is followed by a comma and the last one is trimmed, so records 7 and
	            // 9 give 7,9. An empty table leaves the initial empty string.
	            foreach (DataRow row in links.Rows)
	            {
	                m_otbor_links += row["record"]+",";	
	            }
            	m_otbor_links = m_otbor_links.TrimEnd(',');
            }
            else
            {
            	m_otbor_value ="Не отобрано";
	            m_otbor_check = false;            
            }
            
            // link_state is read only on this branch, so it stays 0 under the other scheme.
            if (squeryType)
            {
                m_link_state = otbor["link_state"] != DBNull.Value ? Convert.ToInt32(otbor["link_state"]) : 0;
                SetSqueryOtborProperty(otborProperties,union);
            }
            else
            {
                SetQueryOtborProperty(otborProperties);
            }

            // For these three codes, compared trimmed and upper-cased, Own becomes 1 and Required
            // becomes 4, 3 or 2. This is skipped when the name contains either of two fixed words:
            // the first is matched against the lower-cased name, the second case-sensitively.
            if (m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_PERSONAL_ACCOUNT" ||
                m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_ACCOUNT" ||
                m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_CORR")
            {
                if (m_name.ToLower().IndexOf("бюджет") == -1 && m_name.IndexOf("Поставщики") == -1)
                {
                    m_own = 1;
                    switch(m_otbor_dictionary.Trim().ToUpper())
                    {
                        case "DICTIONARY_PERSONAL_ACCOUNT":
                            m_required = 4;
                            break;
                        case "DICTIONARY_ACCOUNT":
                            m_required = 3;							
                            break;
                        case "DICTIONARY_CORR":
                            m_required = 2;	
                            break;
                    }   
                 }
             }

            // This check runs after the block above and does not depend on the name, so this code
            // always gets Required 1 while Own stays -1.
            if (m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_BACCOUNT")
                    m_required = 1;
                
            // dictParam must provide opencode and closecode columns. They are read last, after the
            // filter settings.
            m_otbor_open_code =  dictParam["opencode"].ToString();
            m_otbor_close_code =  dictParam["closecode"].ToString();
            fill = true;
        }
    
        public ReportOtbor(int link)
        {
        	m_link = link;
        }
    
        /// <summary>
        /// When a property code repeats, later rows overwrite earlier ones. The code is always
        /// otbor followed by the order, for example otbor3 for order 3.
        /// </summary>
        private void SetQueryOtborProperty(DataRow[] otborProperties)
        {
            foreach (DataRow prop in otborProperties)
            {
                if (prop["prop_code"].ToString().Trim().ToUpper() == "QUERY_OTBOR_FIELD")
                {
                    m_otbor_parameters = prop["value"].ToString();
                }
                if (prop["prop_code"].ToString().Trim().ToUpper() == "QUERY_OTBOR_DICTIONARY_CODE")
                {
                    m_otbor_dictionary = prop["value"].ToString();
                }
            }

            m_otbor_code = "otbor" + m_orders;
        }

        private void SetSqueryOtborProperty(DataRow[] otborProperties,bool union)
        {
            foreach (DataRow prop in otborProperties)
            {
                if (prop["prop_code"].ToString().Trim().ToUpper() == "SQUERY_KEY")
                {
                    if (union)
                    {
                    	m_otbor_code = prop["value"].ToString().Replace("@", "")+m_link;	
                    }
                    else
                    {
                    	m_otbor_code = prop["value"].ToString().Replace("@", "")+m_orders;
                    }
                }
                if (prop["prop_code"].ToString().Trim().ToUpper() == "SQUERY_OTBOR_DICTIONARY")
                {
                    m_otbor_dictionary = prop["value"].ToString();
                }

                if (prop["prop_code"].ToString().Trim().ToUpper() == "SQUERY_DICT_WHERE")
                {
                    m_otbor_parameters = prop["value"].ToString();
                }
            }
        }

        /// <summary>
        /// Refreshes the selection without rereading the properties. The chosen link goes to
        /// m_otbor_selected, and the list is reset before it is rebuilt, so earlier records are
        /// dropped. A null links table keeps the old list but marks the filter unchecked.
        /// </summary>
        public void SetSqueryProperty(DataRow otbor, DataRow[] otborProperties, DataTable links)
        {
            m_otbor_selected = Convert.ToInt32(otbor["link"]);

            if (links!=null)
            {
            string otbor_value =String.Format("Отобрано элементов:{0}",links.Rows.Count);
            if (links.Rows.Count==0)
            {
                otbor_value="Не отобрано";
            }
            m_otbor_value =otbor_value;
            m_otbor_check = links.Rows.Count>0;	
            m_otbor_links = "";
            foreach (DataRow row in links.Rows)
            {
                m_otbor_links += row["record"]+",";	
            }
            m_otbor_links = m_otbor_links.TrimEnd(',');
            }
            else
            {
            	m_otbor_value ="Не отобрано";
            	m_otbor_check = false;            
            }

        }

        public int Orders()
        {
            return m_orders;
        }

        public int Link()
        {
            return m_link;
        }

        public string Name()
        {
            return m_name;
        }
        public string Code()
        {
            return m_otbor_code;
        }

        public string Value()
        {
            return m_otbor_value;
        }

        public string SelectedLinks
        {
            get { return m_otbor_links; }
            set { m_otbor_links = value; }
        }

        public string DictCode()
        {
            return m_otbor_dictionary;
        }

        public string AddParametrs()
        {
            return m_otbor_parameters;
        }

        public string CloseCode()
        {
            return m_otbor_close_code;
        }

        public string OpenCode()
        {
            return m_otbor_open_code;
        }
        
        /// <summary>
        /// Holds the link stored by SetSqueryProperty. The setter lets callers replace it directly.
        /// </summary>
        public int SelectedUserSquery
        {
        	get{return m_otbor_selected;}
        	set{m_otbor_selected = value;}
        }
    }

}
