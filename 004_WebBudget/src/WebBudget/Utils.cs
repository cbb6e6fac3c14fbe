using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Globalization;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using Allabex.Core.Collections;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.Identifiers;
using Allabex.Webservice.Lib;
using Allabex.Meta.DomainObjects;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Core.Logging;

namespace WebBudget
{
    /// <summary>
    /// Класс, содержащий полезные функции порой не только для WEB- программирования.
    /// </summary>
    public partial class Utils
    {
        /// <summary>
        /// Режимы перезаписи при создании таблицы по строкам.
        /// </summary>
        public enum ModeRewrite
        {
            /// <summary>
            /// Без учета ключа
            /// </summary>
            YES,
            /// <summary>
            /// С учетом ключа
            /// </summary>
            NO
        }
        /// <summary>
        /// Скрытое поле с данными для скриптов страницы.
        /// </summary>
        public static void CreateHiddenField(string id, object value, System.Web.UI.ControlCollection controls)
        {
            System.Web.UI.HtmlControls.HtmlInputHidden hidden = new System.Web.UI.HtmlControls.HtmlInputHidden();
            hidden.ID = id;
            hidden.Value = Convert.ToString(value);
            controls.Add(hidden);
        }

        /// <summary>
        /// Сравнение двух строк без учета регистра
        /// </summary>
        /// <param name="stringA">строка 1</param>
        /// <param name="stringB">строка 2</param>
        /// <returns>Строки равны? Истина или Ложь</returns>
        public static bool IsStringsEqual(object stringA, object stringB)
        {
            // A null on either side is never equal, even null compared with null.
            if (stringA == null || stringB == null) return false;
            // Both sides are trimmed and lowercased before comparing, so " ABC" equals "abc".
            // Numbers compare by their text, so 8 equals "8".
            return stringA.ToString().Trim().ToLower() == stringB.ToString().Trim().ToLower();
        }

        /// <summary>
        /// Строка пуста?
        /// </summary>
        /// <param name="stringA">Проверяемая строка</param>
        /// <returns>Строка пуста? Истина или Ложь</returns>
        public static bool IsStringEmpty(object stringA)
        {
            // Besides null, blanks and DBNull, the words "null", "\"null\"", "na" and "undefined"
            // also count as empty, in any case. These are the values that arrive from the browser
            // when no value is set.
            return stringA == null ||
            stringA.ToString().Trim() == String.Empty ||
            stringA == DBNull.Value ||
            stringA.ToString().ToLower().Trim() == "\"null\"" ||
            stringA.ToString().ToLower().Trim() == "null" ||
            stringA.ToString().Trim().ToLower() == "na" ||
            stringA.ToString().ToLower().Trim() == "undefined";
        }

        /// <summary>
        /// Это число? Вместо библиотечной, т.к. при ошибке, происходит исключение,
        /// а для проверки это недопустимо, т.к. от этой проверки может зависеть
        /// выполнение метода. Сделано за ради скорости.
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Число? Да или Нет</returns>
        public static bool IsNumber(object value)
        {
            if (IsStringEmpty(value)) return false;

            try
            {
                double tmpValue;
                // TryParse uses the current culture, so the decimal separator follows the server
                // settings.
                return double.TryParse(value.ToString(), out tmpValue);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Сохранение текста в файл
        /// </summary>
        /// <param name="path">Полный путь к файлу</param>
        /// <param name="content">Строка</param>
        public static void SaveTextToFile(string path, string content)
        {
            try
            {
                // Any existing file is overwritten, and the text is written as UTF-8.
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
                {
                    sw.Write(content);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при сохранении текста в файл.", ex);
                // The error is logged and then thrown again, so callers still see the failure.
                throw;
            }
        }
        /// <summary>
        /// Извлечение текста из файла
        /// </summary>
        /// <param name="path">Полный путь к файлу</param>
        /// <returns>Текст содержащийся в файле</returns>
        public static string GetTextFromFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    Logger.Info(string.Format("Файл {0} не найден.", path));
                    // A missing file gives null rather than an exception. Other read errors are
                    // logged and thrown again.
                    return null;
                }
                string strContent;
                using (StreamReader sr = new StreamReader(path))
                {
                    strContent = sr.ReadToEnd();
                    sr.Close();
                }
                return strContent;
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при извлечении текста из файла", ex);
                throw;
            }
        }

        /// <summary>
        /// Получение строки с датами для отображения в браузере
        /// </summary>
        /// <returns>Даты</returns>
        public static string GetShowDate()
        {
            UserSqlDates usd = UserSqlDates.Instance;
            // An empty string means no user dates are set.
            if (usd == null) { return ""; }
            string strShowDate = CustomDateTime.ConvertToDMYP(usd.Current, CustomDateTime.DF.YMD) + " [" +
                CustomDateTime.ConvertToDMYP(usd.Begin, CustomDateTime.DF.YMD) + " - " +
                CustomDateTime.ConvertToDMYP(usd.End, CustomDateTime.DF.YMD) + "]";
            return strShowDate;
        }

        /// <summary>
        /// Отобрать уникальные записи
        /// </summary>
        /// <param name="datatable">Таблица</param>
        /// <param name="fieldName">Имя поля (колонки)</param>
        /// <returns>Результат</returns>
        public static DataTable DistinctDataTableForField(DataTable datatable, string fieldName)
        {
            if (IsStringEmpty(fieldName))
            {
                Logger.Error("DistinctDataTableForField не отработан. fieldName не определен.");
                return datatable;
            }
            if (datatable == null)
            {
                Logger.Error("DistinctDataTableForField не отработан. datatable = null.");
                return null;
            }
            if (!datatable.Columns.Contains(fieldName))
            {
                Logger.Error("DistinctDataTableForField не отработан. в таблице отсутствует колонка [" + fieldName + "]");
                return datatable;
            }
            string select = string.Empty;
            Type type = datatable.Columns[fieldName].DataType;
            if (type == typeof(string))
            {
                select = "{0}='{1}'";
            }
            // Only string and integer columns get a filter template. Any other type leaves the
            // template empty, so the table is returned unchanged.
            if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long) || type == typeof(byte))
            {
                select = "{0}={1}";
            }

            if (IsStringEmpty(select))
            {
                Logger.Error("DistinctDataTableForField не отработан. тип колонки " + datatable.Columns[fieldName].DataType + " не обрабатывается методом");
                return datatable;
            }

