/*
 * Builds the server-side model of an edit form for a document code, mode and key link. The
 * constructor normalizes the link and mode, loads the form schema keyed by mode and link, and
 * turns the schema's load and save event functions into JS strings. Data loads the form data on
 * first access from Code, link, Mode, RefCode and Schema, and Link reads or writes the key stored
 * in the first data row. GetDocumentModel gathers control descriptions from GetControlsInfo, the
 * client tables, the user's dates, the form attributes and an identifier into a DocumentModel.
 * GetControlsInfo also changes checkbox schemas and adds to SumAttributes as it walks the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Allabex.Core;
using ExtJSPattern;
using Newtonsoft.Json;
using System.Web;
using Allabex.Meta.DomainObjects;
using Allabex.Core.DomainObjects;
using Core = Allabex.Core;
using Meta = Allabex.Meta;

namespace WebBudget
{
    public partial class Document
    {
        public String Code { get; set; }
        public String RefCode { get; set; }
        public String Mode { get; set; }
        /// <summary>
        /// Holds the raw key. The constructor sets it to "-1" when the given link compares equal to
        /// 0, and the Link getter overwrites it from the loaded data.
        /// </summary>
        public String link;
        public String VarLink { get; set; }
		public String UrlStartProtocol { get; set; }
        public FormSchema Schema { get; set; }
        private FormData m_data;

        public String RandomNumber { get; set; }

        public String BrLboType { get; set; }

        public Boolean DoCopy { get; set; }

        public string TextMildCheck { get; set; }
        public string ValueCheck { get; set; }

        public List<string> SumAttributes
        { get; set; }

        public ExtToolBar ExtToolbar { get; set; }
        public Functions ObjectLoadCompleteEventFunctions { get; set; }
        public Functions ObjectSaveCompleteEventFunctions { get; set; }
        public String ObjectLoadCompleteEventJS { get; set; }
        public String ObjectSaveCompleteEventJS { get; set; }
        public Meta.DomainObjects.OutcomeIdentifiers.DocumentSaveIdentifier DocSaveIdentifier { get; set; }

        public Document()
        {
        }

        /// <summary>
        /// These overloads chain to the full constructor. This shortest one reuses code as refCode
        /// and passes an empty varLink, false for copying and an empty URL protocol.
        /// </summary>
        public Document(string code, string link, string mode, string randomNumber) : this(code, link, mode, randomNumber, code, string.Empty)
		{
		}

		public Document(string code, string link, string mode, string randomNumber, string refCode) : this(code, link, mode, randomNumber, refCode, string.Empty)
		{
		}

		public Document(string code, string link, string mode, string randomNumber, string refCode, string varLink) : this(code, link, mode, randomNumber, refCode, varLink, false)
		{
		}

		/// <summary>
		/// doCopyDocument is forwarded, so DoCopy takes its value when built through this
		/// overload.
		/// </summary>
		public Document(string code, string link, string mode, string randomNumber, string refCode, string varLink, bool doCopyDocument) : this(code, link, mode, randomNumber, refCode, varLink, doCopyDocument, string.Empty)
		{
		}

		/// <summary>
		/// link is assigned before GetSchema runs because the schema key is built from it. Mode is
		/// stored lower-cased, with null becoming empty, but GetSchema receives the mode argument
		/// as passed.
		/// </summary>
		public Document(string code, string _link, string mode, string randomNumber, string refCode, string varLink, bool doCopyDocument, string urlStartProtocol)
		{
			link = Utils.IsStringsEqual(_link, 0) ? "-1" : _link;
			Code = code;
			RefCode = refCode;
			Mode = (mode ?? string.Empty).ToLower();
			RandomNumber = randomNumber;
			SumAttributes = new List<string>();
			VarLink = varLink;
			DoCopy = doCopyDocument;
			UrlStartProtocol = urlStartProtocol;
			Schema = GetSchema(code, mode);
			// The event functions are parsed from schema properties, so Schema must be loaded
			// before these four lines.
			ObjectLoadCompleteEventFunctions = XMLParserUserFunction.FunctionsByXMLstring(Schema.Property("OBJECT_LOAD_COMPLETE_EVENT"));
			ObjectSaveCompleteEventFunctions = XMLParserUserFunction.FunctionsByXMLstring(Schema.Property("OBJECT_Save_COMPLETE_EVENT"));
			ObjectLoadCompleteEventJS = XMLParserUserFunction.FunctionsStringJS(ObjectLoadCompleteEventFunctions);
			ObjectSaveCompleteEventJS = XMLParserUserFunction.FunctionsStringJS(ObjectSaveCompleteEventFunctions);
		}

		private FormSchema GetSchema(string code, string mode)
		{
			// The schema key joins the mode and the link; for example, mode "edit" and link "-1"
			// give "edit_-1".
			mode = mode + "_" + link;
			FormSchema formSchema = Core.Data.DataUtilities.Clone(FormSchema.GetDocumentEditSchema(code, string.Empty, mode));
			formSchema = FormSchema.AddSchemasByMode(formSchema, mode);
			// This runs inside the constructor with Code, link, RefCode, Mode, VarLink, DoCopy and
			// UrlStartProtocol already set, but Schema not yet assigned.
			formSchema = FormSchema.AddSchemasBySchemaMergeMacros(formSchema, this);
			return formSchema;
		}

		public System.Collections.Specialized.OrderedDictionary Controls
        {
            get
            {
				return Schema.Controls;
            }
        }

        public FormData Data
        {
            get
            {
                // The form data is loaded once and cached. If the load returns null, every later
                // access loads again.
                this.m_data = (m_data ?? FormData.Load(this.Code, this.link, this.Mode, this.RefCode, this.Schema));
                return this.m_data;
            }
            set
            {
                this.m_data = value;
            }
        }

        public string Link
        {
            get
            {
                // With neither aliases nor an alias table, the stored link is returned unchanged.
                if (Data.ObjectAliases == null && Data.AliasTable == null)
                {
                    return this.link;
                }
                // The key column name comes from the first alias by order if aliases exist,
                // otherwise from the key_field column of the alias table's first row.
                string str = (Data.ObjectAliases != null) ? Data.ObjectAliases.GetAliasByOrder(1).KeyField : Data.AliasTable.Rows[0]["key_field"].ToString();
                // If the first data table has rows, the key is read with GetValue(str, "1") and
                // stored into link, so reading Link also updates the field. An empty first table
                // leaves link as it was.
                this.link = (Data.DocEditOutcome.Data.Tables[0].Rows.Count == 0) ? this.link : Data.GetValue(str, "1").ToString();
                return this.link;
            }
            set
            {
                this.link = value;
                // The key is written back into the first row only when there is at least one
                // table, the first table has a row and aliases exist; otherwise only the field
                // changes.
                if (((Data.DocEditOutcome.Data.Tables.Count > 0) && (Data.DocEditOutcome.Data.Tables[0].Rows.Count > 0)) && (Data.ObjectAliases != null))
                {
                    string keyField = Data.ObjectAliases.GetAliasByOrder(1).KeyField;
                    FormData.SetValueToDataRow(Data.DocEditOutcome.Data.Tables[0].Rows[0], keyField, value);
                }
            }
        }

        public DocumentModel GetDocumentModel()
        {
            DocumentModel model = new DocumentModel();
            model.RN = this.RandomNumber;
            // GetControlsInfo runs first. It forces the Data load and adds the sum attributes that
            // Summs receives below.
            model.Controls = this.GetControlsInfo();
            model.Data = this.GetClientData();
            model.Columns = this.Data.Columns;
            model.ObjectAliases = this.Data.ObjectAliases;
            model.tbItems = (this.ExtToolbar == null) ? null : this.ExtToolbar.extItemsTB;
            model.Mode = this.Mode;
            model.Summs = this.SumAttributes;
            // m_data is read directly, which relies on the Data access in the calls above having
            // already loaded it.
            model.MinLink = this.m_data.minimalLinkValue;
            model.BrLboType = this.BrLboType;
            model.ReadOnly = this.m_data.DocEditOutcome.ReadOnly;
			model.UrlStartProtocol = this.UrlStartProtocol;
			model.CurrData = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
			model.BeginData = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Begin, CustomDateTime.DF.YMD);
			model.EndData = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.End, CustomDateTime.DF.YMD);
            model.Attributes = new global::Allabex.Core.Collections.SerializableDictionary<string, string>();
            // Editing is allowed when there is no toolbar or when the toolbar's access mask
            // includes the Edit bit.
            model.AccessMaskOnEdit = (this.ExtToolbar == null) || ((this.ExtToolbar.tbAccessMask & ToolbarAccessMask.Edit) != ToolbarAccessMask.None);

            // The ATTRIBUTES property is parsed here and again on the next lines to take its form
            // properties; an empty AttrProperties is used when either step yields nothing.
            Attr attrs = Meta.DomainObjects.Adapters.DocumentEditSchemaAdapter.ExtractAttributes(Schema.Property("ATTRIBUTES"));
            AttrProperties attrProps = new AttrProperties();
            if (attrs != null)
                attrProps = Meta.DomainObjects.Adapters.DocumentEditSchemaAdapter.ExtractAttributes(Schema.Property("ATTRIBUTES")).Form;
            if (attrProps == null) attrProps = new AttrProperties();
            Meta.DomainObjects.Adapters.DocumentEditSchemaAdapter.ParseAttributes(model.Attributes, attrProps.Props);
			// Reading Link here refreshes the key from the loaded data. FilterData is cast to
			// DocumentFilterData to get DocCode.
			model.ClientIdentifier = new ClientDocumentEditIdentifier()
			{
				Link = Link,
				VarLink = VarLink,
				ObjectCode = Code,
				Stamp = Data.DocEditOutcome.Stamp,
				FilterDataDocCode = ((Meta.DomainObjects.OutcomeFilters.DocumentFilterData)Data.DocEditIdentifier.FilterData).DocCode,
				FilterDataCMode = Data.DocEditIdentifier.FilterData.CMode,
				FilterDataRid = Data.DocEditIdentifier.FilterData.Rid.ToString(),
			};
			// Modes starting with "primedit" replace the schema's load script with a fixed one.
			// That script passes the fourth "_sep_"-separated part of Mode, so such a mode needs
			// at least four parts. For example, "primedit_sep_a_sep_b_sep_5" passes 5.
			model.ObjLoadCompleteEventJS = (Mode != null && Mode.IndexOf("primedit") == 0) ? "ChangeDSCurRecInit('column_doc_x401002_show_grid', '1', 'link={1.link}');HacksSeparatorFunction();ShowED_ToolBarLimitMode(" + Mode.Split(new string[] { "_sep_" }, StringSplitOptions.None)[3] + ")" : ObjectLoadCompleteEventJS;
            model.ObjSaveCompleteEventJS = ObjectSaveCompleteEventJS;
            return model;
        }

        public List<object> GetClientData()
        {
            // The first entry is the alias table, followed by one entry per data table in order. A
            // table bound to a grid by its 1-based order becomes null, because grids carry their
            // rows in their own ArrData. For example, three tables with a grid on order 2 give
            // [aliases, t0, null, t2].
            List<Object> f = new List<Object>();
            f.Add(this.Data.AliasTable);
            for (int i = 0; i < this.Data.DocEditOutcome.Data.Tables.Count; i++)
            {
                f.Add(ExistGridByIdx(i + 1) ? null : this.Data.DocEditOutcome.Data.Tables[i]);
            }
            return f;
        }
        /// <summary>
        /// Checks whether any grid control has a TableOrder equal to idx, where idx is 1-based.
        /// </summary>
        bool ExistGridByIdx(int idx)
        {
            foreach (Meta.DomainObjects.ControlSchema2 c in Controls.Values)
            {
                if (c.Type == Meta.DomainObjects.ControlType.Grid && Utils.IsStringsEqual(c.TableOrder, idx))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The id has the form "alias.column", such as "2.amount". The result is the first control
        /// whose TableOrder matches the alias and whose ColumnName matches the column, or null if
        /// none does or the id is empty or has no dot.
        /// </summary>
        public Meta.DomainObjects.ControlSchema2 ControlSchema(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (id.IndexOf('.') == -1)
            {
                return null;
            }
            string alias = id.Split(new[] { '.' })[0];
            string cname = id.Split(new[] { '.' })[1];
			return Controls.Values.Cast<Meta.DomainObjects.ControlSchema2>().FirstOrDefault(cs => Utils.IsStringsEqual(cs.TableOrder, alias) && Utils.IsStringsEqual(cs.ColumnName, cname));
        }

        public List<object> GetControlsInfo()
        {
            return GetControlsInfo(true);
        }

        public List<object> GetControlsInfo(bool useDataSchema)
        {
			// Without the data schema, the control templates get null data and the grid structure
			// lookup further down is skipped.
			FormData data = useDataSchema ? Data : null;
			foreach (Meta.DomainObjects.ControlSchema2 cs in Controls.Values)
			{
				// For checkboxes that have attributes but no label attributes, a label is
				// positioned from the box: left +12 and top +2, so left "100" becomes "112".
				// "text" is then removed from the checkbox but kept for the label. Because the
				// schema itself is changed, later calls skip these controls, and non-numeric
				// positions make Convert.ToInt32 throw.
				if (Utils.IsStringsEqual(cs.AspType, "checkbox") && cs.Attributes != null && cs.Attributes.Count != 0 && (cs.LabelAttributes == null || cs.LabelAttributes.Count == 0))
				{
					cs.LabelAttributes = new Core.Collections.SerializableDictionary<string, string>();
					foreach (KeyValuePair<string, string> pair in cs.Attributes)
					{
						string value = pair.Value;
						if (Utils.IsStringsEqual(pair.Key, "left"))
						{
							int num = Convert.ToInt32(value) + 12;
							value = num.ToString();
						}
						if (Utils.IsStringsEqual(pair.Key, "top"))
						{
							int num2 = Convert.ToInt32(value) + 2;
							value = num2.ToString();
						}
						cs.LabelAttributes.Add(pair.Key, value);
					}
					cs.Attributes.Remove("text");
				}
			}


			// These four lists are joined at the end in this order: frames and panels, labels,
			// buttons with the tab strip, then field controls and grids.
			List<object> documentControls = new List<object>();
			List<object> docLabelControls = new List<object>();
			List<object> otherCtrls = new List<object>();

			List<object> grids = new List<object>();

			foreach (ControlSchema2 cs in Controls.Values)
			{
				// Grids and the first tab are built in later passes. Tab pages are not emitted
				// here at all. Controls with the ToolBar bit set become grid columns in the grid
				// pass.
				if ((cs.Type == Meta.DomainObjects.ControlType.Grid) ||
					(cs.Type == Meta.DomainObjects.ControlType.Tab) ||
					(cs.Type == Meta.DomainObjects.ControlType.TabPage) ||
					((cs.Type & Meta.DomainObjects.ControlType.ToolBar) != 0)) continue;

				ControlTemplate ctrl = new ControlTemplate(cs, data);

				// Each non-empty auto-sum value is appended to SumAttributes; the list is never
				// cleared, so repeated calls append the values again.
				string sStr = ControlAttributes.AutoSumAttributeValue("autonumcalculation", ctrl);
				string sInt = ControlAttributes.AutoSumAttributeValue("autostrcalculation", ctrl);
				if (!Utils.IsStringEmpty(sStr))
					SumAttributes.Add(sStr);
				if (!Utils.IsStringEmpty(sInt))
					SumAttributes.Add(sInt);

				var tmp = new DocumentControl();
				tmp.Alias = ctrl.FieldAlias;
				tmp.AllowEmpty = ctrl.AllowEmpty;
				tmp.AutoFill = ctrl.AutoFill;
				tmp.AspType = ctrl.AspType;
				tmp.Attributes = ctrl.Attributes;
				tmp.CLostFocus = ctrl.CtrlLostFocus_JS;
				tmp.CDictMethod = ctrl.CtrlDictMethod_JS;
				tmp.CopyMethod = ctrl.CopyMethod;
				tmp.Editable = ctrl.Editable;
				tmp.FD = ctrl.FieldData;
				tmp.FK = ctrl.FieldKey;
				tmp.ObjCode = ctrl.ObjCode;
				tmp.ID = ctrl.CtrlCodeFD;
				tmp.ParentID = ctrl.ParentCode;
				tmp.Title = ctrl.Title;
				tmp.InputMask = ctrl.InputMask;
				tmp.Type = ((Meta.DomainObjects.ControlType)ctrl.Type).ToString();
				DocumentControl docCtrl = tmp;

				// A control with label attributes gets a separate label whose ID is its own ID
				// with "_lb" appended.
				if (cs.LabelAttributes != null && cs.LabelAttributes.Count > 0)
				{
					docLabelControls.Add(new DocumentControl
					{
						AllowEmpty = ctrl.AllowEmpty,
						AspType = "label",
						Attributes = cs.LabelAttributes,
						ID = ctrl.CtrlCodeFD + "_lb",
						ParentID = ctrl.ParentCode,
						Title = ctrl.Title,
						Type = ((Meta.DomainObjects.ControlType)Meta.DomainObjects.ControlType.Label).ToString()
					});
				}

				switch (cs.Type)
				{
					case Meta.DomainObjects.ControlType.Label:
						docCtrl.AspType = "label";
						docLabelControls.Add(docCtrl);
						break;
					case Meta.DomainObjects.ControlType.Frame:
					case Meta.DomainObjects.ControlType.Panel:
						documentControls.Add(docCtrl);
						break;
					case Meta.DomainObjects.ControlType.Button:
					case Meta.DomainObjects.ControlType.MenuItem:
					case Meta.DomainObjects.ControlType.CommandButton:
						otherCtrls.Add(docCtrl);
						break;
					case Meta.DomainObjects.ControlType.KeyBox:
						// When Link contains no '-', as with an existing key, the key box's
						// Editable is forced to "2". A link such as "-1" keeps the schema's value.
						docCtrl.Editable = Link.IndexOf("-") == -1 ? "2" : docCtrl.Editable;
						grids.Add(docCtrl);
						break;
					case Meta.DomainObjects.ControlType.ComboBox:
						// Combo items come from WCombo, so a combo always carries at least one
						// blank item.
						docCtrl.Data = ExtGridModel.GetArrayData(WCombo.GetData(cs));
						grids.Add(docCtrl);
						break;
					default:
						grids.Add(docCtrl);
						break;
				}
			}

			// Only the first Tab control defines the container; the loop below still adds every
			// Tab control as a button, titled by TabButtonTitle if present, otherwise by Title.
			ControlSchema2 cSchema = null;
			foreach (ControlSchema2 cs in Controls.Values)
			{
				if (cs.Type == Meta.DomainObjects.ControlType.Tab)
				{
					cSchema = cs; break;
				}
			}
			if (cSchema != null)
			{
				ControlTemplate ctrl = new ControlTemplate(cSchema, data);
				var tmp = new DocumentTab();
				tmp.Attributes = ctrl.Attributes;
				tmp.AspType = ctrl.AspType;
				tmp.Type = ctrl.Type.ToString();
				tmp.Tabs = new List<DocumentControl>();

				foreach (ControlSchema2 cs in Controls.Values)
				{
					if (cs.Type == Meta.DomainObjects.ControlType.Tab)
					{
						ctrl = new ControlTemplate(cs, data);
						tmp.Tabs.Add(new DocumentControl { ID = ctrl.ObjCode, Title = ctrl.Attributes.ContainsKey("TabButtonTitle") ? ctrl.Attributes["TabButtonTitle"] : ctrl.Title });
					}
				}
				otherCtrls.Add(tmp);
			}

			foreach (var cs in Controls.Values.Cast<ControlSchema2>().Where(cs => cs.Type == Meta.DomainObjects.ControlType.Grid))
			{
				var ctrl = new ControlTemplate(cs, data);
				string tabAlias = ctrl.FieldAlias;

				// The grid's table is found by the control's field alias, and the grid ID is
				// "grid_" plus that alias.
				DataTable dt = this.Data.CurrentTable(tabAlias);
				ExtGridModel egm = new ExtGridModel(dt);
				egm.ID = "grid_" + tabAlias;
				egm.SettsID = Utils.GridID(dt);

				var docGrid = new DocumentGrid();
				docGrid.Alias = tabAlias;
				docGrid.AspType = "grid";
				docGrid.Type = ((Meta.DomainObjects.ControlType)Meta.DomainObjects.ControlType.Grid).ToString();
				docGrid.Attributes = ctrl.Attributes;
				docGrid.ID = ctrl.ObjCode;
				docGrid.ObjCode = ctrl.ObjCode;
				docGrid.ParentID = ctrl.ParentCode;
				docGrid.CopyMethod = ctrl.CopyMethod;
				docGrid.gridModel = egm;

				// Every column starts hidden and not hideable; only columns matched by a control
				// in the loop below are shown.
				foreach (ExtColumn extCol in egm.ExtColumnModel)
				{
					extCol.hidden = true;
					extCol.hideable = false;
				}

				string colorCondition = string.Empty, colorValue = string.Empty, colorColumns = string.Empty;
				bool hasColorAttr = false;
				// columnscolors is lower-cased and stripped of spaces, then split on ';' into
				// condition, value and column list, so it needs all three parts. For example,
				// "x>0;red;3,5" gives the column list ",3,5,". An empty list colors every shown
				// column.
				if ((docGrid.Attributes != null) && (docGrid.Attributes.ContainsKey("columnscolors")))
				{
					string[] tmpColors = docGrid.Attributes["columnscolors"].ToLower().Replace(" ", "").Split(new char[] { ';' });
					colorCondition = tmpColors[0];
					colorValue = tmpColors[1];
					colorColumns = (Utils.IsStringEmpty(tmpColors[2])) ? colorColumns : string.Format(",{0},", tmpColors[2]);
					hasColorAttr = true;
				}

				foreach (Meta.DomainObjects.ControlSchema2 csFK in Controls.Values)
				{
					// A grid's columns are the non-grid controls that have the ToolBar bit and a
					// TableOrder equal to this grid's alias.
					if (((csFK.Type != Meta.DomainObjects.ControlType.Grid)) && ((csFK.Type & Meta.DomainObjects.ControlType.ToolBar) != 0) && (Utils.IsStringsEqual(csFK.TableOrder, ctrl.FieldAlias)))
					{
						ControlTemplate ctrlFK = new ControlTemplate(csFK, data);

						string others = ctrlFK.AspType;
						string fd = ctrlFK.FieldData;
						ExtColumn extColFK = egm.ExtColumnModelOBJ.ByName(fd);

						// A schema column missing from the table is skipped for the form_bk_mode
						// form, skipped when NastrShowDisabled equals 1, and otherwise raises the
						// exception below.
						if (Utils.IsStringsEqual(Code, "form_bk_mode") && (extColFK == null))
							continue;

						if (Utils.IsStringsEqual(ctrlFK.NastrShowDisabled, 1)) continue;

						if (extColFK == null)
						{
							throw new Exception(String.Format("В схеме присутствует ссылка на несуществующую колонку [{0}]", fd));
						}
						extColFK.hidden = false;
						extColFK.hideable = true;
						extColFK.aspType = others;
						// A column is editable only when Editable is "1"; grid combo boxes below
						// also accept "3".
						extColFK.editable = (ctrlFK.Editable == "1") ? true : false;
						extColFK.editableValue = ctrlFK.Editable;
						extColFK.header = ctrlFK.Title;
						extColFK.tooltip = ctrlFK.Tooltip;
						extColFK.calctooltip = ctrlFK.CalcTooltip;
						extColFK.alias = ctrlFK.FieldAlias;
						extColFK.allowEmpty = ctrlFK.AllowEmpty;
						extColFK.multiline = ctrlFK.MultiLine;
						extColFK.fieldData = ctrlFK.FieldData;
						extColFK.fieldKey = ctrlFK.FieldKey;
						extColFK.cDictMethod = ctrlFK.CtrlDictMethod_JS;
						extColFK.cLostFocus = ctrlFK.CtrlLostFocus_JS;
						extColFK.inputMask = ctrlFK.InputMask;
						extColFK.order = ctrlFK.Order;
						extColFK.menuDisabled = false;
						extColFK.autoFill = ctrlFK.AutoFill;
						// A Len equal to 0 is sent as an empty maxLength.
						extColFK.maxLength = (Utils.IsStringsEqual(ctrlFK.Len, 0)) ? String.Empty : ctrlFK.Len;


						if (hasColorAttr)
						{
							// Column ids are wrapped in commas before searching, so id 3 matches
							// ",3,5," but not ",13,".
							if (Utils.IsStringEmpty(colorColumns) || colorColumns.IndexOf(string.Format(",{0},", extColFK.id)) > -1)
							{
								extColFK.colorOn = true;
								extColFK.colorValue = colorValue;
								extColFK.colorCondition = colorCondition;
							}
						}

						// Only these types set a renderer, editor or alignment; other types keep
						// the column defaults.
						switch (ctrlFK.Type)
						{
							case Meta.DomainObjects.ControlType.MoneyBox:
							case Meta.DomainObjects.ControlType.MoneyBox6:
								extColFK.crenderer = "extColumn_moneybox";
								extColFK.editor = "extColumn_moneybox";
								extColFK.align = "right";
								break;
							case Meta.DomainObjects.ControlType.MoneyBox4:
								extColFK.crenderer = "extColumn_moneybox4";
								extColFK.editor = "extColumn_moneybox4";
								extColFK.align = "right";
								break;
							case Meta.DomainObjects.ControlType.CheckBox:
								extColFK.crenderer = "extColumn_checkbox";
								extColFK.align = "center";
								break;
							case Meta.DomainObjects.ControlType.Date:
								extColFK.crenderer = "extColumn_datetime";
								extColFK.editor = "extColumn_datetime";
								extColFK.format = "d.m.Y";
								extColFK.align = "right";
								break;
							case Meta.DomainObjects.ControlType.TextBox:
								extColFK.editor = "extColumn_textbox";
								break;
							case Meta.DomainObjects.ControlType.HyperKey:
								extColFK.crenderer = "extColumn_image";
								extColFK.align = "center";
								extColFK.cmbxData = ExtGridModel.GetArrayData(WCombo.GetData(ctrlFK.ControlSchema));
								extColFK.cDictMethod = string.Empty;
								break;
							case Meta.DomainObjects.ControlType.GridComboBox:
								extColFK.editor = "extColumn_combobox";
								extColFK.editable = (ctrlFK.Editable == "1" || ctrlFK.Editable == "3") ? true : false;
								extColFK.align = "right";
								extColFK.cmbxData = ExtGridModel.GetArrayData(WCombo.GetData(ctrlFK.ControlSchema));
								extColFK.cDictMethod = string.Empty;
								break;
						}

						string sStr1 = ControlAttributes.AutoSumAttributeValue("autonumcalculation", ctrlFK);
						string sInt1 = ControlAttributes.AutoSumAttributeValue("autostrcalculation", ctrlFK);
						string sIntGroup1 = ControlAttributes.AutoSumAttributeValue("autonumgroupcalculation", ctrlFK);
						if (!Utils.IsStringEmpty(sStr1))
							SumAttributes.Add(sStr1);
						if (!Utils.IsStringEmpty(sInt1))
							SumAttributes.Add(sInt1);
						if (!Utils.IsStringEmpty(sIntGroup1))
							SumAttributes.Add(sIntGroup1);
					}
				}

				// DataSchema is indexed by the grid alias minus one, so the alias must be a
				// 1-based number. For example, alias "2" reads index 1. The structure is null
				// without data or a DataSchema.
				Core.DomainObjects.TableSchema tsGridStuct = (data == null || data.DocEditOutcome.DataSchema == null) ? null : ((List<Core.DomainObjects.TableSchema>)data.DocEditOutcome.DataSchema)[int.Parse(docGrid.Alias) - 1];
				egm.SetColumnsSettings(WGrid.GetGridSetting(egm, tsGridStuct));

				egm.ExtToolBar = new ExtToolBar(ctrl.ObjCode, Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.View, ToolbarAccessMask.Full, GridPanelProperties.None);
				egm.m_sourceMode = ExtGridModel.SOURCEMODE.CLIENTPAGING;
				// The row array is built after the column settings are applied, using the grid's
				// column model.
				egm.ArrData = ExtGridModel.GetArrayData(dt, egm.ExtColumnModelOBJ);
				grids.Add(docGrid);
			}
			// res is the same list as documentControls, so the other lists are appended onto it.
			List<object> res = documentControls;
			res.AddRange(docLabelControls);
			res.AddRange(otherCtrls);
			res.AddRange(grids);
			return res;
		}

        public static Document DocumentByClient(HttpContext context)
        {
            // "data" must hold a JSON array of strings. It is passed with the "dei", "columns" and
            // "oa" request values to UtilsConvert.Document.
            string[] tmp = (string[])JsonConvert.DeserializeObject(context.Request["data"], typeof(string[]));
            string objectAliases = context.Request["oa"];
            string columns = context.Request["columns"];
            string dei = context.Request["dei"];
            
            return UtilsConvert.Document(dei, tmp, columns, objectAliases);
        }
        
    }
}
