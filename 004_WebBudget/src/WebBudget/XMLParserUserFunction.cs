/*
 * Converts a Functions list deserialized from XML into one JavaScript string of calls joined by
 * ;HacksSeparatorFunction();. Each function becomes a call with dots in its name turned into
 * underscores, optionally wrapped in a _mmx.CheckCondition test. Arguments are first assembled
 * with #parameterstart#, #parameterseparator# and #parameterend# markers, which FunctionsStringJS
 * turns into brackets and commas at the end; PseudoFunctions returns the marked form. Macro
 * entries are expanded by fetching another XML string from settings and recursing, and argument
 * order may come from macroses.xml, which is read once and cached.
 */
using System;
using System.Linq;
using System.Text;
using Allabex.Core.DomainObjects;
using System.Xml.Serialization;
using System.Data.Common;
using Allabex.Core.Data.Client;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.Data;
using Allabex.Core.Logging;
using System.Data;
using System.IO;
using System.Xml;
using System.Web.Hosting;
using Allabex.Core;

namespace WebBudget
{
    /// <summary>
    /// Класс создания функций XML языка на JS 
    /// </summary>
    public static class XMLParserUserFunction
    {
        #region FunctionsStringJS (методы для всех)

        /// <summary>
        /// Overloads without objCode or modeCode pass empty strings for them.
        /// </summary>
        public static string FunctionsStringJS(string xmlString)
        {
            return FunctionsStringJS(xmlString, string.Empty, string.Empty);
        }

        public static string FunctionsStringJS(string xmlString, string objCode)
        {
            return FunctionsStringJS(xmlString, objCode, string.Empty);
        }

        public static string FunctionsStringJS(string xmlString, string objCode, string modeCode)
        {
            // Null or empty XML gives a null Functions, which the next overload turns into an
            // empty string.
            Functions functions = FunctionsByXMLstring(xmlString);
            return FunctionsStringJS(functions, objCode, modeCode);
        }

        #endregion

        #region FunctionsStringJS (методы для себя)

        public static string FunctionsStringJS(Functions functions)
        {
            return FunctionsStringJS(functions, string.Empty, string.Empty);
        }

        public static string FunctionsStringJS(Functions functions, string objCode)
        {
            return FunctionsStringJS(functions, objCode, string.Empty);
        }

        public static string FunctionsStringJS(Functions functions, string objCode, string modeCode)
        {
            // Null input or a list with no items produces an empty string.
            if (functions == null)
                return string.Empty;

            if (functions.Items.Length == 0)
                return string.Empty;

            StringBuilder sbFunctions = new StringBuilder();
            for (int i = 0; i < functions.Items.Length; i++)
            {
                // ;HacksSeparatorFunction(); is appended after each item's string here.
                sbFunctions.AppendFormat("{0};HacksSeparatorFunction();", FunctionStringWithSeparators(functions.Items[i], objCode, modeCode));
            }
            // Markers become real syntax only at this outermost level, so nested macro output is
            // already converted when it is embedded;
            // f#parameterstart#1#parameterseparator#'a'#parameterend# becomes f(1,'a').
            return sbFunctions.ToString().Replace("#parameterstart#", "(").Replace("#parameterend#", ")").Replace("#parameterseparator#", ",");
        }

        #endregion

        #region FunctionStringWithSeparators

        /// <summary>
        /// Строка функции
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private static string FunctionStringWithSeparators(FunctionsFunction function, string objCode, string modeCode)
        {
            string strFunction;
            try
            {

                //Вынимаем из метода MacroExecutor js-строку и отрабатываем её
                if (Utils.IsStringsEqual(function.Name, "MacroExecuter") || Utils.IsStringsEqual(function.Name, "Macro"))
                {
                    strFunction = FunctionByMacroExecutor(function, objCode, modeCode);
                    return strFunction;
                }
                
                // A non-empty Condition wraps the call in if (_mmx.CheckCondition("...")), with
                // the condition text placed inside the double quotes as written.
                string strIfFunction = Utils.IsStringEmpty(function.Condition) ? string.Empty : string.Format("if (_mmx.CheckCondition(\"{0}\"))", function.Condition);
                strFunction = string.Format("{0}{1}#parameterstart#{2}#parameterend#;HacksSeparatorFunction();",
                         strIfFunction,
                         function.Name.Replace(".", "_"),
                         ParametersStringWithSeparator(function, objCode, modeCode));
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the function name, keeping only the message of the
                // original exception.
                throw new Exception(string.Format("Ошибка определения строки функции [{0}]\r\n[{1}]", function.Name, ex.Message));
            }
            return strFunction;
        }

