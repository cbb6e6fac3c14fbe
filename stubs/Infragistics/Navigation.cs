// Stand-in for Infragistics UltraWebToolbar, UltraWebNavigator (UltraWebTree, UltraWebMenu) and
// UltraWebTab (no registry serves them): plain server controls. The toolbar renders its items
// (buttons post back and raise ButtonClicked; custom items render their control), the tree its
// nodes as nested lists, the menu its items as nested lists, the tab its tabs' texts and panes.
// Only the members that WebBudget's files call.
namespace Infragistics.WebUI.UltraWebToolbar
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public delegate void ButtonClickedEventHandler(object sender, ButtonEvent be);

    public class ButtonEvent : EventArgs
    {
        public ButtonEvent(TBarButton button) { Button = button; }
        public TBarButton Button { get; }
    }

    public abstract class ToolbarItem
    {
        public string Key { get; set; }
        public Unit Width { get; set; }
        internal abstract void Render(UltraWebToolbar toolbar, HtmlTextWriter writer);
    }

    public class TBarButton : ToolbarItem
    {
        public TBarButton() { }
        public TBarButton(string text) { Text = text; }
        public string Text { get; set; }

        /// <summary>
        /// Each button renders as a submit input showing its text, with none of the images or
        /// styling that the library's toolbar buttons can carry.
        /// </summary>
        internal override void Render(UltraWebToolbar toolbar, HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text ?? Key ?? string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                toolbar.Page.ClientScript.GetPostBackEventReference(toolbar, Key ?? Text ?? string.Empty) + "; return false;");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public class TBSeparator : ToolbarItem
    {
        internal override void Render(UltraWebToolbar toolbar, HtmlTextWriter writer) => writer.Write(" | ");
    }

    // An item that holds a control; its control is a child of the toolbar.
    public class TBCustom : ToolbarItem
    {
        internal TBCustom(Control control) { Control = control; }
        public Control Control { get; }
        internal override void Render(UltraWebToolbar toolbar, HtmlTextWriter writer) => Control.RenderControl(writer);
    }

    public class ToolbarItemsCollection : IEnumerable
    {
        private readonly UltraWebToolbar toolbar;
        private readonly List<ToolbarItem> list = new List<ToolbarItem>();

        internal ToolbarItemsCollection(UltraWebToolbar toolbar) { this.toolbar = toolbar; }

        public int Count => list.Count;
        public ToolbarItem this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public void Add(ToolbarItem item) => list.Add(item);

        public void Add(Control control)
        {
            toolbar.Controls.Add(control);
            list.Add(new TBCustom(control));
        }

        public void AddSeparator() => list.Add(new TBSeparator());

        public void Clear()
        {
            list.Clear();
            toolbar.Controls.Clear();
        }

        public ToolbarItem FromKey(string key) => list.Find(i => i.Key == key);
    }

    public class UltraWebToolbar : WebControl, IPostBackEventHandler, INamingContainer
    {
        public UltraWebToolbar() : base(HtmlTextWriterTag.Div)
        {
            Items = new ToolbarItemsCollection(this);
        }

        public ToolbarItemsCollection Items { get; }
        public event ButtonClickedEventHandler ButtonClicked;

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (ToolbarItem item in Items)
                item.Render(this, writer);
        }

        // The posted argument is the key (or text) of the clicked button.
        public void RaisePostBackEvent(string eventArgument)
        {
            foreach (ToolbarItem item in Items)
                if (item is TBarButton b && (b.Key ?? b.Text) == eventArgument)
                {
                    ButtonClicked?.Invoke(this, new ButtonEvent(b));
                    return;
                }
        }
    }
}

