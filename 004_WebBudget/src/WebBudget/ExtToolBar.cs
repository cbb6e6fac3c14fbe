/*
 * Builds the list of toolbar entries the client renders, either from a navigation tree obtained
 * through GetToolbarOutcome or one at a time through AddMenu and AddSeparator. Each tree node
 * becomes a button, a split button with a drop-down menu, or a separator, and runs of adjacent
 * separators collapse to one. Each button's script passes through ActionExecuteJS, which hands XML
 * descriptions and macro calls to XMLParserUserFunction. The result is wrapped in a
 * CallerMacrosFromToolBar call together with an id of the form code, codeseparator, gate code.
 * Icon names go through an override dictionary before they become image paths.
 */
using System.Collections.Generic;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Core.Tree;
using System.Collections.Specialized;
using System;

namespace WebBudget
{
    /// <summary>
    /// Класс формирует набор данных для панели инструментов
    /// </summary>
    public partial class ExtToolBar
    {
        #region Класс описывает вылеты и кодировка json
        /// <summary>
        /// Public fields describing one toolbar entry. This class sets xtype to tbbutton,
        /// splitbutton or tbseparator, and fills menu only for split buttons.
        /// </summary>
        public class ExtItemTB
        {
            public string id;
            public string id_start;
            public string text;
            public string iconCls;
            public bool enabled;
            public string tooltip;
            public string icon;
            public string execute_js;
            public string xtype; 
            public string accessmask;
            public List<ExtSubItemTB> menu;
        }
        /// <summary>
        /// One entry in a split button's drop-down; disabled follows the node's access mask.
        /// </summary>
        public class ExtSubItemTB
        {
            public string id;
            public string text;
            public string xtype;
            public string icon;
            public string accessmask;
            public string execute_js;
            public bool disabled;
        }
        #endregion

        /// <summary>
        /// Holds the access mask and navigation tree read by the constructor; stays null with the
        /// parameterless constructor.
        /// </summary>
        private ToolbarOutcome tbOutcome;
        /// <summary>
        /// Entries in display order, appended by the constructor, AddMenu and AddSeparator in the
        /// order they are called.
        /// </summary>
        public List<ExtItemTB> extItemsTB = new List<ExtItemTB>();
        ///<summary>Вычисляется в toolbarOutcome</summary>
        public ObjAccessMask tbAccessMask;
        private BaseToolbarAdapter.Visible modeVisible;
        string objCode;
        int addMask;
        int orMask;
        int? varLink;

        /// <summary>
        /// Leaves the list empty and the outcome unset; entries then come only from AddMenu and
        /// AddSeparator.
        /// </summary>
        public ExtToolBar() { ; }
        /// <summary>
        /// Uses an add mask of 0xFFFF, an or mask of 0 and no link value.
        /// </summary>
        public ExtToolBar(string _objCode, BaseToolbarAdapter.Visible _mode)
        : this(_objCode, _mode, 0xFFFF, 0) { ; }
        public ExtToolBar(string _objCode, BaseToolbarAdapter.Visible _mode, int _addMask, int _orMask )
        : this(_objCode, _mode, _addMask, _orMask, null) { ; }
        public ExtToolBar(string _objCode, BaseToolbarAdapter.Visible _mode, int _addMask, int _orMask, int? _varLink )
            : base() { 
          // Every setting is stored before GetToolbarOutcome runs, so each one is already set when
          // it runs.
          objCode   = _objCode;
          addMask   = _addMask;
          orMask    = _orMask;
          varLink   = _varLink;
          modeVisible      = _mode;

          tbOutcome  = GetToolbarOutcome();

          tbAccessMask = tbOutcome.AccessMask;

          // Only the top level is walked here; ItemSubs reads one level below a node with
          // children.
          foreach (INode<INavigationItem> navigationItem in tbOutcome.Tree.DirectChildren.Nodes)
          {
              // An item is skipped only when both it and the previous item are separators, so sep,
              // sep, sep yields one separator. A leading separator is kept.
              if(
                  navigationItem.Previous == null ||
                  navigationItem.Previous.Data.NodeStyle != UINodeStyle.Separator ||
                  navigationItem.Data.NodeStyle != UINodeStyle.Separator
              )
              {
                    ToolbarNode node = (ToolbarNode)navigationItem.Data;

                    if (node.NodeStyle == UINodeStyle.Separator)
                    {
                      AddSeparator(); //разделитель
                    }
                    else
                    {
                        // Nodes with children become split buttons; all others become plain
                        // buttons.
                        if (navigationItem.HasChild)
                        {
                            extItemsTB.Add(ItemSubs(navigationItem)); //Подменю всех типов?
                        }
                        else
                        {
                        
                            extItemsTB.Add(Item(node));
                        }
                    }
              }
          }
        }

