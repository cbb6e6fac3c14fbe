using System;
using WebBudget;
using logger = WebBudget.Logger;
namespace PelvaVo
{
    /// <summary>
    /// Содержит свойства документа, т.е. структуру
    /// </summary>
    [Serializable]
    public class ObjectProperties
    {
        private string _name;
        private string _code;
        private string _link;
        private string _nav_link;
        private string _class_code;
        private string _class_link;
        private string _node_tag;
        /// <summary>
        /// Наименование объекта
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        /// <summary>
        /// Код документа
        /// </summary>
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }
        
        /// <summary>
        /// Связь объекта
        /// </summary>
        public string Link
        {
            get { return _link; }
            set { _link = value; }
        }

        /// <summary>
        /// Связь окна навигаторы, к которому привязан объект
        /// </summary>
        public string NavLink
        {
            get { return _nav_link; }
            set { _nav_link = value; }
        }

        /// <summary>
        /// Тег группы, в которой привязан объект
        /// </summary>
        public string NodeTag
        {
            get { return _node_tag; }
            set { _node_tag = value; }
        }

        /// <summary>
        /// Код класса к которому привязан документ
        /// </summary>
        public string ClassCode
        {
            get { return _class_code; }
            set { _class_code = value; }
        }


        /// <summary>
        /// NodeTag starts as "" so that DocumentList.FileName can trim it. Link, Code and Name
        /// start as null.
        /// </summary>
        public ObjectProperties()
        {
            _name = _code = _link = null;
            _node_tag = "";
        }

        public ObjectProperties(string link, string code, string name)
        {
            _link = link;
            _code = code;
            _name = name;
            _node_tag = "";
        }

        /// <summary>
        /// Получает свойства объекта по его идентификатору
        /// </summary>
        /// <param name="id">идентификатор объекта. Конкретно: Link</param>
        public ObjectProperties(string id)
        {
            try
            {
                // The object is looked up with the "obj" command. A null result, a missing
                // DataSet, no tables or no rows all throw the same message.
                DataSetInfo ds = SQLCommon.ExecuteDataSetByDataReader("obj '" + EscapeSql(id) + "'");

                if (ds == null)
                    throw new Exception("Сервер не вернул данные.");
                if (ds.Data == null)
                    throw new Exception("Сервер не вернул данные.");                
                if (ds.Data.Tables.Count == 0)
                    throw new Exception("Сервер не вернул данные.");
                if (ds.Data.Tables[0].Rows.Count == 0)
                    throw new Exception("Сервер не вернул данные.");
                                                                
                // string.Format turns DBNull into "", so missing columns give empty strings rather
                // than null.
                _link = string.Format("{0}",ds.Data.Tables[0].Rows[0]["LINK"]);
                _code = string.Format("{0}",ds.Data.Tables[0].Rows[0]["CODE"]);
                _name = string.Format("{0}",ds.Data.Tables[0].Rows[0]["NAME"]);
                _class_link = string.Format("{0}", ds.Data.Tables[0].Rows[0]["LINK_CLASS"]);
                // LINK_CLASS is placed into the query unquoted, so it is expected to be numeric.
                _class_code = SQLCommon.ExecuteScalar("select code from s_objects where link = " + _class_link);
            }
            catch (Exception e)
            {
                // _link is still null if the failure happened before it was read. In that case the
                // message names no object.
                e.HelpLink += string.Format("<br>Ошибка при запросе свойств <b>{0}</b> ", _link);
                throw e;
            }
            _node_tag = "";
        }
        
        /// <summary>
        /// Получить свойства объекта по Коду. Если код является числом, то код является либо связью для запроса навигатора, либо связью для запроса объекта
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        public static ObjectProperties GetObjectProperty(string sCode)
        {
            // A non-numeric code is used directly as the object id. A numeric code is first
            // resolved through s_navigator. For example, "123" is treated as a navigator link.
            if (!Utils.IsNumber(sCode))
                return ObjectProperties.GetObjectPropertyByObjectLinkCode(sCode);
            return ObjectProperties.GetObjectPropertyByNavigatorLink(sCode);
        }
        
        /// <summary>
        /// Получить свойства объекта по Коду.
        /// </summary>
        /// <param name="sLink"></param>
        /// <returns></returns>
        public static ObjectProperties GetObjectPropertyByObjectLinkCode(string sLink)
        {
            return new ObjectProperties(sLink);
        }
        
        /// <summary>
        /// Получить свойства объекта по Связи навигатора.
        /// </summary>
        /// <param name="sNavLink"></param>
        /// <returns></returns>
        public static ObjectProperties GetObjectPropertyByNavigatorLink(string sNavLink)
        {
            //Запрашиваем по навигатору объект
            string querySearchObjectByNavigatorLink = string.Format("select object from s_navigator where link='{0}'", EscapeSql(sNavLink));
            // The object column of the navigator row becomes the id passed to the loading
            // constructor.
            string sLink = SQLCommon.ExecuteScalar(querySearchObjectByNavigatorLink);
            return new ObjectProperties(sLink);
        }

        /// <summary>
        /// Экранирует кавычки в строковом значении для запроса
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static ObjectProperties ObjectPropertyByNavigatorLink(string sDocCode)
        {
            // The cache key is "Properties_<code>". NavLink is set before storing, so cached
            // entries already carry it.
            ObjectProperties op = WBCache.Get("Properties_" + sDocCode) as ObjectProperties;
            if (op == null)
            {
                op = ObjectProperties.GetObjectPropertyByNavigatorLink(sDocCode);
                op.NavLink = sDocCode;
                WBCache.Set(op, "Properties_" + sDocCode);
            }

            return op;
        }
    }
}
