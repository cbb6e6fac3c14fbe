/*
 * Reads a flat JSON object describing a report control and builds one of five control classes.
 * Writing is not supported. ReadJson first copies every property into an ordered dictionary, keyed
 * by name and holding each token's raw value. It then converts the known keys into ints, nullable
 * ints, strings and bools with defaults for empty values. Finally it picks the class from the
 * "m_nastr_control" value, and for unrecognised values uses "IsSysControl" to choose between a
 * common and a system control. Keys not listed are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WebBudget;
using System.Collections.Specialized;
using Allabex.ReportProject;

namespace Newtonsoft.Json.Converters
{
    public class ReportControlConverter : JsonConverter
    {
        /// <summary>
        /// Serializing any type listed in CanConvert while this converter is registered throws
        /// NotSupportedException.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null control. Otherwise tokens are skipped until an object
            // starts, and reaching the end first throws.
            if (reader.TokenType == JsonToken.Null)
                return null;
            while (reader.TokenType != JsonToken.StartObject)
                if (!reader.Read())
                    throw new JsonSerializationException("Unexpected end of JSON while reading a report control.");

            // Moves onto the first property name, or onto EndObject for an empty object.
            reader.Read();
            OrderedDictionary dict = new OrderedDictionary();

            // Each pass reads the name, moves to its value, takes the token's Value and moves to
            // the next name. Every value is expected to be a single scalar token.
            while (reader.TokenType != JsonToken.EndObject)
            {
                string key = (string)reader.Value;
                reader.Read();
                object value = reader.Value;
                reader.Read();
                // For a duplicated property, the first occurrence is kept and later ones are
                // ignored.
                if (key != null && !dict.Contains(key))
                {
                    dict.Add(key, value);
                }
            }

            // A key that is absent gives null from the OrderedDictionary indexer. When
            // Utils.IsStringEmpty treats a value as empty, the field defaults to 0. Otherwise
            // Convert.ToInt32 accepts a JSON integer or numeric text, so 42 or "42" both give 42.
            int link = Utils.IsStringEmpty(dict["Link"]) ? 0 : Convert.ToInt32(dict["Link"]);
            int linkSave = Utils.IsStringEmpty(dict["LinkSave"]) ? 0 : Convert.ToInt32(dict["LinkSave"]);
            int LinkForSave = Utils.IsStringEmpty(dict["LinkForSave"]) ? 0 : Convert.ToInt32(dict["LinkForSave"]);
            int linkState = Utils.IsStringEmpty(dict["LinkState"]) ? 0 : Convert.ToInt32(dict["LinkState"]);
            int linkVariant = Utils.IsStringEmpty(dict["LinkVariant"]) ? 0 : Convert.ToInt32(dict["LinkVariant"]);
            int orders = Utils.IsStringEmpty(dict["Orders"]) ? 0 : Convert.ToInt32(dict["Orders"]);
            int selectedLink = Utils.IsStringEmpty(dict["SelectedLink"]) ? 0 : Convert.ToInt32(dict["SelectedLink"]);
            int selectedUserSquery = Utils.IsStringEmpty(dict["SelectedUserSquery"]) ? 0 : Convert.ToInt32(dict["SelectedUserSquery"]);
            // UserID and User stay null rather than 0 when empty. A value of 7 becomes the text
            // "7" and parses to 7, while non-integer text throws FormatException.
            int? userId = Utils.IsStringEmpty(dict["UserID"]) ? null : (int?)int.Parse(dict["UserID"].ToString());
            int? user = Utils.IsStringEmpty(dict["User"]) ? null : (int?)int.Parse(dict["User"].ToString());

            // The "as string" cast gives null for any value that is not JSON text, such as a
            // number or boolean in these keys.
            string m_nastr_control = dict["m_nastr_control"] as string;
            string code = dict["Code"] as string;
            string name = dict["Name"] as string;
            string variantName = dict["VariantName"] as string;
            string owner = dict["Owner"] as string;
            string source = dict["Source"] as string;
            string strSlectedName = dict["SelectedName"] as string;
            string selectedLinks = dict["SelectedLinks"] as string;
            string oldSelectedLinks = dict["OldSelectedLinks"] as string;
            string strValue = dict["Value"] as string;
            string Elements = dict["Elements"] as string;
            string DisablePosition = dict["DisablePosition"] as string;

            // Empty flags default to false. Convert.ToBoolean accepts JSON booleans and the texts
            // "true"/"false", but text such as "1" throws FormatException.
            bool isChanged = !Utils.IsStringEmpty(dict["IsChanged"]) && Convert.ToBoolean(dict["IsChanged"]);
            bool isBase = !Utils.IsStringEmpty(dict["IsBase"]) && Convert.ToBoolean(dict["IsBase"]);
            bool isSystem = !Utils.IsStringEmpty(dict["IsSystem"]) && Convert.ToBoolean(dict["IsSystem"]);

            bool excluding = !Utils.IsStringEmpty(dict["Excluding"]) && Convert.ToBoolean(dict["Excluding"]);
            bool oldExcluding = !Utils.IsStringEmpty(dict["OldExcluding"]) && Convert.ToBoolean(dict["OldExcluding"]);
            bool check = !Utils.IsStringEmpty(dict["Check"]) && Convert.ToBoolean(dict["Check"]);
            bool oldCheck = !Utils.IsStringEmpty(dict["OldCheck"]) && Convert.ToBoolean(dict["OldCheck"]);
            bool save = !Utils.IsStringEmpty(dict["Save"]) && Convert.ToBoolean(dict["Save"]);
            bool enabled = !Utils.IsStringEmpty(dict["Enabled"]) && Convert.ToBoolean(dict["Enabled"]);
            bool isSysControl = !Utils.IsStringEmpty(dict["IsSysControl"]) && Convert.ToBoolean(dict["IsSysControl"]);


            // A null or unlisted m_nastr_control falls to the default branch, where it is also
            // passed on as the control's type text.
            switch (m_nastr_control)
            {
                case "otbor":
                    return new ReportOtbor(
                        link,
                        isChanged,
                        selectedLinks,
                        oldSelectedLinks,
                        selectedUserSquery,
                        excluding,
                        oldExcluding,
                        check,
                        oldCheck,
                        code,
                        orders
                    );
                case "tree":
                    return new ReportTree(
                        link,
                        linkState,
                        code,
                        name,
                        orders,
                        selectedLink,
                        strSlectedName,
                        LinkForSave,
                        Elements,
                        userId,
                        isSystem,
                        isBase
                    );
                // A group is filled through setters. It is the only branch that uses LinkSave,
                // LinkVariant, VariantName and Owner.
                case "group":
                    ReportsGroup rgrp = new ReportsGroup();
                    rgrp.Link = link;
                    rgrp.LinkSave = linkSave;
                    rgrp.LinkState = linkState;
                    rgrp.LinkVariant = linkVariant;
                    rgrp.Name = name;
                    rgrp.Enabled = enabled;
                    rgrp.IsBase = isBase;
                    rgrp.IsSystem = isSystem;
                    rgrp.VariantName = variantName;
                    rgrp.Owner = owner;
                    rgrp.IsChanged = isChanged;
                    
                    return rgrp;
                default:
                    // Only when IsSysControl is false is a common control built. Otherwise a
                    // system control is built that also carries User and DisablePosition.
                    if (!isSysControl)
                    {
                        return new ReportCommonControl(
                            link,
                            name,
                            code,
                            orders,
                            m_nastr_control,
                            source,
                            strValue,
                            selectedLink,
                            save,
                            enabled,
                            isChanged
                        );
                    }
                    ReportSystemControls ret = new ReportSystemControls(
                            link,
                            name,
                            code,
                            orders,
                            m_nastr_control,
                            source,
                            strValue,
                            selectedLink,
                            save,
                            enabled,
                            isChanged,
                            user
                        );
                    // DisablePosition is a comma list, for example "3,5" gives [3, 5], and an
                    // empty value gives an empty list. An empty item, as in "3,,5", makes
                    // Convert.ToInt32 throw FormatException.
                    ret.DisablePosition = Utils.IsStringEmpty(DisablePosition) ? new List<int>() : Array.ConvertAll(DisablePosition.Split(','), Convert.ToInt32).ToList();
                    return ret;
            }
        }

        /// <summary>
        /// Matches the five listed types exactly, not types derived from them.
        /// </summary>
        public override bool CanConvert(Type valueType)
        {
            return valueType == typeof(ReportCommonControl) ||
                   valueType == typeof(ReportSystemControls) ||
                   valueType == typeof(ReportOtbor) ||
                   valueType == typeof(ReportTree) ||
                   valueType == typeof(ReportsGroup);
        }
    }
}