        #endregion

        #region Функции по макросам в виде выполняемого JS

        public static string FunctionByMacroExecutor(FunctionsFunction function)
        {
            return FunctionByMacroExecutor(function, string.Empty, string.Empty);
        }

        public static string FunctionByMacroExecutor(FunctionsFunction function, string objCode)
        {
            return FunctionByMacroExecutor(function, objCode, string.Empty);
        }

        public static string FunctionByMacroExecutor(FunctionsFunction function, string objCode, string modeCode)
        {
            // Нода с макросом вызова ( по которой шел автовызов )
            string mode = function.Param.First(p => Utils.IsStringsEqual(p.Name, "object")).Value;
            // The parameter named object gives the settings key's first part and property gives
            // the second; First throws if either is absent.
            string code = function.Param.First(p => Utils.IsStringsEqual(p.Name, "property")).Value;

            CommandArguments args = new CommandArguments();

            // A missing or empty setting yields an empty string rather than an error.
            string xmlString = SettingsAdapter.GetValue(args, mode, code);
            if (Utils.IsStringEmpty(xmlString))
                return string.Empty;
            return FunctionsStringJS(FunctionsByXMLstring(xmlString), objCode, modeCode);
        }

        public static string FunctionByMacroExecutor(string jsFunction)
        {
            return FunctionByMacroExecutor(jsFunction, string.Empty, string.Empty);
        }

        public static string FunctionByMacroExecutor(string jsFunction, string objCode)
        {
            return FunctionByMacroExecutor(jsFunction, objCode, string.Empty);
        }

        public static string FunctionByMacroExecutor(string jsFunction, string objCode, string modeCode)
        {
            // Нода с макросом вызова ( по которой шел автовызов )
            string strFunctionMacro = jsFunction.Split(new [] { ')' })[0];
            // Takes the text up to the first closing bracket and after the opening one: for
            // X('A','B') the first argument, A, with quotes removed and trimmed, is the settings
            // object.
            string strTemp = strFunctionMacro.Split(new[] { '(' })[1];
            string strCode = strTemp.Split(new[] { ',' })[0].Replace("'", "").Trim();

            // Repeats the same split to take the second argument, B, as the property.
            string strFunctionMacroArgument = jsFunction.Split(new[] { ')' })[0];
            string strTemp2 = strFunctionMacroArgument.Split(new[] { '(' })[1];
            string strMode = strTemp2.Split(new[] { ',' })[1].Replace("'", "").Trim();

            CommandArguments args = new CommandArguments();

            // Like the FunctionsFunction overload, the stored XML is expanded recursively with the
            // same objCode and modeCode.
            string xmlString = SettingsAdapter.GetValue(args, strCode, strMode);
            if (Utils.IsStringEmpty(xmlString))
                return string.Empty;
            return FunctionsStringJS(FunctionsByXMLstring(xmlString), objCode, modeCode);
        }

        #endregion

        #region ParametersStringWithSeparator(параметры и их типы функции)

        /// <summary>
        /// Список параметров для строки функции
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private static string ParametersStringWithSeparator(FunctionsFunction function, string objCode, string modeCode)
        {
            StringBuilder strParams = null;
            try
            {
                strParams = new StringBuilder();
                // No parameters means an empty argument list, even if macroses.xml names some.
                if (function.Param == null)
                    return string.Empty;
                if (function.Param.Length == 0)
                    return string.Empty;

                // macroses.xml can fix the argument order by name for this function, and each
                // listed name may give alternatives separated by |.
                Func func = FunctionInfo(function.Name);
                string strNamesParameters;
                //Если есть параметры вызова метода в Macroses.xml
                if (func != null && Utils.IsStringEmpty(func.NamesParameters) == false)
                {

                    strNamesParameters = func.NamesParameters;
                    // Spaces are removed so a list like "a, b" splits into a and b.
                    strNamesParameters = strNamesParameters.Replace(" ", string.Empty);
                    string[] arrParams = strNamesParameters.Split(new char[] { ',' });
                    for (int i = 0; i < arrParams.Length; i++)
                    {
                        // A listed name with no matching parameter becomes '' through the null
                        // branch of ParameterValue, which keeps later arguments in position.
                        strParams.AppendFormat("{0}#parameterseparator#", ParameterValue(arrParams[i], function, objCode, modeCode));
                    }
                }
                else
                {
                    for (int i = 0; i < function.Param.Length; i++)
                    {
                        // Without a macroses.xml entry, parameters follow XML order and are
                        // evaluated with an empty objCode and modeCode.
                        strParams.AppendFormat("{0}#parameterseparator#", ParameterValue(function.Param[i]));
                    }
                }
                // Switches to | as the separator to find empty arguments, and trailing empties are
                // dropped; values 1, empty and 'a' join as 1||'a'.
                string strPars = strParams.Replace("#parameterseparator#", "|").ToString().TrimEnd(new char[] { '|' });
                // Replace does not rescan its own output, so ||| needs two passes: the first gives
                // |''||, the second |''|''|. Each empty argument between others thus becomes ''.
                strPars = strPars.Replace("||", "|''|");
                strPars = strPars.Replace("||", "|''|");
                // Restores the marker for FunctionsStringJS to replace with commas.
                strPars = strPars.Replace("|", "#parameterseparator#");
                return strPars;
            }
            catch (Exception ex)
            {
                string message = string.Format("Ошибка определения параметров функции [{0}]\r\n[{1}]", function.Name, ex.Message);
                throw new Exception(message);
            }
        }