         /// <summary>
         /// Обработка имен внешних функций в исполняемом JS
         /// </summary>
         /// <param name="executeJS">Исходная строка с исполняемым JS</param>
         /// <returns>Обработанная строка</returns>
        private string ActionExecuteJS( string executeJS )
        {
            // A script containing an XML declaration is converted as a whole and skips macro
            // splitting.
            if (executeJS.IndexOf("<?xml") != -1) return XMLParserUserFunction.FunctionsStringJS(executeJS);

            return CorrectExecuteJSByMacroExecuter(executeJS);
        }

        /// <summary>
        /// Корректируем настройки JS в соответствии с обработкой
        /// </summary>
        /// <param name="executeJS"></param>
        /// <returns></returns>
        private string CorrectExecuteJSByMacroExecuter(string executeJS)
         {
             // A script with no macro call is returned unchanged, with no separator calls
             // appended.
             if (executeJS.IndexOf("MacroExecuter(") == -1 && executeJS.IndexOf("Macro(") == -1) return executeJS;
             // Rewriting ;CRLF as ;CR lets one split handle both line endings. A semicolon with no
             // line break after it does not start a new statement.
             executeJS = executeJS.Replace(";\r\n", ";\r"); // переносы строк не в счет
             string[] macros = executeJS.Split(new string[] { ";\r" }, StringSplitOptions.None);
            string responsJS = string.Empty;

            for (int i = 0; i < macros.Length; i++)
            {
                // Only statements containing a macro call are converted, but every statement is
                // followed by a HacksSeparatorFunction call. Example: a();CRLF then Macro(x)
                // becomes a();HacksSeparatorFunction(); followed by the converted macro and
                // ;HacksSeparatorFunction();.
                string funcJs = (macros[i].IndexOf("MacroExecuter(") == -1 && macros[i].IndexOf("Macro(") == -1) ? macros[i] : XMLParserUserFunction.FunctionByMacroExecutor(macros[i]);
                responsJS += string.Format("{0};HacksSeparatorFunction();", funcJs);
            }

            // The placeholder tokens are turned back into parentheses and commas across the whole
            // result, including statements that were not converted.
            return responsJS.Replace("#parameterstart#", "(").Replace("#parameterend#", ")").Replace("#parameterseparator#", ",");
             
         }

        public void AddMenu(string btID, string title, string icon, string executeJS)
        {
            // The suffix gives manual entries the same id shape as tree items.
            btID = string.Format("{0}codeseparator", btID);
            // Unlike in Item, quotes and line breaks are replaced before ActionExecuteJS runs, so
            // macro splitting sees no CR and treats the script as a single statement. Replacing
            // single quotes keeps the script from closing the quoted argument of the call built
            // next.
            executeJS = ActionExecuteJS(executeJS.Replace("'", "#kav#").Replace("\r", "").Replace("\n", ""));
            // The third argument is empty because manual entries have no object code.
            string MLinkBtnClickExe = "CallerMacrosFromToolBar('" + executeJS + "','" + btID + "','')";

            //Иконки тулбара уже в курсе про полные пути
            string iconURL = PicterURL(icon);


            string cTitle = title;

            // Manual entries are always enabled and show only an icon and a tooltip, with no text.
            extItemsTB.Add(new ExtItemTB()
            {
                id = btID,
                iconCls = iconURL,
                enabled = true,
                execute_js = MLinkBtnClickExe,
                tooltip = cTitle,
                icon = iconURL,
                xtype = "tbbutton"
            }
            );
        }

