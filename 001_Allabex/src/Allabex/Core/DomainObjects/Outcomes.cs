using System;
using System.Data;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Результат в виде HTML (протокол выполнения) с данными, из которых он построен.
    /// </summary>
    [Serializable]
    public class HtmlResult
    {
        public HtmlResult()
        {
        }

        public HtmlResult(string htmlCode, object result)
        {
            HtmlCode = htmlCode;
            Result = result;
        }

        private string m_htmlCode;

        /// <summary>
        /// HTML-код с началом (HtmlHeader) и концом (HtmlFooter), если они заданы.
        /// </summary>
        public string HtmlCode
        {
            get { return HtmlHeader + m_htmlCode + HtmlFooter; }
            set { m_htmlCode = value; }
        }

        public string HtmlHeader { get; set; }

        public string HtmlFooter { get; set; }

        /// <summary>
        /// Итог выполнения (резолюция).
        /// </summary>
        public object Result { get; set; }

        public DataSet Data { get; set; }
    }

    /// <summary>
    /// Табличный результат.
    /// </summary>
    [Serializable]
    public class RelationalOutcome
    {
        public DataSet Data { get; set; }
    }

    /// <summary>
    /// Табличный результат со схемами его таблиц.
    /// </summary>
    [Serializable]
    public class SchemableRelationalOutcome : RelationalOutcome
    {
        public TableSchemaCollection DataSchema { get; set; }
    }
}
