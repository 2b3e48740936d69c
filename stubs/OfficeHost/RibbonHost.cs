// Stand-in for Office's ribbon (the Fluent UI runtime): reads the add-in's ribbon XML (GetCustomUI), shows its
// tabs, groups and controls (button, toggleButton, checkBox, splitButton, menu, dropDown, box, labelControl,
// separator) and its context menu as WinForms controls, calls the add-in's callbacks by the names in the XML
// with an IRibbonControl (id, tag, the active window as Context), and implements the IRibbonUI handed to
// onLoad: Invalidate / InvalidateControl ask the get… callbacks again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OfficeHost
{
    public sealed class RibbonItem : IRibbonControl
    {
        internal RibbonItem(RibbonHost host, XElement element)
        {
            Host = host;
            Element = element;
        }

        internal RibbonHost Host { get; }
        public XElement Element { get; }
        public string Kind => Element.Name.LocalName;
        public string Id => (string)Element.Attribute("id") ?? (string)Element.Attribute("idMso") ?? (string)Element.Attribute("idQ");
        public string Tag => (string)Element.Attribute("tag");
        public object Context => Host.Context();
        /// <summary>The WinForms control or menu item showing this ribbon control.</summary>
        public Component View { get; internal set; }
        internal Action Refresh { get; set; }
        internal bool InMenu { get; set; }
    }

    public sealed class RibbonHost : IRibbonUI
    {
        private readonly object _ribbon;
        private readonly XElement _ui;
        private readonly Control _owner;
        private readonly ToolTip _tips = new ToolTip();
        private readonly List<RibbonItem> _all = new List<RibbonItem>();
        private bool _refreshPosted;

        public RibbonHost(object ribbon, string xml, Func<object> context, Control owner)
        {
            _ribbon = ribbon;
            _ui = XElement.Parse(xml);
            Context = context;
            _owner = owner;
        }

        public Func<object> Context { get; }
        public List<string> Errors { get; } = new List<string>();
        public Dictionary<string, RibbonItem> Items { get; } = new Dictionary<string, RibbonItem>();
        public TabControl Tabs { get; } = new TabControl { Dock = DockStyle.Top, Height = 160 };
        public ContextMenuStrip ContextMenu { get; } = new ContextMenuStrip();
        /// <summary>Raised after every callback the user's action triggers (the host redraws the document).</summary>
        public event EventHandler Called;

        private IEnumerable<XElement> Find(string part, string name) => _ui.Elements().Where(p => p.Name.LocalName == part)
            .SelectMany(p => p.Descendants()).Where(e => e.Name.LocalName == name);

        /// <summary>Builds the tabs and the context menus, calls onLoad with this IRibbonUI, then asks the get… callbacks.</summary>
        public void Load()
        {
            foreach (var tab in Find("ribbon", "tab"))
            {
                // A tab named by idMso gets a new page in this stub. Office instead puts the tab's
                // groups on the built-in tab with that id.
                var page = new TabPage { Name = (string)tab.Attribute("id") };
                var item = Add(tab, page);
                // Only the label is read for a tab here. Office also hides a tab whose visible or
                // getVisible gives false.
                item.Refresh = () => page.Text = Text(item, "label") ?? page.Name;
                var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                page.Controls.Add(flow);
                foreach (var group in tab.Elements().Where(e => e.Name.LocalName == "group"))
                {
                    var box = new GroupBox { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Name = (string)group.Attribute("id") };
                    var g = Add(group, box);
                    g.Refresh = () => { box.Text = Text(g, "label"); box.Visible = Flag(g, "visible", true); };
                    var inner = new FlowLayoutPanel { AutoSize = true, Location = new Point(3, 16), WrapContents = false };
                    box.Controls.Add(inner);
                    Children(group, inner);
                    flow.Controls.Add(box);
                }
                Tabs.TabPages.Add(page);
            }
            var shown = new List<RibbonItem>();
            // Every contextMenu's items go into one menu in this stub, whatever its idMso. Office
            // adds them to the built-in context menu that the idMso names.
            foreach (var menu in Find("contextMenus", "contextMenu"))
                foreach (var e in menu.Elements())
                    MenuItem(e, ContextMenu.Items, shown);
            ContextMenu.Opening += (s, a) => Refresh(shown);
            string onLoad = (string)_ui.Attribute("onLoad");
            if (onLoad != null)
                Call(onLoad, this);
            RefreshAll();
        }

        private RibbonItem Add(XElement e, Component view)
        {
            var item = new RibbonItem(this, e) { View = view };
            _all.Add(item);
            if (item.Id != null)
                Items[item.Id] = item;
            return item;
        }

        private void Children(XElement parent, Control into)
        {
            foreach (var e in parent.Elements())
                if (Build(e) is Control c)
                    into.Controls.Add(c);
        }

        private Control Build(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "button":
                case "toggleButton":
                case "checkBox":
                    bool toggle = e.Name.LocalName != "button";
                    var button = toggle ? (ButtonBase)new CheckBox { Appearance = e.Name.LocalName == "toggleButton" ? Appearance.Button : Appearance.Normal, AutoCheck = false }
                        : new Button();
                    button.AutoSize = true;
                    var b = Add(e, button);
                    button.Click += (s, a) => Press(b.Id);
                    b.Refresh = () =>
                    {
                        Common(b, button);
                        if (button is CheckBox cb) cb.Checked = Flag(b, "pressed", false);
                    };
                    return button;
                case "splitButton":
                case "menu":
                    var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                    var m = Add(e, panel);
                    var strip = new ContextMenuStrip();
                    var inner = e.Name.LocalName == "splitButton" ? e.Elements().FirstOrDefault(x => x.Name.LocalName != "menu") : null;
                    if (inner != null) panel.Controls.Add(Build(inner));
                    var items = new List<RibbonItem>();
                    foreach (var x in (inner == null ? e : e.Elements().First(y => y.Name.LocalName == "menu")).Elements())
                        MenuItem(x, strip.Items, items);
                    strip.Opening += (s, a) => Refresh(items);
                    var arrow = new Button { AutoSize = true, Name = m.Id + "_arrow" };
                    arrow.Click += (s, a) => strip.Show(arrow, new Point(0, arrow.Height));
                    panel.Controls.Add(arrow);
                    m.Refresh = () =>
                    {
                        panel.Visible = Flag(m, "visible", true);
                        panel.Enabled = Flag(m, "enabled", true);
                        arrow.Text = (inner == null ? Text(m, "label") + " " : "") + "▾";
                        arrow.Image = Image(m);
                    };
                    return panel;
                case "dropDown":
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
                    var d = Add(e, combo);
                    var ids = new List<string>();
                    bool filling = false;
                    combo.SelectedIndexChanged += (s, a) =>
                    {
                        if (!filling && combo.SelectedIndex >= 0)
                            Act(d, d, ids[combo.SelectedIndex], combo.SelectedIndex);
                    };
                    d.Refresh = () =>
                    {
                        Common(d, combo);
                        filling = true;
                        combo.Items.Clear();
                        ids.Clear();
                        var fixedItems = e.Elements().Where(x => x.Name.LocalName == "item").ToList();
                        // getItemImage and getItemScreentip are never asked here, though Office
                        // shows their answers in the drop-down list.
                        int n = e.Attribute("getItemCount") != null ? Convert.ToInt32(Call((string)e.Attribute("getItemCount"), d)) : fixedItems.Count;
                        for (int i = 0; i < n; i++)
                        {
                            ids.Add(e.Attribute("getItemID") != null ? (string)Call((string)e.Attribute("getItemID"), d, i) : (string)fixedItems[i].Attribute("id"));
                            combo.Items.Add(e.Attribute("getItemLabel") != null ? (string)Call((string)e.Attribute("getItemLabel"), d, i) : (string)fixedItems[i].Attribute("label"));
                        }
                        int selected = e.Attribute("getSelectedItemID") != null ? ids.IndexOf((string)Call((string)e.Attribute("getSelectedItemID"), d))
                            : e.Attribute("getSelectedItemIndex") != null ? Convert.ToInt32(Call((string)e.Attribute("getSelectedItemIndex"), d)) : -1;
                        combo.SelectedIndex = selected < n ? selected : -1;
                        filling = false;
                    };
                    return combo;
                case "box":
                    var flow = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty, FlowDirection = (string)e.Attribute("boxStyle") == "vertical" ? FlowDirection.TopDown : FlowDirection.LeftToRight };
                    var bx = Add(e, flow);
                    bx.Refresh = () => flow.Visible = Flag(bx, "visible", true);
                    Children(e, flow);
                    return flow;
                case "labelControl":
                    var label = new Label { AutoSize = true };
                    var l = Add(e, label);
                    l.Refresh = () => Common(l, label);
                    return label;
                case "separator":
                    return new Label { Width = 2, Height = 60, BorderStyle = BorderStyle.Fixed3D };
                // This stub drops other elements, such as gallery, editBox, comboBox, dynamicMenu
                // and buttonGroup, along with everything they contain. Office shows them.
                default:
                    return null;
            }
        }

        /// <summary>A menu's items ask their get… callbacks when the menu opens, as in Office.</summary>
        private void MenuItem(XElement e, ToolStripItemCollection into, List<RibbonItem> shown)
        {
            string kind = e.Name.LocalName;
            if (kind == "menuSeparator")
            {
                into.Add(new ToolStripSeparator());
                return;
            }
            // This stub leaves other item kinds, such as splitButton, gallery or dynamicMenu, out
            // of menus, unlike Office, which shows them there.
            if (kind != "button" && kind != "toggleButton" && kind != "checkBox" && kind != "menu")
                return;
            var mi = new ToolStripMenuItem();
            var it = Add(e, mi);
            it.InMenu = true;
            shown.Add(it);
            mi.Name = it.Id;
            if (kind == "menu")
            {
                var items = new List<RibbonItem>();
                foreach (var x in e.Elements()) MenuItem(x, mi.DropDownItems, items);
                mi.DropDownOpening += (s, a) => Refresh(items);
            }
            else
                mi.Click += (s, a) => Press(it.Id);
            it.Refresh = () =>
            {
                mi.Text = Text(it, "label");
                mi.Visible = Flag(it, "visible", true);
                mi.Enabled = Flag(it, "enabled", true);
                mi.Image = Image(it);
                mi.ToolTipText = Text(it, "screentip");
                if (kind != "button" && kind != "menu") mi.Checked = Flag(it, "pressed", false);
            };
            into.Add(mi);
        }

        private void Common(RibbonItem item, Control c)
        {
            c.Name = item.Id;
            c.Text = Text(item, "label");
            c.Visible = Flag(item, "visible", true);
            c.Enabled = Flag(item, "enabled", true);
            if (c is ButtonBase bb) { bb.Image = Image(item); bb.TextImageRelation = TextImageRelation.ImageAboveText; }
            // The tooltip here is the screentip or the label alone. Office also shows the supertip
            // under the screentip and honours showLabel, which this stub ignores.
            _tips.SetToolTip(c, Text(item, "screentip") ?? Text(item, "label"));
        }

        /// <summary>The attribute's value, or what its get… callback answers.</summary>
        private object Value(RibbonItem item, string name)
        {
            string getter = (string)item.Element.Attribute("get" + char.ToUpperInvariant(name[0]) + name.Substring(1));
            return getter != null ? Call(getter, item) : (string)item.Element.Attribute(name);
        }

        private string Text(RibbonItem item, string name) => Value(item, name)?.ToString();

        private bool Flag(RibbonItem item, string name, bool otherwise)
        {
            var v = Value(item, name);
            return v == null ? otherwise : v is bool b ? b : string.Equals(v.ToString(), "true", StringComparison.OrdinalIgnoreCase) || v.ToString() == "1";
        }

        private Image Image(RibbonItem item)
        {
            // Only getImage gives an image in this stub. imageMso, and image through loadImage,
            // are ignored, though Office shows both.
            var image = item.Element.Attribute("getImage") != null ? Call((string)item.Element.Attribute("getImage"), item) as Image : null;
            bool large = (string)item.Element.Attribute("size") == "large";
            return image == null ? null : new Bitmap(image, large ? 32 : 16, large ? 32 : 16);
        }

        /// <summary>Does what a click on the control does; returns what the onAction callback returned.</summary>
        public object Press(string id)
        {
            var item = Items[id];
            if (item.Kind == "button")
                return Act(item, item);
            bool pressed = !(item.View is CheckBox cb ? cb.Checked : ((ToolStripMenuItem)item.View).Checked);
            if (item.View is CheckBox c) c.Checked = pressed; else ((ToolStripMenuItem)item.View).Checked = pressed;
            return Act(item, item, pressed);
        }

        private object Act(RibbonItem item, params object[] args)
        {
            string onAction = (string)item.Element.Attribute("onAction");
            var result = onAction == null ? null : Call(onAction, args);
            Called?.Invoke(this, EventArgs.Empty);
            return result;
        }

        /// <summary>Calls the add-in's public method of that name, as Office does through IDispatch.</summary>
        public object Call(string name, params object[] args)
        {
            var method = _ribbon.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                Error($"The callback {name} with {args.Length} arguments was not found.");
                return null;
            }
            try
            {
                var result = method.Invoke(_ribbon, args);
                if (result is Task task)
                    task.ContinueWith(t => Error(name + ": " + t.Exception.GetBaseException()), System.Threading.CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Error(name + ": " + ex.InnerException);
                return null;
            }
        }

        internal void Error(string text)
        {
            lock (Errors) Errors.Add(text);
            Console.Error.WriteLine("[OfficeHost] " + text);
        }

        private void RefreshAll() => Refresh(_all.Where(i => !i.InMenu).ToList());

        private static void Refresh(List<RibbonItem> items)
        {
            foreach (var item in items)
                item.Refresh?.Invoke();
        }

        private void Post(Action refresh)
        {
            if (_owner.IsHandleCreated)
                _owner.BeginInvoke(refresh);
            else
                refresh();
        }

        public void Invalidate()
        {
            if (_refreshPosted)
                return;
            _refreshPosted = true;
            Post(() => { _refreshPosted = false; RefreshAll(); Called?.Invoke(this, EventArgs.Empty); });
        }

        public void InvalidateControl(string ControlID)
        {
            if (Items.TryGetValue(ControlID, out var item) && item.Refresh != null)
                Post(item.Refresh);
        }
    }
}
