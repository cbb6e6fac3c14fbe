/*
 * Holds a list of column descriptions (name, SQL type name, size) and finds one by name. Entries
 * come either one at a time through add, or from every column of every table in a DataSet. Lookups
 * lowercase the key but not the stored names, so only entries whose name is already lowercase can
 * be found.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace WebBudget
{
    [Serializable]
    public class FieldSQLInfo
    {
        public string Name;  //наименование 
        public string Type;  //тип
        public int Size;    //размер
        public FieldSQLInfo()
        {
        }
    }
    [Serializable]
    public class FieldsSQLInfo
    {
        public List<FieldSQLInfo> listFieldsInfo = new List<FieldSQLInfo>();
        public FieldsSQLInfo()
        {
        }
        //dttype - типа данных VS
        public void add(string name, string type, string dttype, int size)
        {
            // The dttype argument is not stored, and the name is kept exactly as given.
            listFieldsInfo.Add(new FieldSQLInfo()
                    {
                        Name = name, 
                        Type = type,
                        Size = size
                    });
        }
        public bool Contains(string key)
        {
            if (Utils.IsStringEmpty(key)) return false;
            
            // An empty key gives false. Find stops at the first entry with a matching name, so a
            // later duplicate is never returned here or by the indexer.
            return listFieldsInfo.Find(p => p.Name == key.ToLower()) != null;
        }
        public FieldSQLInfo this[string key]
        {
            get
            {
                if (Utils.IsStringEmpty(key)) return null;
                
                return listFieldsInfo.Find(p => p.Name == key.ToLower());
            }
        }
        //заполнение FIELDSINFO, когда нет dataReader
        public static FieldsSQLInfo CreateWithoutDataReader(DataSet ds)
        {
            // A null DataSet gives null, while a DataSet without tables gives an empty list.
            if (ds == null) return null;

            FieldsSQLInfo fields = new FieldsSQLInfo();
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                // Column entries are added once per column of the table, whatever its rows.
                for (int t = 0; t < ds.Tables[i].Columns.Count; t++)
                {
                    string dt = ds.Tables[i].Columns[t].DataType.FullName;
                    // The table index is appended to the lowercased column name, so column "Sum"
                    // in the second table (i = 1) becomes "sum1". This keeps same-named columns of
                    // different tables apart.
                    fields.listFieldsInfo.Add(new FieldSQLInfo()
                    {
                        Name = ds.Tables[i].Columns[t].ColumnName.ToLower() + i.ToString(),
                        Type = Utils.StrSQLColumnType(dt),
                        Size = (Utils.IsStringsEqual(dt, "varchar")) ? 8000 : 0
                    });
                }
            }
            return fields;
        }
    }
}