namespace Infragistics.WebUI.UltraWebNavigator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class Node
    {
        public Node() { Nodes = new Nodes(); }
        public string Text { get; set; }
        public object Tag { get; set; }
        public Nodes Nodes { get; }
    }

    public class Nodes : IEnumerable
    {
        private readonly List<Node> list = new List<Node>();
        public int Count => list.Count;
        public Node this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
        public Node Add(Node node)
        {
            list.Add(node);
            return node;
        }
        public void Clear() => list.Clear();

        // Nested lists; node text is markup (callers put <img> into it).
        internal void Render(HtmlTextWriter writer)
        {
            if (list.Count == 0)
                return;
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (Node n in list)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.Write(n.Text);
                n.Nodes.Render(writer);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    public class UltraWebTree : WebControl
    {
        /// <summary>
        /// Renders the nodes as static nested lists, with no client-side expand, collapse or
        /// selection as in the library's UltraWebTree.
        /// </summary>
        public UltraWebTree() : base(HtmlTextWriterTag.Div) { }
        public Nodes Nodes { get; } = new Nodes();
        protected override void RenderContents(HtmlTextWriter writer) => Nodes.Render(writer);
    }

    public enum WebMenuTarget { PopupMenu, HorizontalMenu, VerticalMenu }
    public enum ExpandEffectType { NotSet, SlideDown }
    public enum TextAlignment { NotSet, Left, Center, Right }

    public class ExpandEffects
    {
        public int Delay { get; set; }
        public int RemovalDelay { get; set; }
        public int Duration { get; set; }
        public ExpandEffectType Type { get; set; }
    }

    public class BorderDetails
    {
        public System.Drawing.Color ColorTop { get; set; }
        public System.Drawing.Color ColorBottom { get; set; }
        public System.Drawing.Color ColorLeft { get; set; }
        public System.Drawing.Color ColorRight { get; set; }
        public Unit WidthTop { get; set; }
        public Unit WidthBottom { get; set; }
        public Unit WidthLeft { get; set; }
        public Unit WidthRight { get; set; }
    }

    public class ItemStyle : Style
    {
        public BorderDetails BorderDetails { get; } = new BorderDetails();
    }

    public class Item
    {
        public string Text { get; set; }
        public string TargetUrl { get; set; }
        public ItemStyle Style { get; } = new ItemStyle();
        public ItemsCollection Items { get; } = new ItemsCollection();
    }

    public class ItemsCollection : IEnumerable
    {
        private readonly List<Item> list = new List<Item>();
        public int Count => list.Count;
        public Item this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public Item Add(string text)
        {
            var item = new Item { Text = text };
            list.Add(item);
            return item;
        }

        internal void Render(HtmlTextWriter writer)
        {
            if (list.Count == 0)
                return;
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (Item i in list)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (!string.IsNullOrEmpty(i.TargetUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, i.TargetUrl);
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                writer.WriteEncodedText(i.Text ?? string.Empty);
                if (!string.IsNullOrEmpty(i.TargetUrl))
                    writer.RenderEndTag();
                i.Items.Render(writer);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    public class UltraWebMenu : WebControl
    {
        /// <summary>
        /// Renders items as static nested lists, so the library's popup and drop-down menu
        /// behaviour is absent. The style, expand-effect, padding and spacing settings kept here
        /// are not applied.
        /// </summary>
        public UltraWebMenu() : base(HtmlTextWriterTag.Div) { }
        public ItemsCollection Items { get; } = new ItemsCollection();
        public WebMenuTarget WebMenuTarget { get; set; }
        public ExpandEffects ExpandEffects { get; } = new ExpandEffects();
        public TextAlignment TopAligment { get; set; }
        public bool BorderCollapse { get; set; }
        public string ImageDirectory { get; set; }
        public string TopLevelItemImageUrl { get; set; }
        public string JavaScriptFilename { get; set; }
        public string JavaScriptFileNameCommon { get; set; }
        public int ItemPaddingSubMenus { get; set; }
        public int ItemPaddingTop { get; set; }
        public int ItemSpacingSubMenus { get; set; }
        public int ItemSpacingTop { get; set; }
        public Infragistics.WebUI.UltraWebGrid.UltraGridStyle ItemStyle { get; } = new Infragistics.WebUI.UltraWebGrid.UltraGridStyle();
        public Style HoverItemStyle { get; } = new Style();
        public Style IslandStyle { get; } = new Style();
        protected override void RenderContents(HtmlTextWriter writer) => Items.Render(writer);
    }
}

namespace Infragistics.WebUI.UltraWebTab
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class ContentPane
    {
        internal ContentPane(Control owner) { Owner = owner; }
        internal Control Owner { get; }
        public ControlCollection Controls => Owner.Controls;
    }

    // A tab's pane is a child control of the tab control, so its controls live in the page.
    public class Tab
    {
        public Tab() { }
        public Tab(string text) { Text = text; }
        public string Text { get; set; }
        public Style Style { get; } = new Style();
        public ContentPane ContentPane { get; internal set; }
    }

    // An IList, so the page parser can add the tabs that the markup declares.
    public class TabsCollection : IList
    {
        private readonly UltraWebTab owner;
        private readonly List<Tab> list = new List<Tab>();

        internal TabsCollection(UltraWebTab owner) { this.owner = owner; }

        public int Count => list.Count;
        public Tab this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
        public Tab GetTab(int index) => list[index];

        public void Add(Tab tab)
        {
            var pane = new Panel { ID = "pane" + list.Count };
            owner.Controls.Add(pane);
            tab.ContentPane = new ContentPane(pane);
            list.Add(tab);
        }

        int IList.Add(object value) { Add((Tab)value); return list.Count - 1; }
        object IList.this[int index] { get => list[index]; set => throw new System.NotSupportedException(); }
        bool IList.Contains(object value) => list.Contains(value as Tab);
        int IList.IndexOf(object value) => list.IndexOf(value as Tab);
        void IList.Insert(int index, object value) => throw new System.NotSupportedException();
        void IList.Remove(object value) => throw new System.NotSupportedException();
        void IList.RemoveAt(int index) => throw new System.NotSupportedException();
        void IList.Clear() => throw new System.NotSupportedException();
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        void ICollection.CopyTo(System.Array array, int index) => ((ICollection)list).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => list;
    }

    [ParseChildren(true)]
    public class UltraWebTab : WebControl, INamingContainer
    {
        public UltraWebTab() : base(HtmlTextWriterTag.Div)
        {
            Tabs = new TabsCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TabsCollection Tabs { get; }
        public string ImageDirectory { get; set; }
        public string JavaScriptFileName { get; set; }
        public string JavaScriptFileNameCommon { get; set; }
        /// <summary>
        /// SelectedTabIndex is kept but never read, so every pane renders at once and no tab can be
        /// switched. The library shows only the selected tab's pane.
        /// </summary>
        public int SelectedTabIndex { get; set; }
        public Style DefaultTabStyle { get; } = new Style();

        // The tabs' texts, then every pane.
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            foreach (Tab t in Tabs)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(t.Text ?? string.Empty);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            foreach (Tab t in Tabs)
                ((Control)t.ContentPane.Owner).RenderControl(writer);
        }
    }
}