        public static string ParameterValue(string paramName, FunctionsFunction function)
        {
            return ParameterValue(GetParamByName(paramName, function), string.Empty, string.Empty);
        }

        public static string ParameterValue(string paramName, FunctionsFunction function, string objCode, string modeCode)
        {
            return ParameterValue(GetParamByName(paramName, function), objCode, modeCode);
        }

        /// <summary>
        /// Параметр
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private static string ParameterValue(FunctionsFunctionParam param)
        {
            return ParameterValue(param, string.Empty, string.Empty);
        }

        /// <summary>
        /// Параметр
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private static string ParameterValue(FunctionsFunctionParam param, string objCode, string modeCode)
        {
            string strParam;
            try
            {
                // A parameter that was not found by name becomes the empty string literal ''.
                if (param == null)
                {
                    strParam = "''";
                    return strParam;
                }

                string name = param.Name;
                string type = param.Type;
                string value = param.Value;

                // Name and Type are required; Value is used as given.
                if (Utils.IsStringEmpty(name))
                    throw new Exception("Пустое имя параметра функции");
                
                if (Utils.IsStringEmpty(type))
                    throw new Exception(string.Format("Не задан тип параметра [{0}] функции", name));

                // A value containing #squery(template) is replaced by the scalar result of
                // dbo.ParamValues_CDM for objCode and the template, or for modeCode when the
                // template is empty; x#squery(M1) calls it with 'M1' as the second argument.
                if (value.ToLower().Contains("#squery("))
                {
                    CommandArguments args = CommandArgumentsBuilder.Create();
                    string mode = value.Split(new[] { "#squery(" }, StringSplitOptions.None)[1];
                    string template = mode.Split(')')[0].Trim();
                    modeCode = Utils.IsStringEmpty(template) ? modeCode : template;
                    // EscapeSqlLiteral doubles quotes because both codes are embedded as SQL
                    // string literals.
                    string sqlCommand = string.Format("dbo.ParamValues_CDM('{0}','{1}')", EscapeSqlLiteral(objCode), EscapeSqlLiteral(modeCode));
                    // The connection is opened for this one call and disposed after it.
                    using (DbConnection conn = DataProvider.GetOpenConnection(args))
                        value = (string)DataProvider.ExecuteScalarFunction(args, conn, sqlCommand);

                }

                // Rel lists names for positional placeholders: with Rel a,b the value's {1}
                // becomes {a} and {2} becomes {b}, and empty entries leave their placeholder
                // unchanged.
                if (param.Rel == null)
                {
                    param.Rel = "";
                }
                string[] buf = param.Rel.Split(new char[] { ',' });
                for (int i = 0; i < buf.Length; i++)
                {
                    if (!Utils.IsStringEmpty(buf[i]))
                    {
                        string _pri = "{" + (i + 1) + "}";
                        buf[i] = "{" + buf[i] + "}";
                        value = value.Replace(_pri, buf[i]);
                    }
                }
                // Single quotes become double quotes so that they do not end the single-quoted
                // literal built next.
                value = value.Replace("'", "\"");

                // Type integer is emitted bare and any other type quoted, so an empty integer
                // value leaves an empty argument that ParametersStringWithSeparator fills with ''.
                strParam = Utils.IsStringsEqual(type, "integer") ? value : string.Format("'{0}'", value);
            }
            catch (Exception ex)
            {
                string message = string.Format("Ошибка определения значения параметра :: [{0}]", ex.Message);
                throw new Exception(message);
            }
            return strParam;
        }

