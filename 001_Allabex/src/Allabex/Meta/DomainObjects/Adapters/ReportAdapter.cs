/*
 * Loads a web report's description and settings into a ReportOutcome and saves edited settings
 * back. LoadOutcome first reads the report row, then the report's objects and their properties. It
 * sorts each object into a list by its obj_code and wraps the lists in ReportControls. Properties
 * are looked up per object through Prop, which searches the second result table. SelectVariant
 * returns a variant's records, and SaveChanges writes the current values of changed controls and
 * filters one at a time.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.Abstract;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Core.Tree;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.ReportProject;
using WebBudget;

namespace Allabex.Meta.DomainObjects.Adapters
{
    /// <summary>
    /// Отчеты веб-клиента. Отчет - процедура web_report_info (link, name, obj_code, variant,
    /// variant_name, is_admin), его объекты и их свойства - процедура m_get_squery_objects. Вид
    /// объекта - по obj_code: SQUERY_NASTR настройка, SQUERY_SYS_NASTR системная настройка,
    /// SQUERY_OTBOR отбор, SQUERY_TREE иерархия, SQUERY_GROUP группировка; свойства: SQUERY_KEY
    /// код, SQUERY_NASTR_CONTROL тип контрола, SQUERY_NASTR_SOURCE источник, SQUERY_NASTR_SAVE
    /// сохранять, SQUERY_OTBOR_VALUE значение (у отбора - выбранные записи), SQUERY_OTBOR_CHECK отмечен.
    /// </summary>
    public class ReportAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: LoadCommandArguments с ReportIdentifier.
        /// </summary>
        public ReportOutcome LoadOutcome(CommandArguments arguments)
        {
            var identifier = (ReportIdentifier)((LoadCommandArguments)arguments).Identifier;
            // The user id is kept as a nullable int for system settings and trees; a non-numeric
            // id gives null, while the procedures still receive the raw identifier string.
            int? user = int.TryParse(identifier.UserID, out int uid) ? uid : (int?)null;
            DataSet info = ExecuteProcedure(arguments, "web_report_info",
                Parameter("@cObjCode", identifier.ObjCode), Parameter("@nLink", identifier.Link), Parameter("@nUser", identifier.UserID));
            // A missing report row stops loading with an exception naming the object code.
            if (info.Tables.Count == 0 || info.Tables[0].Rows.Count == 0)
                throw new Exception(string.Format("#msg#Отчет {0} не найден.", identifier.ObjCode));
            DataRow report = info.Tables[0].Rows[0];
            // The link from the report row, not the one in the identifier, is used for all later
            // calls and for the outcome.
            int link = Convert.ToInt32(report["link"]);
            // A variant link set on the identifier takes precedence over the report's own variant.
            string variant = identifier.VariantLink.HasValue ? identifier.VariantLink.ToString() : Convert.ToString(report["variant"]);

            DataSet objects = ExecuteProcedure(arguments, "m_get_squery_objects", Parameter("@nLink", link), Parameter("@nUser", identifier.UserID));
            // The second table holds the properties; when it is absent every Prop lookup returns
            // an empty string.
            DataTable props = objects.Tables.Count > 1 ? objects.Tables[1] : null;
            ArrayList common = new ArrayList(), sys = new ArrayList(), otbors = new ArrayList(), trees = new ArrayList(), groups = new ArrayList();
            var outcome = new ReportOutcome
            {
                Link = link.ToString(),
                VariantName = Convert.ToString(report["variant_name"]),
                ToolbarCode = identifier.ToolbarCode ?? "SQUERY_TOOLBAR_OBJECT",
                IsAdmin = Convert.ToInt32(report["is_admin"]) == 1,
            };
            foreach (DataRow row in objects.Tables[0].Rows)
            {
                int rowLink = Convert.ToInt32(row["link"]);
                string name = Convert.ToString(row["name"]).Trim();
                // A NULL order is read as 0.
                int orders = row["orders"] == DBNull.Value ? 0 : Convert.ToInt32(row["orders"]);
                string code = Prop(props, rowLink, "SQUERY_KEY");
                // The value property is read for every object, so an object without one gets an
                // empty string.
                string value = Prop(props, rowLink, "SQUERY_OTBOR_VALUE");
                // The code is compared in upper case; objects with any other code are skipped.
                switch (Convert.ToString(row["obj_code"]).ToUpper())
                {
                    case "SQUERY_NASTR":
                        common.Add(new ReportCommonControl(rowLink, name, code, orders, Prop(props, rowLink, "SQUERY_NASTR_CONTROL"),
                            Prop(props, rowLink, "SQUERY_NASTR_SOURCE"), value, rowLink, Prop(props, rowLink, "SQUERY_NASTR_SAVE") == "1", true, false));
                        break;
                    case "SQUERY_SYS_NASTR":
                        sys.Add(new ReportSystemControls(rowLink, name, code, orders, Prop(props, rowLink, "SQUERY_NASTR_CONTROL"),
                            Prop(props, rowLink, "SQUERY_NASTR_SOURCE"), value, rowLink, false, true, false, user));
                        break;
                    case "SQUERY_OTBOR":
                        // Only the exact text "1" marks a filter as checked; the same flag is
                        // passed twice to the constructor and also set as BaseCheck.
                        bool check = Prop(props, rowLink, "SQUERY_OTBOR_CHECK") == "1";
                        otbors.Add(new ReportOtbor(rowLink, false, value, value, 0, false, false, check, check, code, orders) { Name = name, BaseCheck = check });
                        break;
                    case "SQUERY_TREE":
                        trees.Add(new ReportTree(rowLink, row["link_state"] == DBNull.Value ? 0 : Convert.ToInt32(row["link_state"]), code, name, orders, 0, null, rowLink, value, user, false, true));
                        // Each tree also gets an empty navigation tree keyed by its name; a later
                        // tree with the same name replaces the earlier entry.
                        outcome.HierarchicalTrees[name] = new NavigationTreeOutcome { Tree = new Tree<INavigationItem>(new Node<INavigationItem>(null)) };
                        break;
                    case "SQUERY_GROUP":
                        groups.Add(new ReportsGroup { Link = rowLink, Name = name, LinkState = rowLink, LinkVariant = rowLink, Enabled = true, IsBase = true });
                        break;
                }
            }
            // The administrator flag read from the report row is passed here and also sets
            // IsOwner.
            var controls = new ReportControls(common, sys, otbors, trees, groups, new ArrayList(), new ArrayList(), identifier.UserID.ToString(),
                link, identifier.ObjCode, variant, outcome.IsAdmin)
            {
                Title = Convert.ToString(report["name"]).Trim(),
                IsBase = true,
                IsOwner = outcome.IsAdmin,
            };
            outcome.ReportControls = controls;
            return outcome;
        }

        /// <summary>
        /// Finds the property row whose link_up equals the object link and whose prop_code matches
        /// ignoring case, scanning all rows on each call; e.g. SQUERY_NASTR_SAVE with value "1"
        /// marks a setting as saved.
        /// </summary>
        private static string Prop(DataTable props, int link, string code)
        {
            DataRow row = props == null ? null : props.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["link_up"]) == link
                && string.Equals(Convert.ToString(r["prop_code"]), code, StringComparison.OrdinalIgnoreCase));
            // A missing row or NULL value gives an empty string, so callers compare against "1"
            // without null checks.
            return row == null || row["value"] == DBNull.Value ? string.Empty : Convert.ToString(row["value"]);
        }

        /// <summary>
        /// Аргументы: вариант, базовый вариант, вариант для сохранения, состояние, -, вид варианта,
        /// пользователь. Возвращает записи варианта (LINK, LINK_SELF, NAME, ORDERS, CHECKED).
        /// </summary>
        public DataObject SelectVariant(CommandArguments arguments)
        {
            // The mode in argument 5 is unboxed as DocumentReportEnum.VariantMode and sent as its
            // integer value.
            return new DataObject
            {
                Data = ExecuteProcedure(arguments, "web_report_variant",
                    Parameter("@nVariant", Argument(arguments, 0)), Parameter("@nBaseVariant", Argument(arguments, 1)),
                    Parameter("@nSaveVariant", Argument(arguments, 2)), Parameter("@nState", Argument(arguments, 3)),
                    Parameter("@nMode", (int)(DocumentReportEnum.VariantMode)Argument(arguments, 5)), Parameter("@nUser", Argument(arguments, 6)))
            };
        }

        /// <summary>
        /// Аргументы: ReportOutcome, пользователь настроек, текущий пользователь. Сохраняет значения
        /// измененных настроек и отборов (процедура set_val объекта-настройки).
        /// </summary>
        public SaveResult SaveChanges(CommandArguments arguments)
        {
            var report = (ReportOutcome)Argument(arguments, 0);
            var controls = (ReportControls)report.ReportControls;
            // The settings user from argument 1 is used for every write below.
            int user = Convert.ToInt32(Argument(arguments, 1));
            // Common settings are written when changed or when marked to be saved, so a saved
            // setting is rewritten even if unchanged.
            foreach (ReportCommonControl control in controls.CommonControls().Cast<ReportCommonControl>().Where(c => c.IsChanged || c.Save))
                ExecuteProcedure(arguments, "web_report_set_value", Parameter("@nLink", control.Link), Parameter("@cProp", "SQUERY_OTBOR_VALUE"),
                    Parameter("@nUser", user), Parameter("@cValue", control.Value));
            // Filters are written only when changed; their selected links go into the same
            // SQUERY_OTBOR_VALUE property.
            foreach (ReportOtbor otbor in controls.Otbors().Cast<ReportOtbor>().Where(o => o.IsChanged))
                ExecuteProcedure(arguments, "web_report_set_value", Parameter("@nLink", otbor.Link), Parameter("@cProp", "SQUERY_OTBOR_VALUE"),
                    Parameter("@nUser", user), Parameter("@cValue", otbor.SelectedLinks));
            return new SaveResult { Code = SaveResult.SAVED };
        }
    }
}
