/*
 * Reads, validates and writes per-user object settings through stored procedures, where user -1
 * stands for the shared values. Reading passes an administrator flag derived from the user.
 * SaveProperties and ResetProperty both go through ChangeProperty, which runs
 * g_adm_change_property once per property, with a null value for a reset. SaveRefer builds one SQL
 * batch that fills two temporary tables with added and removed record codes and then runs SET_TFD
 * on the same command. Each write method reports SAVED once its commands have run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.Settings;

namespace Allabex.Meta.DomainObjects.Adapters
{
    /// <summary>
    /// Настройки объектов по пользователям (-1 - общие значения): чтение admin_Obj_Prop_Value,
    /// запись g_adm_change_property, проверка web_check_property, ссылочные настройки web_save_refer.
    /// </summary>
    public class ObjSettingsAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: код объекта, пользователь, код свойства (не задан - все свойства).
        /// Таблица свойств с колонкой VALUE.
        /// </summary>
        public DataSet GetObjPropValueUserDataSet(CommandArguments arguments)
        {
            // A missing user argument becomes -1, the shared level: null gives -1 and @Adm 1,
            // while user 42 gives @Adm 0.
            int user = Convert.ToInt32(Argument(arguments, 1) ?? -1);
            return ExecuteProcedure(arguments, "admin_Obj_Prop_Value",
                Parameter("@LinkClass", 0),
                Parameter("@CodeObject", Argument(arguments, 0)),
                Parameter("@Adm", user == -1 ? 1 : 0),
                Parameter("@CodeProperty", Argument(arguments, 2)),
                Parameter("@User_id", user));
        }

        /// <summary>
        /// Аргументы: код объекта, пользователь, ObjProperty[].
        /// </summary>
        public SaveResult SaveProperties(CommandArguments arguments)
        {
            // Argument 2 must be an enumerable of ObjProperty; each property is written by its own
            // command, in enumeration order, with the same object code and user.
            foreach (ObjProperty property in (IEnumerable<ObjProperty>)Argument(arguments, 2))
                ChangeProperty(arguments, Argument(arguments, 0), property.Code, property.Value, Argument(arguments, 1));
            return new SaveResult { Code = SaveResult.SAVED, Message = string.Empty };
        }

        /// <summary>
        /// Возврат к значению по умолчанию. Аргументы: код объекта, код свойства, пользователь.
        /// </summary>
        public SaveResult ResetProperty(CommandArguments arguments)
        {
            // Passing null as the value is what makes this change a reset to the default.
            ChangeProperty(arguments, Argument(arguments, 0), Argument(arguments, 1), null, Argument(arguments, 2));
            return new SaveResult { Code = SaveResult.SAVED, Message = string.Empty };
        }

        /// <summary>
        /// Проверка значения перед сохранением. Аргументы: код объекта, код свойства, значение,
        /// пользователь. Код 3 - значение не принято (сообщение объясняет почему).
        /// </summary>
        public SaveResult CheckSetting(CommandArguments arguments)
        {
            DataSet ds = ExecuteProcedure(arguments, "web_check_property",
                Parameter("@cObjCode", Argument(arguments, 0)),
                Parameter("@cPropCode", Argument(arguments, 1)),
                Parameter("@cValue", Argument(arguments, 2)),
                Parameter("@nUser", Argument(arguments, 3)));
            // No rows from the check means the value is accepted and reported as SAVED.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return new SaveResult { Code = SaveResult.SAVED, Message = string.Empty };
            DataRow row = ds.Tables[0].Rows[0];
            // Only the first row counts; its code and message columns are returned as they are,
            // e.g. code 3 with the reason text.
            return new SaveResult { Code = Convert.ToInt32(row["code"]), Message = Convert.ToString(row["message"]) };
        }

        /// <summary>
        /// Ссылочная настройка (записи справочника). Аргументы: добавленные и удалённые записи
        /// (List&lt;string&gt;), код объекта, код свойства, справочник, пользователь.
        /// </summary>
        public SaveResult SaveRefer(CommandArguments arguments)
        {
            // Как UserSettingsRefLogic.SaveRefers: записи во временных таблицах #TMP_INS_LINKS и
            // #TMP_DEL_LINKS, затем SET_TFD в том же пакете; нечисловой код записи - NULL.
            OnConnection(arguments, connection =>
            {
                using (var command = new System.Data.SqlClient.SqlCommand { Connection = connection, CommandTimeout = arguments.ConnectionSettings.CommandTimeout })
                {
                    // The temporary tables exist only for this session, so the inserts and SET_TFD
                    // are kept in the same batch as their creation.
                    var sql = new System.Text.StringBuilder("create table #TMP_INS_LINKS (record int) create table #TMP_DEL_LINKS (record int)");
                    string[] tables = { "#TMP_INS_LINKS", "#TMP_DEL_LINKS" };
                    // Index t selects both the target table and the argument: argument 0 feeds
                    // #TMP_INS_LINKS and argument 1 feeds #TMP_DEL_LINKS.
                    for (int t = 0; t < tables.Length; t++)
                    {
                        int n = 0;
                        foreach (string link in (IEnumerable<string>)Argument(arguments, t))
                        {
                            int record;
                            // Parameter names are unique per table and position, e.g. the second
                            // added record is @r0_1 and the first removed one is @r1_0.
                            string name = string.Format("@r{0}_{1}", t, n++);
                            sql.AppendFormat(" insert into {0} (record) values ({1})", tables[t], name);
                            // A code that does not parse as int, such as "A1", is inserted as
                            // NULL.
                            command.Parameters.Add(Parameter(name, int.TryParse(link, out record) ? (object)record : null));
                        }
                    }
                    // SET_TFD reads the two temporary tables filled above; its four parameters are
                    // added after all the record parameters.
                    sql.Append(" execute SET_TFD @cObjCode, @cPropCode, @cDict, @nUser = @nUser");
                    command.Parameters.Add(Parameter("@cObjCode", Argument(arguments, 2)));
                    command.Parameters.Add(Parameter("@cPropCode", Argument(arguments, 3)));
                    command.Parameters.Add(Parameter("@cDict", Argument(arguments, 4)));
                    command.Parameters.Add(Parameter("@nUser", Argument(arguments, 5)));
                    command.CommandText = sql.ToString();
                    return command.ExecuteNonQuery();
                }
            });
            return new SaveResult { Code = SaveResult.SAVED, Message = string.Empty };
        }

        /// <summary>
        /// Runs g_adm_change_property once for a single object, property, value and user, using the
        /// connection settings' command timeout.
        /// </summary>
        private static void ChangeProperty(CommandArguments arguments, object objectCode, object propertyCode, object value, object user)
        {
            OnConnection(arguments, connection =>
            {
                using (var command = new System.Data.SqlClient.SqlCommand("exec g_adm_change_property @obj, @prop, @value, @userId", connection)
                    { CommandTimeout = arguments.ConnectionSettings.CommandTimeout })
                {
                    command.Parameters.Add(Parameter("@obj", objectCode));
                    command.Parameters.Add(Parameter("@prop", propertyCode));
                    command.Parameters.Add(Parameter("@value", value));
                    command.Parameters.Add(Parameter("@userId", user));
                    return command.ExecuteNonQuery();
                }
            });
        }
    }
}