        /// <summary>
        /// Разделитель в тулбаре
        /// </summary>
        public void AddSeparator()
        {
            extItemsTB.Add(ItemSeparator());
        }

        /// <summary>
        /// Словарь переопределений иконок
        /// </summary>
        StringDictionary m_overloadedIcons = new StringDictionary
        {
          { "access"            , "key"            },
          { "access32"          , "key32"          },
          { "add_candidates"    , "down"           },
          { "add_candidates32"  , "down32"         },
          { "blank"             , "edit"        },
          { "blank32"           , "edit32"        },
          { "calculator"        , "calc"           },
          { "calculator32"      , "calc32"         },
          { "calendar2"         , "calendar"       },
          { "calendar232"       , "calendar32"     },
          { "commit"            , "document_check" },
          { "commit32"          , "document_check32"},
          { "ctrl_off"          , "valid_error"    },
          { "ctrl_info"         , "valid_warning"  },
          { "ctrl_block"        , "warning"        },
          { "dict"              , "get_dictionary" },
          { "dict_local"        , "dict"           },
          { "delete_all"        , "clean"          },
          { "delete_all32"      , "clean32"        },
          { "file_open"         , "open"           },
          { "file_open32"       , "open32"         },
          { "grid_column"       , "field"          },
          { "history"           , "table_search"   },
          { "history32"         , "table_search32" },
          { "inpack"            , "split"          },
          { "inpack32"          , "split32"        },
          { "money_inc"         , "debet"          },
          { "money_inc32"       , "debet32"        },
          { "money_exp"         , "kred"           },
          { "money_exp32"       , "kred32"         },
          { "money"             , "currency"       },
          { "money32"           , "currency32"     },
          { "new_tree"          , "treeadd"        },
          { "new_tree32"        , "treeadd32"      },
          { "operation"         , "modes"          },
          { "operation32"       , "modes32"        },
          { "operation_remove"  , "delete"         },
          { "properties"        , "property"       },
          { "prichina"          , "error_detail"   },
          { "prichina32"        , "error_detail32" },
          { "preview"           , "analyse"        },
          { "preview32"         , "analyse32"      },
          { "relation"          , "methods"        },
          { "relation32"        , "methods32"      },
          { "remove_candidates" , "up"             },
          { "remove_candidates32" , "up32"         },
          { "restore"           , "undo"           },
          { "restore32"         , "undo32"         },
          { "script"            , "journal_error"  },
          { "script32"          , "journal_error32"},
          { "squery"            , "copy"           },
          { "spisok"            , "document"       },
          { "spisok32"          , "document32"     },
          { "structure"         , "form_doc"       },
          { "structure32"       , "form_doc32"     },
          { "tip"               , "doc_child"      },
          { "total"             , "sigma"          },
          { "transfer"          , "save_to_server" },
          { "transfer32"        , "save_to_server32" },
          { "update_dict_01"    , "bk_2_refresh"   },
          { "update_dict_0132"  , "bk_2_refresh32" },
          { "update_dict_02"    , "dict_refresh"   },
          { "update_ddict_0232" , "dict_refresh32" },
          { "update_fon"        , "update_fon"     },
          { "votbor1"           , "docs_mark"  },
          { "votbor0"           , "docs_unmark" },
          { "votbor132"         , "docs_mark32"  },
          { "votbor032"         , "docs_unmark32" }
        };

        /// <summary>
        /// URL пиктограммы
        /// </summary>
        /// <param name="icon">Имя пиктограммы</param>
        string PicterURL( string icon )
        {
            if(Utils.IsStringEmpty(icon))
            {
                return string.Empty;
            }

            // An icon name that is a key in m_overloadedIcons is replaced by its mapped file name;
            // StringDictionary keys match regardless of case. Example: calculator gives
            // images/icons/calc.png, while an unmapped name x gives images/icons/x.png.
            return string.Format("images/icons/{0}.png", m_overloadedIcons.ContainsKey(icon) ? m_overloadedIcons[icon] : icon);
        }

