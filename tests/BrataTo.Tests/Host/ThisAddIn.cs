using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using WordApi = Microsoft.Office.Interop.Word;

namespace BrataTo.Tests.Host
{
    /// <summary>A ThisAddIn shaped as VSTO generates it, with a small XML ribbon: tests the host's ribbon wiring.</summary>
    public sealed class ThisAddIn : AddInBase
    {
        private readonly Microsoft.Office.Tools.Word.ApplicationFactory _factory;
        internal WordApi.Application Application;
        internal CustomTaskPaneCollection CustomTaskPanes;
        internal Ribbon RibbonObject;

        public ThisAddIn(Microsoft.Office.Tools.Word.ApplicationFactory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            _factory = factory;
        }

        protected override void Initialize()
        {
            Application = GetHostItem<WordApi.Application>(typeof(WordApi.Application), "Application");
            CustomTaskPanes = _factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        protected override void FinishInitialization() => OnStartup();

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject() => RibbonObject = new Ribbon(this);

        public sealed class Ribbon : IRibbonExtensibility
        {
            private readonly ThisAddIn _addIn;
            private IRibbonUI _ui;
            private CustomTaskPane _pane;
            public readonly List<string> Actions = new List<string>();
            public string Selected = "b";

            public Ribbon(ThisAddIn addIn) { _addIn = addIn; }

            public string GetCustomUI(string ribbonId) => @"<customUI xmlns='http://schemas.microsoft.com/office/2009/07/customui' onLoad='Load'>
  <ribbon><tabs><tab id='tab' getLabel='TabLabel'><group id='grp' label='Group'>
    <toggleButton id='open' getLabel='OpenLabel' getPressed='IsOpen' onAction='Open' />
    <button id='mark' label='Mark' getEnabled='CanMark' onAction='Fail' />
    <dropDown id='dd' getItemCount='Count' getItemLabel='ItemLabel' getItemID='ItemId' getSelectedItemID='SelectedId' onAction='Choose' />
    <splitButton id='spb'><button id='main' label='Main' onAction='Record' />
      <menu id='mnu'><button id='opt1' tag='1' label='One' onAction='Record' /></menu></splitButton>
  </group></tab></tabs></ribbon>
  <contextMenus><contextMenu idMso='ContextMenuText'><button id='ctx' label='Context' getVisible='IsOpen' onAction='Record' /></contextMenu></contextMenus>
</customUI>";

            public void Load(IRibbonUI ui) => _ui = ui;
            public string TabLabel(IRibbonControl c) => "Test";
            public string OpenLabel(IRibbonControl c) => _pane?.Visible == true ? "Close" : "Open";
            public bool IsOpen(IRibbonControl c) => _pane?.Visible == true;

            public void Open(IRibbonControl c, bool pressed)
            {
                Actions.Add("open " + pressed + " " + (c.Context == _addIn.Application.ActiveWindow));
                if (_pane == null)
                    _pane = _addIn.CustomTaskPanes.Add(new UserControl(), "Pane");
                _pane.Visible = pressed;
                _ui.Invalidate();
            }

            public bool CanMark(IRibbonControl c)
            {
                var selection = _addIn.Application.ActiveWindow.Selection;
                return selection.End > selection.Start;
            }

            public void Fail(IRibbonControl c) => throw new InvalidOperationException("marking failed");
            public int Count(IRibbonControl c) => 2;
            public string ItemLabel(IRibbonControl c, int i) => "Item " + i;
            public string ItemId(IRibbonControl c, int i) => i == 0 ? "a" : "b";
            public string SelectedId(IRibbonControl c) => Selected;
            public void Choose(IRibbonControl c, string id, int index) => Actions.Add("choose " + id + " " + index);
            public void Record(IRibbonControl c) => Actions.Add(c.Id + " " + c.Tag);
        }
    }
}