        /// <summary>
        /// Экранирование значения для строкового литерала SQL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes for use inside a SQL string literal; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Параметр по имени
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="function"></param>
        /// <returns></returns>
        private static FunctionsFunctionParam GetParamByName(string paramName, FunctionsFunction function)
        {
            // An empty name or a missing function returns null, which becomes a '' argument.
            if (Utils.IsStringEmpty(paramName))
                return null;
            if (function == null)
                return null;
            paramName = paramName.Trim(new char[] { ' ' });

            //Получаем второстепенные имена параметра
            string[] secondaryNames = paramName.Split(new char[] { '|' });
            foreach (string secondaryName in secondaryNames)
            {
                foreach (FunctionsFunctionParam param in function.Param)
                {
                    //Если нашли дополнительное имя параметра в первоистоник
                    if (Utils.IsStringsEqual(secondaryName, param.Name))
                        return param;
                }
            }
            return null;
        }

        #endregion

        // Информация по функции для хитрых макросов
        private static Func FunctionInfo(string functionName)
        {
            // macroses.xml is deserialized once and kept in WBCache under allCallerMacrosInfo, and
            // later calls use the cached object.
            FuncsInfo functionsInfo = WBCache.Get("allCallerMacrosInfo", 0) as FuncsInfo;
            if (functionsInfo != null)
                return functionsInfo[functionName];

            string strText = Utils.GetTextFromFile(PathProvider.Current.MapPhisical("Settings") + "\\macroses.xml");

            try
            {
                var reader = new StringReader(strText);

                var serializer = new XmlSerializer(typeof(FuncsInfo));
                // Read through SafeXmlSettings, so DTDs are rejected.
                functionsInfo = serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings())) as FuncsInfo;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("FunctionInfo: Ошибка десериализации XML строки : {0} [{1}]", 0, ex.Message));
            }
            // A file that deserializes to nothing is reported as an error instead of being cached.
            if (functionsInfo == null)
                throw new Exception("FunctionInfo: Не обнаружена информация о макросах");

            // Caching happens only after a successful load, so a failed read is tried again on the
            // next call.
            WBCache.Set(functionsInfo, "allCallerMacrosInfo", 0);

            return functionsInfo[functionName];
        }

        /// <summary>
        /// Настройки чтения XML без DTD и внешних сущностей
        /// </summary>
        /// <returns></returns>
        private static XmlReaderSettings SafeXmlSettings()
        {
            // Every XML read in this class uses these settings: DTD processing prohibited and no
            // resolver for external resources.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return settings;
        }

        #region PseudoFunctions

        /// <summary>
        /// Строка функций по XML-строке с метками параметров (#parameterstart#, #parameterseparator#,
        /// #parameterend#) и разделителем ";HacksSeparatorFunction();": вызывающий разбирает её сам
        /// </summary>
        public static string PseudoFunctions(string xmlString)
        {
            // Leaves the parameter markers unreplaced, unlike FunctionsStringJS, and returns an
            // empty string for null or empty XML.
            Functions functions = FunctionsByXMLstring(xmlString);
            if (functions == null)
                return string.Empty;

            StringBuilder sbFunctions = new StringBuilder();
            for (int i = 0; i < functions.Items.Length; i++)
            {
                sbFunctions.AppendFormat("{0};HacksSeparatorFunction();", FunctionStringWithSeparators(functions.Items[i], string.Empty, string.Empty));
            }
            return sbFunctions.ToString();
        }

        /// <summary>
        /// JS-строка функций по XML-строке
        /// </summary>
        public static string JSFunctionsFromXML(string xmlString)
        {
            // Same as FunctionsStringJS with an empty objCode and modeCode.
            return FunctionsStringJS(xmlString);
        }

        #endregion

        #region FunctionsByXMLstring

        /// <summary>
        /// Функции по XML-строке
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static Functions FunctionsByXMLstring(string xmlString)
        {
            // Null or empty XML returns null instead of throwing, and the callers here treat that
            // as having no functions.
            if (Utils.IsStringEmpty(xmlString)) return null;
            try
            {
                StringReader reader = new StringReader(xmlString);

                XmlSerializer serializer = new XmlSerializer(typeof(Functions));
                return (Functions)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings()));
            }
            catch (Exception ex)
            {
                // Parse failures are logged with the whole XML text, which is also included in the
                // rethrown message.
                string message = string.Format("PseudoFunctions_: Ошибка десериализации XML строки : {0} [{1}]", xmlString, ex.Message);
                Logger.Error(message, ex);
                throw new Exception(message);
            }
        }

        #endregion
    } 
}
