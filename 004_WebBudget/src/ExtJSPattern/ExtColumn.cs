/*
 * Holds the settings of one grid column in public fields, with no behavior. These cover size and
 * order, visibility and editing flags, data binding keys, display format, editor and combo data,
 * and conditional coloring.
 */
using System.Web;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Webservice.Lib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WebBudget;

namespace ExtJSPattern
{
    [System.Serializable]
    public class ExtColumn
    {
        /// <summary>
        /// Width and order are integers, but maxLength is kept as a string.
        /// </summary>
        public int width;
        public int order;
        public bool allowEmpty;
        public bool autoFill;
        public bool editable;
        public bool locked;
        public bool menuDisabled;
        public bool hidden;
        public bool hideable;
        public bool sortable;
        public string alias;
        public string align;
        public string aspType;
        public string cDictMethod;
        public string cLostFocus;
        public string dataIndex;
        public string editableValue;
        public string fieldData;
        public string fieldKey;
        public string format;
        public string id;
        public string imgData;
        public string header;
        public string maxLength;
        public string type;
        public string xtype;
        public string multiline;
        public string tooltip;
        public string calctooltip;
        /// <summary>
        /// editor, cmbxData and crenderer are typed as object, so they can hold any value or
        /// structure.
        /// </summary>
        public object editor;
        public object cmbxData;
        public object crenderer;
        
        public string colorCondition;
        public string colorValue;
        public string colorColumns;
        public string inputMask;
        /// <summary>
        /// colorOn is a flag kept alongside the three color strings above it.
        /// </summary>
        public bool colorOn;
    }
}