            try
            {
                // Rows come back sorted by the field, so equal values sit next to each other.
                // Skipping by the number of matches then lands on the first row of the next value.
                DataRow[] rows = datatable.Select("", fieldName);
                DataTable clone = datatable.Clone();

                int i = 0;
                while (rows.Length > i)
                {
                    object nextChange = rows[i][fieldName];
                    string filter = select;
                    if (nextChange == null || nextChange == DBNull.Value)
                    {
                        // Null values cannot match "=" in a filter, so the null rows are counted
                        // as one group by a clause of their own.
                        filter = "{0} is null";
                    }
                    DataRow[] nextChanges = datatable.Select(string.Format(filter, fieldName, nextChange));
                    int count = nextChanges.Length;
                    // Only the first row of each value group is kept, with all its columns.
                    clone.Rows.Add(rows[i].ItemArray);
                    i = i + count;
                }

                return clone;
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка отбора DistinctDataTableForField() по колонке [" + fieldName + "]", ex);
                return datatable;
            }
        }

        /// <summary>
        /// Мин. значение в колонке
        /// </summary>
        /// <param name="datatable">Таблица</param>
        /// <param name="columnName">Код колонки</param>
        /// <returns>Мин. значение для колонки</returns>
        public static int MinValue(DataTable datatable, string columnName)
        {
            int result;
            try
            {
                if (!datatable.Columns.Contains(columnName))
                {
                    result = 0;
                }
                else
                {
                    object test = datatable.Compute(string.Format("Min({0})", columnName), "");
                    // Min over no rows comes back as DBNull, which IsStringEmpty treats as empty,
                    // so the result is 0.
                    result = IsStringEmpty(test) ? 0 : Convert.ToInt32(test);
                }
            }
            catch (Exception)
            {
                // -1 marks a failure, such as a non-numeric column. A missing column or a table
                // with no values gives 0 instead.
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Мин. значение в колонке для новой записи
        /// </summary>
        /// <param name="datatable">Таблица</param>
        /// <param name="columnName">Код колонки</param>
		/// <returns>Мин. значение для колонки</returns>
        public static int MinValueForNewRecord(DataTable datatable, string columnName)
        {
            int result = MinValue(datatable, columnName);
            // New records get keys below every existing key, and the result is never positive.
            // Minimum 5 gives -1, minimum -3 gives -4, and minimum 0 or an empty column gives -1.
            // The error result -1 from MinValue gives -2.
            return result <= 0 ? result - 1 : -1;
        }

        /// <summary>
        /// Получить строку со значением ячейки a datarow
        /// </summary>
        /// <param name="row">Строка</param>
        /// <param name="columnName">Код колонки</param>
        /// <returns>Значение</returns>
        public static string CellValue(DataRow row, string columnName)
        {
            if (row.Table.Columns.Contains(columnName) && !IsStringEmpty(row[columnName]))
            {
                string str = row[columnName].ToString().Trim();
                if (row.Table.Columns[columnName].DataType == typeof(DateTime))
                {
                    // A DateTime cell is cut to the first ten characters of its ToString output,
                    // which depends on the current culture's date form. The cut is meant to keep
                    // the date part only.
                    str = str.Substring(0, 10);
                }
                return str.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Получить строку со значением ячейки a datarow (значение в нижнем регистре без пробелов в начале и конце)
        /// </summary>
        /// <param name="row">Строка</param>
        /// <param name="columnName">Код колонки</param>
        /// <returns>Значение</returns>
        public static string CellValueToLower(DataRow row, string columnName)
        {
            if (row.Table.Columns.Contains(columnName) && !IsStringEmpty(row[columnName]))
            {
                string str = row[columnName].ToString().Trim().ToLower();
                if (row.Table.Columns[columnName].DataType == typeof(DateTime))
                {
                    str = str.Substring(0, 10);
                }
                return str.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Получить объект со значением ячейки.
        /// </summary>
        /// <param name="datatable">Таблица DataTable.</param>
        /// <param name="columnName">Код колонки</param>
        /// <param name="filterExpression">Выражение фильтра (ключ)</param>
        /// <returns>Значение</returns>
        public static object CellValue(DataTable datatable, string columnName, String filterExpression)
        {

            if (datatable == null) { return null; }

            // Only the first matching row is used. A missing table, no match or a missing column
            // all give null.
            DataRow[] rows = datatable.Select(filterExpression);
            if (rows.Length != 0)
            {
                if (datatable.Columns.Contains(columnName))
                {
                    return rows[0][columnName];

                }
                else
                {
                    return null;
                }
            }

            return null;
        }


        /// <summary>
        /// Преобразовать массив строк таблицы в объект таблицы
        /// </summary>
        /// <param name="srcTable">Исходная таблица</param>
        /// <param name="rows">Массив строк</param>
        /// <param name="mode">Режимы перезаписи при создании таблицы по строкам</param>
        /// <returns>Объект таблицы</returns>
        public static DataTable TableFromRows(DataTable srcTable, DataRow[] rows, ModeRewrite mode)
        {
            // YES builds an empty copy of the structure. NO appends straight into srcTable itself,
            // so the caller's table grows.
            DataTable result = mode == ModeRewrite.YES ? srcTable.Clone() : srcTable;
            bool hasPrimaryFields = result.Columns.Contains("PRM_KEY");
            if (hasPrimaryFields)
            {
                // The key is set on the source table too, so the caller's table is changed even in
                // YES mode.
                srcTable.PrimaryKey = new DataColumn[1] { srcTable.Columns["PRM_KEY"] };
                result.PrimaryKey = new DataColumn[1] { result.Columns["PRM_KEY"] };
            }
            foreach (DataRow row in rows)
            {
                if (!hasPrimaryFields)
                {
                    result.Rows.Add(row.ItemArray);
                }
                else
                {
                    // With a PRM_KEY column, a row whose key is already present is skipped, and
                    // the first occurrence wins. Without that column, every row is added,
                    // duplicates included.
                    if (!result.Rows.Contains(row["PRM_KEY"]))
                    {
                        result.Rows.Add(row.ItemArray);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить значение из строки, содержащей key=value;key2=value2;key3=value3;
        /// </summary>
        /// <param name="strArray">Исходная строка</param>
        /// <param name="key">Ключ в исходном масиве</param>
        /// <param name="arrSeparator">Сепаратор между ключами и значениями</param>
        /// <param name="paraSeparator">Сепаратор между ключем и значением</param>
        /// <returns>Значение</returns>
        public static string ValueByKeyFromArray(String strArray, string key, char arrSeparator, char paraSeparator)
        {
            String[] arrEvents = strArray.Split(arrSeparator);
            foreach (String arrEvent in arrEvents)
            {
                String[] para = arrEvent.Split(paraSeparator);
                // The key is matched trimmed and without regard to case. An item with a matching
                // key but no paraSeparator throws when its value is read. An empty string is
                // returned when the key is absent.
                if (IsStringsEqual(para[0], key))
                    return para[1];
            }
            return "";
        }

        /// <summary>
        /// Индекс в массиве
        /// </summary>
        /// <param name="array">Масив</param>
        /// <param name="value">Строка</param>
        /// <returns>Индекс искомого, иначе -1</returns>
        public static int IdxInArray(string[] array, string value)
        {
            // A null array gives -1. Matching uses IsStringsEqual, so case and surrounding spaces
            // are ignored.
            if (array == null) { return -1; }
            for (int i = 0; i < array.Length; i++)
            {
                if (IsStringsEqual(array[i], value))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Находится ли искомое в массиве? В отличии от IdxInArray определяет только факт.
        /// </summary>
        /// <param name="strArray">Исходная строка</param>
        /// <param name="value">Искомый параметр</param>
        /// <returns>Истина или Ложь</returns>
        public static bool ExistInStrArray(string strArray, string value)
        {
            return ExistInStrArray(strArray, value, ",");
        }

        /// <summary>
        /// Проверка на содержание подстроки в строке
        /// </summary>
        /// <param name="strArray">Строка, в которой ищем</param>
        /// <param name="value">Подстрока, которую ищем</param>
        /// <param name="sep">Разделитель, обамящий искомый параметр</param>
        /// <returns>Результат проверки</returns>
        public static bool ExistInStrArray(string strArray, string value, string sep)
        {
            sep = sep ?? ",";
            // Both sides are wrapped in the separator so that only whole items match. For example,
            // "12" is not found in "112,5" because ",12," does not occur in ",112,5,". A null list
            // or value counts as empty, and a null separator falls back to ",".
            return (sep + (strArray ?? string.Empty) + sep).IndexOf(sep + (value ?? string.Empty) + sep) > -1;
        }

        /// <summary>
        /// Колонка по alias, Code
        /// </summary>
        /// <param name="columnName">Имя колонки</param>
        /// <param name="alias">Alias таблицы</param>
        /// <param name="documentData">DocumentData</param>
        /// <returns>Колонка таблицы</returns>
        public static DataColumn ColumnByDocumentAlias(string columnName, string alias, FormData documentData)
        {
            if (IsStringEmpty(alias)) { throw new Exception("ColumnByDocumentAlias: Не задан код alias"); }
            if (IsStringEmpty(columnName)) { throw new Exception("ColumnByDocumentAlias: Не задан код колонки"); }
            if (documentData == null) { throw new Exception("ColumnByDocumentAlias: Не задан documentData"); }
            // The column name is looked up as given, so a missing column gives null.
            return documentData.CurrentTable(alias).Columns[columnName];
        }

        /// <summary>
        /// Тип колонки.
        /// </summary>
        /// <param name="type">Тип колонки в приложении</param>
        /// <returns>Тип колонки для SQL Server</returns>
        public static string StrSQLColumnType(string type)
        {
            // Boolean is mapped to int. Unknown or empty types become varchar.
            type = IsStringEmpty(type) ? "" : type.ToLower();
            switch (type)
            {
                case "system.int":
                case "system.boolean":
                case "system.int16":
                case "system.int32":
                case "system.int64":
                    return "int";
                case "system.decimal":
                    return "numeric";
                case "system.datetime":
                    return "datetime";
                default: return "varchar";
            }
        }

        /// <summary>
        /// Получить символ типа по ASP - типу
        /// </summary>
        /// <param name="aspType">ASP - тип</param>
        /// <returns>Паспортный тип: (C)haracter, (D)ate, (L)ogical, (N)umeric, (M)emo, (P)icture, (G)eneral, (W)dgital image </returns>
        public static string DataTypeChar(string aspType)
        {
            // aspType must not be null. Unknown control types fall back to "C".
            switch (aspType.ToLower())
            {
                case "gc_numeric":
                case "webnumericedit":
                    return "N";
                case "gc_moneybox":
                    return "Y";
                case "gc_datetime":
                case "rc_datetime":
                case "webdatetimeedit":
                case "webdatechooser":
                    return "D";
                case "gc_checkbox":
                case "checkbox":
                    return "B";
                default: return "C";
            }
        }

        /// <summary>
        /// Заменить таблицу в наборе таблиц по порядковому номеру
        /// </summary>
        /// <param name="ds">Исходный набор (порядок изменяться не будет)</param>
        /// <param name="table">Вставляемая таблица</param>
        /// <param name="index">Порядковый номер</param>
        /// <returns>Измененный набор таблиц</returns>
        public static DataSet DataTableReplaceInDS(DataSet ds, DataTable table, int index)
        {
            // The index must be below the table count, or an exception is thrown.
            if (ds.Tables.Count <= index) { throw new Exception("Индекс больше количества."); }

            DataSet result = new DataSet();
            for (int j = 0; j < index; j++)
            {
                result.Tables.Add(ds.Tables[j].Copy());
            }
            // The inserted table takes the name of the table it replaces, so lookups by name still
            // work. The set's order is kept.
            table.TableName = ds.Tables[index].TableName;
            result.Tables.Add(table.Copy());
            for (int j = index + 1; j < ds.Tables.Count; j++)
            {
                result.Tables.Add(ds.Tables[j].Copy());
            }

            // Очищаем исходный набор таблиц
            while (ds.Tables.Count > 0)
            {
                ds.Tables.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Добавить данные в хеш
        /// </summary>
        /// <param name="dest">Целевой хеш</param>
        /// <param name="source">Источник данных</param>
        public static void HashtableAddData(Hashtable dest, Hashtable source)
        {
            foreach (object key in source.Keys)
            {
                // Keys already in dest keep their values. Only keys missing from dest are copied
                // over.
                if (!dest.ContainsKey(key))
                {
                    dest.Add(key, source[key]);
                }
            }
        }

        /// <summary>
        /// Сервисный режим документа
        /// </summary>
        /// <param name="objCode">Код объекта</param>
        /// <param name="links">Строка с links</param>
        /// <param name="buttonCode">Код кнопки, запускающей этот режим. Если кнопка не определена, то пустая строка</param>
        /// <returns>Протокол выполнения</returns>
        public static DataRow ServiceModule_Form(string objCode, string links, string buttonCode)
        {
            Logger.Info(string.Format("Начало ServiceModule_Form({0},{1},{2})", objCode, links, buttonCode));

            var serviceModuleIdentifier = new ServiceModuleIdentifier();
            serviceModuleIdentifier.ObjectCode = objCode;
            // links must not be null. An empty string gives a list with one empty item.
            serviceModuleIdentifier.Links = links.Split(',').ToList();
            serviceModuleIdentifier.Mode = buttonCode;

            ((ITextLogger)Loggers.Main).Info("Выполнение сервисного режима " + buttonCode);

            var loadCommandArguments = new LoadCommandArguments(null, null, serviceModuleIdentifier);
            var report = DomainProxy<HtmlResult>.ExecuteCommand(new DocumentAdapter().ServiceModule, loadCommandArguments);

            var apCex = CommandArgumentsBuilder.Create();
            var protokolData = HtmlReportHelper.GetHtmlCodeRow(apCex, report.Data);
            // The first cell changes from HTML text to the virtual path of the saved protocol
            // file.
            protokolData[0] = CreateFileHtmlProtocol(protokolData[0].ToString());

            Logger.Info("Конец ServiceModule_Form()");
            return protokolData;
        }

        /// <summary>
        /// Выполнить сервисный режим.
        /// </summary>
        /// <param name="tableList">Исходная таблица (типа списка)</param>
        /// <param name="tableDict">Исходная таблица (типа справочника)</param>
        /// <param name="linksList">Строка links из списка (если разделитель ","). Если доллжны использоваться все links то пустая строка</param>
        /// <param name="linksDict">Строка links из справочника  (если разделитель ","). Если должны использоваться все links то пустая строка</param>
        /// <param name="linksDictOld">Строка links из справочника  (если разделитель ","). Если должны использоваться все links то пустая строка</param>
        /// <param name="codeDict">Код объекта справочника</param>
        /// <param name="closeCodeDict">Код закрывающего объекта из справочника</param>
        /// <param name="buttonCode">Код кнопки, запускающей этот режим. Если кнопка не определена, то пустая строка</param>
        /// <param name="docCode">Код документа</param>
        /// <param name="p1">Параметры вызова. Имена параметров</param>
        /// <param name="p2">Параметры вызова. Значения параметров</param>
        /// <param name="rn">Rn</param>
        /// <param name="rnChild">RnChild</param>
        /// <param name="doc">RnChild</param>
        /// <param name="check">Если 1 - обработка элементов справочника делать только с чекнутыми, иначе - как обычно</param>
        /// <param name="sobjects">Закрытые объекты по входу</param>
        /// <param name="dictMask">Маска обработки входящих из справочника</param>
        /// <returns>Массив строк, первый элемент - resolution, второй - имя/путь файла с историей</returns>
        public static ServiceModuleExtResult ServiceModuleExt(string tableList, string tableDict, string linksList, string linksDict, string linksDictOld, string codeDict, string closeCodeDict, string buttonCode, string docCode, string p1, string p2, string rn, string rnChild, string doc, int check, string sobjects, string dictMask)
        {
            ((ITextLogger)Loggers.Main).Info(string.Format("Начало ServiceModuleExt({0},{1},{2})", docCode, buttonCode, tableDict));

            var serviceModuleIdentifier = new ServiceModuleIdentifier();
            serviceModuleIdentifier.Mode = buttonCode;
            serviceModuleIdentifier.ObjectCode = docCode;
            serviceModuleIdentifier.Links = linksList.Split(',').ToList();
            serviceModuleIdentifier.TableLinks = tableList;
            // An empty linksList still splits into one empty item, so SkipLinks tells the mode to
            // ignore Links.
            serviceModuleIdentifier.SkipLinks = IsStringEmpty(linksList);
            serviceModuleIdentifier.TableDict = tableDict;
            // DictLinks is null rather than an empty list when no dictionary links are given, and
            // empty items are dropped.
            serviceModuleIdentifier.DictLinks = IsStringEmpty(linksDict) ? null : linksDict.Split(new [] {','}, StringSplitOptions.RemoveEmptyEntries).ToList();
            serviceModuleIdentifier.CloseCode = closeCodeDict;
            // Only the exact value 1 turns the checked-only mode on.
            serviceModuleIdentifier.NCheck = check == 1;
            serviceModuleIdentifier.ObjectParameters = StringDictionaryBySV(p1, p2);

            // The mask is compared as text, so both 8 and "8" match. The mask switches the call to
            // a diff between the old and new link lists.
            if (IsStringsEqual(dictMask, 8))
            {
                var newValues = linksDict.Split(',');
                var oldValues = linksDictOld.Split(',');
                var removed = oldValues.Where(val => !IsStringEmpty(val) && Array.IndexOf(newValues, val) < 0).ToList();
                // Added links are flagged "1" and removed ones "0". Empty items and links present
                // in both lists are ignored. All added links come before all removed ones.
                var added = newValues.Where(val => !IsStringEmpty(val) && Array.IndexOf(oldValues, val) < 0).ToList();

                serviceModuleIdentifier.DictValues = new List<string[]>();

                foreach (var val in added)
                {
                    serviceModuleIdentifier.DictValues.Add(new []{"1", val});
                }
                foreach (var val in removed)
                {
                    serviceModuleIdentifier.DictValues.Add(new[] { "0", val});
                }
            }

            var loadCommandArguments = new LoadCommandArguments(null, null, serviceModuleIdentifier);
            var report = DomainProxy<HtmlResult>.ExecuteCommand(new DocumentAdapter().ServiceModule, loadCommandArguments);
            return ServiceModuleExt(report);
        }

        public static ServiceModuleExtResult ServiceModuleExt(HtmlResult report)
        {
            // The protocol file is written before the result is checked, so even an empty result
            // has a protocol file.
            string fileName = CreateFileHtmlProtocol(report);
            DataSet resDS = report.Data;
            if (resDS == null || resDS.Tables.Count == 0)
            {
                // "1000" marks a run that returned no data tables.
                return new ServiceModuleExtResult { SMEresult = "1000", SMEprotokolUrl = fileName};
            }

            var res = new ServiceModuleExtResult();
            var apCex = CommandArgumentsBuilder.Create();
            res.SMEprotokolRow = HtmlReportHelper.GetHtmlCodeRow(apCex, resDS);

            //если resolution нет в протоколе, значит выполнили макрос буфера, отфильтровали, всего. передаем таблицу для отображения в списке
            if (!resDS.Tables[0].Columns.Contains("xmlheader"))
            {
                // "2000" marks a result table to show in the list. This result carries no protocol
                // URL or protocol row.
                return new ServiceModuleExtResult { Data = resDS.Tables[0], SMEresult = "2000" };
            }

            // When the service gives no result, the resolution is taken from the second cell of
            // the protocol row.
            res.SMEresult = IsStringEmpty(report.Result) ? res.SMEprotokolRow[1].ToString() : report.Result.ToString();
            res.SMEprotokolUrl = fileName;
            return res;
        }

        /// <summary>
        /// Расшифровать буффер первый алгоритм
        /// </summary>
        /// <param name="coded">Зашифрованная строка</param>
        /// <returns>Расшифрованная строка</returns>
        public static string DecodeAlgOne(string coded)
        {
            if (IsStringEmpty(coded)) { return coded; }

            string result = "";
            int len = coded.Length;
            string Text = coded;
            for (int i = 0; i < len / 3; i++)
            {
                string Buffer = Text.Substring(i * 3, 3);
                int Byte1 = "24516307".IndexOf(Buffer[0]);
                int Byte2 = "24516307".IndexOf(Buffer[1]);
                int Byte3 = "24516307".IndexOf(Buffer[2]);
                // Each group of three characters is one output character, read as three base-8
                // digits with the least significant digit first. The digit value is the
                // character's position in the alphabet string. For example, positions 1, 2, 3 give
                // 3*64+2*8+1=209. Leftover characters after the last full triple are dropped, and
                // a character not in the alphabet gives -1.
                int Byte11 = Byte3 * 64 + Byte2 * 8 + Byte1;
                result += string.Format("{0}", (char)Byte11);
            }
            return result;
        }
        /// <summary>
        /// Расшифровать буффер алгоритмом ASCII
        /// </summary>
        /// <param name="coded">Зашифрованная строка</param>
        /// <returns>Расшифрованная строка</returns>
        public static string DecodeAlgASCII(string coded)
        {
            if (IsStringEmpty(coded)) { return coded; }
            string result = "";
            string mask = "0123456789abcdef";
            int len = coded.Length;
            for (int i = 0; i < len / 2; i++)
            {
                string buffer = coded.Substring(i * 2, 2);
                int byte1 = mask.IndexOf(buffer[0]);
                int byte2 = mask.IndexOf(buffer[1]);
                // Two hex digits make one character, e.g. "41" gives 4*16+1=65, which is 'A'. The
                // mask holds lowercase digits only. A trailing odd character is dropped.
                result += string.Format("{0}", (char)(byte1 * 16 + byte2));
            }
            return result;
        }

        /// <summary>
        /// Получить значение настройки в секции appSettings app.config
        /// </summary>
        /// <param name="settingCode">Код настройки</param>
        /// <returns>Значение настройки</returns>
        public static string GetConfigSettingValue(string settingCode)
        {
            try
            {
                object appSettings = HttpContext.Current.GetSection("appSettings");
                if (appSettings is NameValueCollection)
                {
                    string[] values = ((NameValueCollection)appSettings).GetValues(settingCode);
                    // When a key appears more than once, only its first value is used. A missing
                    // key, a missing section or any error gives an empty string.
                    return values == null || values.Length == 0 ? "" : values[0];
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка получения значения настройки " + settingCode, ex);
                return "";
            }
        }

        /// <summary>
        /// Получить строку по набору данных
        /// </summary>
        /// <param name="ds">Набор данных</param>
        /// <returns>Строка по набору данных</returns>
        public static string StringByDataSet(DataSet ds)
        {
            StringBuilder result = new StringBuilder("");
            foreach (DataTable dt in ds.Tables)
            {
                result.Append(StringByDataTable(dt));
            }
            return result.ToString();
        }
        /// <summary>
        /// Получить строку по таблице данных
        /// </summary>
        /// <param name="table">Таблица данных</param>
        /// <returns>Строка по таблице данных</returns>
        public static string StringByDataTable(DataTable table)
        {
            StringBuilder result = new StringBuilder("");
            // The layout is name#starttable#, then each column name followed by #sep#, then
            // #endrow#. After that come the rows in the same form, and the table ends with
            // #endtable#.
            result.AppendFormat("{0}#starttable#", table.TableName);
            for (int i = 0; i < table.Columns.Count; i++)
            {
                result.AppendFormat("{0}#sep#", table.Columns[i].ColumnName);
            }
            result.Append("#endrow#");
            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    result.AppendFormat("{0}#sep#", row[i]);
                }
                result.Append("#endrow#");
            }
            result.Append("#endtable#");
            return result.ToString();
        }

        /// <summary>
        /// Получить набор данных по строковому представлению
        /// </summary>
        /// <param name="strData">Строковое представление таблиц данных</param>
        /// <returns>Набор данных по строковому представлению</returns>
        public static DataSet GetDataSetFromSTRData(string[] strData)
        {
            if (strData == null) { throw new Exception("strData=null"); }
            DataSet result = new DataSet();
            for (int i = 0; i < strData.Length; i++)
            {
                DataTable dt = new DataTable();
                DataTableByStringValues(dt, strData[i], "#sep#", "#sep#", "|");
                result.Tables.Add(dt);
            }
            return result;
        }

        public static DataSet GetDataSetFromSTRData(string[] strData, bool types)
        {
            if (strData == null) { throw new Exception("strData=null"); }
            DataSet result = new DataSet();
            for (int i = 0; i < strData.Length; i++)
            {
                DataTable dt = new DataTable();
                DataTableByStringValues(dt, strData[i], "#sep#", "#sep#", "|", "#type#");
                result.Tables.Add(dt);
            }
            return result;
        }

        /// <summary>
        /// DataTable по строковому представлению поля LinV, сепараторы RIGHT - "#sep#" и между строками - "#sep#"
        /// </summary>
        /// <param name="source">Источник метаданных колонок и типов исходной таблицы.</param>
        /// <param name="values">Строковое представление таблицы</param>
        /// <param name="sepKeys">Сепаратор между метаданными столбцов и данными ("37")</param>
        /// <param name="sepRows">Сепаратор строк, если "" - то сепаратор между полями в таблице данных - ""|"") </param>
        /// <param name="sepCells">Сепаратор полей внутри строк</param>
        /// <returns>DataTable по строковому представлению поля LinV</returns>
        public static DataTable DataTableByStringValues(DataTable source, string values, string sepKeys, string sepRows, string sepCells)
        {
            source = source ?? new DataTable();
            // Clear drops the rows but keeps the columns. Columns are only added when a name is
            // missing, so existing typed columns stay as they are.
            source.Clear();
            if (IsStringEmpty(values)) { return source; }
            string[] sections = values.Split(new[] { sepKeys }, StringSplitOptions.None);
            string[] columnNames = sections[0].Split(new[] { sepCells }, StringSplitOptions.None);
            int countColumns = columnNames.Length;
            // Split always returns at least one item, so this check never fires.
            if (countColumns == 0) { throw new Exception(string.Format("AJAX: Нет данных для сохранения [{0}]", values)); }

            // формируем структуру объекта:
            for (int  i = 0;  i < countColumns;  i++ )
            {
                if (!IsStringEmpty(columnNames[i]) && !source.Columns.Contains(columnNames[i])) { source.Columns.Add(columnNames[i]); }
            }

            // заносим значения в поля
            int loopStart = IsStringsEqual(sepKeys, sepRows) ? 1 : 0;
            string[] strRows = IsStringsEqual(sepKeys, sepRows) ? sections : sections[1].Split(new[] { sepRows }, StringSplitOptions.None); 
            for (int  i = loopStart, countBuffers = strRows.Length;  i < countBuffers;  i++ )
            {
                if (IsStringEmpty(strRows[i])){continue;}
                DataRow row = source.NewRow();
                string[] cells = strRows[i].Split(new[] { sepCells }, StringSplitOptions.None);
                for (int  j = 0;  j < countColumns;  j++ )
                {
                    // Every row must have at least as many cells as there are header names. Extra
                    // cells are ignored.
                    FormData.SetValueToDataRow(row, columnNames[j], cells[j]);
                }
                // The values are copied into a new row through ItemArray, and the row built with
                // NewRow is not itself attached.
                source.Rows.Add(row.ItemArray);
            }

            return source;
        }

        public static DataTable DataTableByStringValues(DataTable source, string values, string sepKeys, string sepRows, string sepCells, string sepType)
        {
            source = source ?? new DataTable();
            source.Clear();
            if (IsStringEmpty(values)) { return source; }
            string[] sections = values.Split(new[] { sepKeys }, StringSplitOptions.None);
            string[] columnNames = sections[0].Split(new[] { sepCells }, StringSplitOptions.None);
            // The type list is the segment after the first type marker, and the rows come from the
            // segment after the second. Without a type marker, the untyped parser is used.
            string[] sTypes = values.Split(new[] { sepType }, StringSplitOptions.None);
            if (sTypes.Length < 2)
            {
                return DataTableByStringValues(source, values, sepKeys, sepRows, sepCells);
            }
            string[] columnTypes = sTypes[1].Split(new[] { sepCells }, StringSplitOptions.None);
            int countColumns = columnNames.Length;
            if (countColumns == 0) { throw new Exception(string.Format("AJAX: Нет данных для сохранения [{0}]", values)); }
            // формируем структуру объекта:
            for (int i = 0; i < countColumns; i++)
            {
                if (!IsStringEmpty(columnNames[i]) && !source.Columns.Contains(columnNames[i]))
                {
                    // Type names are matched case-sensitively against lowercase forms. Only int
                    // and DateTime get typed columns, and every other type becomes a string
                    // column.
                    switch (columnTypes[i])
                    {
                        case "system.int32":
                            source.Columns.Add(columnNames[i], typeof(int));
                            break;
                        case "system.datetime":
                            source.Columns.Add(columnNames[i], typeof(DateTime));
                            break;
                        default:
                            source.Columns.Add(columnNames[i]);
                            break;
                    }
                }
            }

            string[] strRows = sTypes.Length > 2 ? sTypes[2].Split(new[] { sepRows }, StringSplitOptions.None) : new string[0];
            int countBuffers = strRows.Length;
            for (int i = 0; i < countBuffers; i++)
            {
                if (IsStringEmpty(strRows[i])) { continue; }
                DataRow row = source.NewRow();
                string[] cells = strRows[i].Split(new[] { sepCells }, StringSplitOptions.None);
                for (int j = 0; j < countColumns; j++)
                {
                    FormData.SetValueToDataRow(row, columnNames[j], cells[j]);
                }
                source.Rows.Add(row.ItemArray);
            }

            return source;
        }
        /// <summary>
        /// Добавить к таблице данных первичный ключ
        /// </summary>
        /// <param name="table">Таблица данных</param>
        public static void AddPrimaryKey(DataTable table)
        {
            // Keys are numbered from 0 in the current row order. Adding the column fails if
            // PRM_KEY already exists.
            table.Columns.Add("PRM_KEY", typeof(int));
            int countRows = table.Rows.Count;
            for (int i = 0; i < countRows; i++)
            {
                table.Rows[i]["PRM_KEY"] = i;
            }
            table.PrimaryKey = new DataColumn[1] { table.Columns["PRM_KEY"] };
        }

        /// <summary>
        /// Получить строку сортировки по выражению SWYH для Sql
        /// </summary>
        /// <param name="sortSettings">Выражение SWYH</param>
        /// <returns>строка сортировки для Sql</returns>
        public static string SqlSortStringBySortSettingsString(string sortSettings)
        {
            if (IsStringEmpty(sortSettings)) { return string.Empty; }
            string strOrd = "";
            string[] orders = sortSettings.Split('|');
            foreach (string buf in orders)
            {
                if (!IsStringEmpty(buf) && buf.IndexOf(":") != -1)
                {
                    string fieldName = buf.Split(':')[0].Trim().ToLower();
                    string order = buf.Split(':')[1].Trim();
                    if (!IsStringsEqual(order, "5"))
                    {
                        // Order code "3" means ascending and "4" means descending. "5" and any
                        // other code leave the field out. For example, "Name:3|Sum:4|Id:5" gives
                        // "name,sum desc". Field names are lowercased.
                        string sOrder = (IsStringsEqual(order, "3")) ? "" : null;
                        sOrder = (IsStringsEqual(order, "4")) ? " desc" : sOrder;
                        if (sOrder != null)
                        {
                            strOrd += string.Format("{0}{1},", fieldName, sOrder);
                        }
                    }
                }
            }
            // This drops the trailing comma. When no field is usable, the result is empty.
            strOrd = (strOrd.Length > 0) ? strOrd.Substring(0, strOrd.Length - 1) : strOrd;
            return strOrd;
        }

        /// <summary>
        /// Расклеить строку, разделенную запятыми
        /// </summary>
        /// <param name="value">Склеенные параметры</param>
        /// <returns>Параметры разделенные сепаратором</returns>
        public static string[] SplitSV(string value)
        {
            value = value ?? "";
            // An escaped "\," is parked under a placeholder before splitting, so it survives as a
            // literal comma. For example, "a\,b,c" gives ["a,b", "c"]. Any "#COM#" already in the
            // input also turns into a comma, and "~" in the input acts as a separator. Null input
            // gives one empty item.
            string result = value.Replace("\\,", "#COM#");
            result = result.Replace(",", "~");
            result = result.Replace("#COM#", ",");
            return result.Split('~');
        }

        public static string GridID(DataTable source)
        {
            return GridID(source, string.Empty);
        }

        /// <summary>
        /// Составить "глобальный уникальный код" грида
        /// </summary>
        /// <param name="source">Источник метаданных колонок</param>
        /// <param name="suffix">Суффикс, добавляемый к ID</param>
        /// <returns>Код грида</returns>
        public static string GridID(DataTable source, string suffix)
        {
            int countID = 0;
            for (int i = 0; i < source.Columns.Count; i++)
            {
                // Попробуем сделать код нечувствительным к регистру и языку
                byte[] strBytes = Encoding.ASCII.GetBytes(source.Columns[i].ColumnName.ToLower());
                // The id is the sum of the ASCII codes of the lowercased column names. Column
                // order and letter case do not change it, so "ab" and "ba" give the same id.
                // Non-ASCII characters become '?' (63). For example, the single column "id" gives
                // 105+100=205, so "gridID_205".
                countID = strBytes.Aggregate(countID, (current, t) => current + t);
            }

            string gridID = string.Format("gridID_{0}{1}", countID, suffix);
            return gridID;
        }

        /// <summary>
        /// Составить "глобальный уникальный код" грида
        /// </summary>
        /// <param name="strColumnNames">Строковое представление колонок, разделенных запятыми</param>
        /// <returns>Код грида</returns>
        public static string GridID(string strColumnNames)
        {
            // Попробуем сделать код нечувствительным к регистру и языку
            byte[] strBytes = Encoding.ASCII.GetBytes(strColumnNames.ToLower());
            // This is the same sum over the whole string, commas included, so the result differs
            // from GridID(DataTable) for the same columns.
            int countID = strBytes.Aggregate(0, (current, t) => current + t);

            string gridID = string.Format("gridID_{0}", countID);
            return gridID;
        }

        /// <summary>
        /// Имена колонок в нижнем регистре
        /// </summary>
        /// <param name="dt">Таблица</param>
        /// <returns>Исходная таблица данных с колонками в нижнем регистре</returns>>
        public static DataTable DataTableWithLowerColumnNames(DataTable dt)
        {
            if (dt == null) { return null; }
            foreach (DataColumn dc in dt.Columns)
            {
                // Columns are renamed in place, and the same table is returned.
                dc.ColumnName = dc.ColumnName.ToLower();
            }
            return dt;
        }

        /// <summary>
        /// Имена колонок в нижнем регистре
        /// </summary>
        /// <param name="ds">Набор</param>
        /// <returns>Исходный набор данных с колонками в нижнем регистре</returns>>
        public static DataSet DataSetWithLowerColumnNames(DataSet ds)
        {
            if (ds == null) { return null; }
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    dc.ColumnName = dc.ColumnName.ToLower();
                }
            }
            return ds;
        }

        /// <summary>
        ///  Создать двухуровневый массив строк по данным в виде LinV, sepRows - разные сепараторы
        /// </summary>
        /// <param name="values">Данные в виде LinV</param>
        /// <param name="sepRows">Сепаратор строк, если "" - то sepRows = "|"</param>
        /// <param name="sepCells">Сепаратор полей</param>
        /// <returns>Двухуровневый массив строк по данным в виде LinV</returns>
        public static string[][] ToDoubleArray(string values, string sepRows, string sepCells)
        {
            // Empty input gives one row with one empty cell, not an empty array.
            if (IsStringEmpty(values)) { return new[] { new[] { "" } }; }
            string[] arrStrings = values.Split(new[] { sepRows }, StringSplitOptions.None);
            string[][] result = new string[arrStrings.Length][];
            for (int i = 0; i < arrStrings.Length; i++)
            {
                // Empty rows stay null in the result, so callers must check each row for null.
                if (!IsStringEmpty(arrStrings[i]))
                    result[i] = arrStrings[i].Split(new[] { sepCells }, StringSplitOptions.None);
            }
            return result;
        }

        /// <summary>
        /// Получить строку record в, разделяемую запятыми, по данному полю из поля checked
        /// </summary>
        /// <param name="dt">Таблица данных</param>
        /// <param name="columnName">Имя колонки (обычно "LinK")</param>
        /// <returns>строка record в, разделяемую запятыми</returns>
        public static string CheckedLinks(DataTable dt, string columnName)
        {
            string checkedlinks = string.Empty;
            if (dt == null) { return checkedlinks; }
            if (IsStringEmpty(columnName)) { return checkedlinks; }
            // A table without a "checked" column or without the link column gives an empty string.
            if (!dt.Columns.Contains("checked")) { return checkedlinks; }
            if (!dt.Columns.Contains(columnName)) { return checkedlinks; }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // A row counts as checked when its value is "true" in any case or 1.
                if (IsStringsEqual(dt.Rows[i]["checked"], "true") ||
                  IsStringsEqual(dt.Rows[i]["checked"], 1))
                {
                    checkedlinks += string.Format("{0},", dt.Rows[i][columnName]);
                }
            }
            // The result starts and ends with a comma, e.g. checked rows with links 5 and 7 give
            // ",5,7,". Empty stays empty. This wrapped form lets ExistInStrArray find a whole item
            // with a plain substring search.
            return (!IsStringEmpty(checkedlinks)) ? "," + checkedlinks : checkedlinks;
        }

        /// <summary>
        /// Получить значение свойства из стиля
        /// </summary>
        /// <param name="sStyle">Строка стилей (пример "padding: 0px; width:20px;)</param>
        /// <param name="prop">Свойство (пример "width")</param>
        /// <returns>Значение свойства ("20px" по примеру)</returns>
        public static string StylePropValue(string sStyle, string prop)
        {
            if (IsStringEmpty(sStyle)) { return null; }
            // All spaces are removed first, including those inside values. A missing property
            // gives null.
            sStyle = sStyle.Replace(" ", "");
            string[] properties = sStyle.Split(';');
            return (from p in properties select p.Split(':') into v where IsStringsEqual(v[0], prop) select v[1]).FirstOrDefault();
        }

        public static SerializableStringDictionary StringDictionaryBySV(string ParamNamesSV, string ParamValuesSV)
        {
            SerializableStringDictionary dictionaryBP = new SerializableStringDictionary();
            if (IsStringEmpty(ParamNamesSV))
            {
                return dictionaryBP;
            }
            string[] pNamesBP = ParamNamesSV.Split(',');
            string[] pValuesBP = SplitSV(ParamValuesSV);
            int i = 0;
            // The loop runs once per name, so the values must contain at least as many items as
            // there are names. Escaped commas in values are kept through SplitSV.
            while (i < ParamNamesSV.Split(',').Length)
            {
                string pName = pNamesBP[i];
                // Double quotes in values become single quotes.
                string pValue = pValuesBP[i].Replace('\"', '\'');
                // A repeated name keeps its first value, and empty names are skipped.
                if (!IsStringEmpty(pName) && !dictionaryBP.Keys.Contains(pName))
                {
                    string[] formatDate = {"M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt",
                                                    "MM/dd/yyyy hh:mm:ss", "M/d/yyyy h:mm:ss",
                                                    "M/d/yyyy hh:mm tt", "M/d/yyyy hh tt",
                                                    "M/d/yyyy h:mm", "M/d/yyyy h:mm",
                                                    "MM/dd/yyyy hh:mm", "M/dd/yyyy hh:mm",
                                                    "dd.MM.yyyy", "yyyyMMdd"
                                                    };
                    int valueInt;
                    // An integer is tried first, so "007" is stored as 7 and not as text. Dates
                    // come next, then the word "null" as a null value. Anything else stays a
                    // string.
                    if (int.TryParse(pValue, out valueInt))
                    {
                        dictionaryBP.Add(pName, valueInt);
                    }
                    else
                    {
                        DateTime valueDT;
                        if (DateTime.TryParseExact(pValue, formatDate, new CultureInfo("ru-RU"), DateTimeStyles.None, out valueDT))
                        {
                            dictionaryBP.Add(pName, valueDT);
                        }
                        else if (IsStringsEqual(pValue, "null"))
                        {
                            dictionaryBP.Add(pName, null);
                        }
                        else
                        {
                            dictionaryBP.Add(pName, pValue);
                        }
                    }
                }
                i++;
            }
            return dictionaryBP;
        }

        public static DateTime DateTimeByValue(string value)
        {
            if (IsStringEmpty(value))
            {
                // An empty value gives the current time and not an error.
                return DateTime.Now;
            }
            string[] formatDate = {"M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt",
                                   "MM/dd/yyyy hh:mm:ss", "M/d/yyyy h:mm:ss",
                                   "M/d/yyyy hh:mm tt", "M/d/yyyy hh tt",
                                   "M/d/yyyy h:mm", "M/d/yyyy h:mm",
                                   "MM/dd/yyyy hh:mm", "M/dd/yyyy hh:mm",
                                   "dd.MM.yyyy", "yyyyMMdd"};
            DateTime valueDT;
            // Only the listed exact formats are accepted.
            if (!DateTime.TryParseExact(value, formatDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out valueDT))
            {
                Exception exception = new Exception();
                // The bad value is carried in HelpLink, and the Message stays the default one.
                exception.HelpLink += "Неверный формат даты " + value;
                throw exception;
            }
            return valueDT;
        }

        /// <summary>
        /// Получить DataTable по сортировке SWYH отсортированное
        /// </summary>
        /// <param name="dt">Исходная таблица</param>
        /// <param name="strOrderValue">Выражение SWYH: columnName1:0|columnName2:1|, где 0 - по возрастанию, 1 - по убыванию</param>
        /// <returns>Отсортированная таблица данных</returns>
        public static DataTable Sort(DataTable dt, string strOrderValue)
        {
            if (IsStringEmpty(strOrderValue))
            {
                return dt;
            }
            string strOrd = string.Empty;
            string[] orders = strOrderValue.Split('|');
            foreach (string buf in orders)
            {
                if (!IsStringEmpty(buf) && buf.IndexOf(":") != -1)
                {
                    string columnName = buf.Split(':')[0].Trim().ToLower();
                    string order = buf.Split(':')[1].Trim();
                    if (!IsStringsEqual(order, "5"))
                    {
                        string sOrder = (IsStringsEqual(order, "3")) ? "" : null;
                        sOrder = (IsStringsEqual(order, "4")) ? " desc" : sOrder;
                        if (sOrder != null)
                        {
                            strOrd += string.Format("{0}{1},", columnName, sOrder);
                        }
                    }
                }
            }
            strOrd = (strOrd.Length > 0) ? strOrd.Substring(0, strOrd.Length - 1) : strOrd;
            if (IsStringEmpty(strOrd)) { return dt; }
            // A sorted copy is returned. The source table gains PRM_KEY as its primary key if it
            // has that column.
            return TableFromRows(dt, dt.Select("", strOrd), ModeRewrite.YES);
        }

        /// <summary>
        /// Удаление rtf разметки
        /// </summary>
        /// <param name="input">Строка с разметкой</param>
        /// <returns>Строка без разметки</returns>
        public static string RTF2Text(string input)
        {
            if (input == null) { return string.Empty; }
            // Only text holding an RTF header "{\rtf" goes through the RichTextBox; any other
            // text comes back unchanged.
            if (input.ToLower().IndexOf("{\\rtf") == -1)
            {
                return input;
            }
            var rtb = new RichTextBox();
            rtb.Rtf = input;
            return rtb.Text;
        }

        public static string AddJSScriptsSource(string html)
        {
            // The print icon is copied once into the protocol folder, and this happens even when
            // html is null.
            string PrintPath = PathProvider.Current.IconProtocolPathPhis("print.png");
            if (!File.Exists(PrintPath))
                File.Copy(PathProvider.Current.IconPathPhis("print.png"), PrintPath);
            if (html == null) { return string.Empty; }
            // The path prefix is removed so that links inside the protocol become relative to
            // where the file is served.
            html = html.Replace(string.Format("/TEMP/Protocols/{0}", UserID.Current.DataBase), "");
            // Every "<style>" tag is prefixed with the stylesheet and script tags. HTML without
            // that tag gets none of them.
            return html.Replace("<style>",
                string.Format(
                "<link rel='stylesheet' href='ExtResource/css/ext-all.css' type='text/css' />" +
                "<link rel='stylesheet' href='ExtResource/css/xtheme-blue.css' type='text/css'/>" +
                "<link rel='stylesheet' href='ExtResource/css/popup.css' type='text/css'/>" +
                "<link rel='stylesheet' href='ExtResource/css/GR1.css' type='text/css'/>" +
                "<script type='text/javascript' src='{0}ks_scripts/ext/ext-base.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/ext/ext-all.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/jquery.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/extCommon.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/FormReport.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/FormDocList.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/ClientUtils.js'></script>" +
                "<script type='text/javascript' src='{0}ks_scripts/ClientMacros.js'></script>" +
                "<style>", UserID.Current.RealServerAddress));
        }

        public static string CreateFileHtmlProtocol(HtmlResult htmlResult)
        {
            // A new GUID name keeps protocols from different runs from overwriting each other. The
            // same HTML is written to two physical locations.
            string fileName = String.Format("{0}.htm", Guid.NewGuid());
            SaveTextToFile(PathProvider.Current.ProtocolPathPhis(fileName), AddJSScriptsSource(htmlResult.HtmlCode));
            SaveTextToFile(PathProvider.Current.ProtocolPathPhis(fileName, true), AddJSScriptsSource(htmlResult.HtmlCode));
            // The passed object is changed, and its HtmlCode becomes the virtual path of the file.
            htmlResult.HtmlCode = PathProvider.Current.ProtocolPathVirtual(fileName);
            return htmlResult.HtmlCode;
        }

        public static string CreateFileHtmlProtocol(string htmlText)
        {
            string fileName = String.Format("{0}.htm", Guid.NewGuid());
            SaveTextToFile(PathProvider.Current.ProtocolPathPhis(fileName), AddJSScriptsSource(htmlText));
            SaveTextToFile(PathProvider.Current.ProtocolPathPhis(fileName, true), AddJSScriptsSource(htmlText));
            return PathProvider.Current.ProtocolPathVirtual(fileName);
        }

        /// <summary>
        /// Выполняет запрос на соединении текущего пользователя; в columnTypes - имя колонки и
        /// имя её типа для каждой колонки каждой таблицы результата.
        /// </summary>
        public static DataSet GetDataTables(string query, Hashtable columnTypes)
        {
            DataSet ds = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(UserID.ConnString, CommandType.Text, query, UserID.CmdTimeout, UserID.ConnStartSQL);
            foreach (DataTable table in ds.Tables)
                foreach (DataColumn column in table.Columns)
                    columnTypes[column.ColumnName] = column.DataType.FullName;
            return ds;
        }
    }
}