        /// <summary>
        /// Разделитель в тулбаре
        /// </summary>
        /// <returns></returns>
        ExtItemTB ItemSeparator() //разделитель
        {
            // Only xtype is set; every other field keeps its default.
            return new ExtItemTB { xtype = "tbseparator" };
        }

        ExtItemTB Item(ToolbarNode node)
        {
            // A node is enabled unless its mask is DontCare. A disabled node gets an empty script
            // but still a CallerMacrosFromToolBar call with its id and objCode.
            bool value = node.Mask != AccessMask.DontCare;
            string cid = string.Format("{0}codeseparator{1}", node.OriginalCode, node.GateCode);
            // Here ActionExecuteJS runs first and quotes and line breaks are stripped from its
            // output, so macro statements on separate lines are still split.
            string executeJS = !value ? "" : ActionExecuteJS(node.PluginNameWeb).Replace("'", "#kav#").Replace("\r", "").Replace("\n", "");
            string MLinkBtnClickExe = "CallerMacrosFromToolBar('" + executeJS + "','" + cid + "','" + objCode + "')";
            string iconURL = PicterURL(node.Image);

            string cTitle = node.Name;
            // Only option and radio buttons show their name as text; other buttons show just the
            // icon, with the name as tooltip.
            string cText  = (node.NodeStyle == UINodeStyle.OptionButton || node.NodeStyle == UINodeStyle.RadioButton) ? cTitle : "";

            return new ExtItemTB {
                id = cid,
                id_start = node.OriginalCode.ToLower(),
                iconCls = iconURL,
                enabled = value,
                execute_js = MLinkBtnClickExe,
                tooltip = cTitle,
                icon = iconURL,
                text = cText,
                accessmask = node.Access.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                xtype = "tbbutton"
            };
        }

        ExtItemTB ItemSubs( INode<INavigationItem> mItem ) {
            ExtItemTB item = Item( (ToolbarNode)mItem.Data );

            var value = item.enabled;
            // A disabled parent loses its action entirely.
            item.execute_js = !value ? "" : item.execute_js;
            // The split button itself is always enabled, so its drop-down stays reachable even
            // when the main action is not.
            item.enabled = true;
            item.xtype = "splitbutton";

            item.menu = new List<ExtSubItemTB>();

            // Children follow the same rule as the top level: a separator directly after another
            // separator is dropped.
            foreach( INode<INavigationItem> mtItem in mItem.DirectChildren.Nodes )
            {
                if ( mtItem.Previous == null ||
                     mtItem.Previous.Data.NodeStyle != UINodeStyle.Separator  ||
                     mtItem.Data.NodeStyle != UINodeStyle.Separator )
                {

                    ToolbarNode content = (ToolbarNode)mtItem.Data;

                    // Each child is built like a top-level button, with disabled taken from its
                    // own mask.
                    bool cValue = content.Mask != AccessMask.DontCare;
                    string cid = string.Format("{0}codeseparator{1}", content.OriginalCode, content.GateCode);
                    string executeJS = !cValue ? "" : ActionExecuteJS(content.PluginNameWeb).Replace("'", "#kav#").Replace("\r", "").Replace("\n", "");

                    string cMLinkBtnClickExe = "CallerMacrosFromToolBar('" + executeJS + "','" + cid + "','" + objCode + "')";
                    string cIconURL = PicterURL(content.Image);
                    string cText    = content.Name;

                    item.menu.Add(
                        new ExtSubItemTB
                        {
                            id = cid,
                            xtype = content.NodeStyle == UINodeStyle.Separator ? "tbseparator" : "",
                            text = cText,
                            icon = cIconURL,
                            accessmask = content.Access.ToString(),
                            execute_js = cMLinkBtnClickExe,
                            disabled = !cValue,
                        }
                    );
                }
            }
            return item;
        }
    }
}
