/*
 * Turns client parameters sent as a JSON array of [name, value] arrays into a name/value list that
 * is looked up by name without regard to case. ServiceModuleExtResult is a serializable container
 * for what a handler returns: a result string, a protocol URL, a protocol row and a data table.
 */
using System.Data;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using Allabex.Webservice.Lib;

namespace WebBudget
{
    /// <summary>
    /// One client parameter; Name is stored lowercased.
    /// </summary>
    public class ParamClient
    {
        public string Name;
        public string Value;
    }

    public class ParamsClient
    {
        public List<ParamClient> clParams;

        /// <summary>
        /// Expects a JSON array of arrays, such as [["Year","10"],["Flag"]].
        /// </summary>
        public ParamsClient(string jsonParams) : this(JsonConvert.DeserializeObject(jsonParams, typeof (ArrayList[])) as ArrayList[]) { }

        public ParamsClient(IEnumerable<ArrayList> arParams)
        {
            clParams = new List<ParamClient>();
            foreach (ArrayList ar in arParams)
            {
                // The first item of each inner array is the name, so an empty inner array or a
                // null name throws.
                var name = ar[0].ToString();
                // A missing or null value becomes "", so ["Flag"] yields flag="".
                var value = ar.Count == 1 || ar[1] == null ? "" : ar[1].ToString();

                clParams.Add(new ParamClient {Name = name.ToLower(), Value = value});
            }
        }
        public string this[string key]
        {
            get
            {
                if (Utils.IsStringEmpty(key)) return string.Empty;
                // Both sides are lowercased, so "YEAR" finds "year". With duplicate names the
                // first one wins. An unknown or empty key gives "".
                ParamClient p = clParams.Find(p1 => p1.Name == key.ToLower());
                return p != null ? p.Value : string.Empty;
            }
        }
    }
    /// <summary>
    /// Результат выплнения обработчика, возвращает результат выполнения (sme - сервисный модуль)
    /// SMEresult - строковый результат выполнения
    /// SMEprotokolUrl - строка протокола, содержит URL файла протокола выполнения обработчика
    /// SMEprotokolRow - DataRow параметров выполнения обработчика
    /// </summary>
    [System.Serializable]
    public class ServiceModuleExtResult
    {
        public string SMEresult;
        public string SMEprotokolUrl;
        /// <summary>
        /// Holds the handler's execution parameters, as the summary above states.
        /// </summary>
        public DataRow SMEprotokolRow;
        /// <summary>
        /// Table returned by the handler along with the string result.
        /// </summary>
        public DataTable Data;
    }
}
