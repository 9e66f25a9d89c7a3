/*
 * Hosts two chart tabs for one hull, Custom and Stability, in a resizable dialog. The dialog is
 * owned by the Rhino main window for the active document, or by the main window when that lookup
 * gives null. Export requests go to whichever tab is selected, at a fixed 900×550 chart size.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Geometry;
using Rhino;
using Rhino.UI;

namespace FenreDex.GraphEditor
{
    public class GraphEditorDialog : Dialog
    {
        private readonly TabControl _tabs;
        private readonly CustomGraphTab _customTab;
        private readonly StabilityGraphTab _stabilityTab;
        private const int ChartWidth = 900;
        private const int ChartHeight = 550;

        public GraphEditorDialog(SFHull hull)
        {
            _tabs = new TabControl();
            // A null hull is rejected before any tab is built, since both tabs are built from it.
            if (hull == null)
                throw new ArgumentNullException(nameof(hull));

            Title = "Results Chart";
            ClientSize = new Size(1180, 650);
            Padding = new Padding(10);
            Resizable = true;
            Icon = SFPlugin.SFEtoIcon;

            Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

            this.UseRhinoStyle();

            _customTab = new CustomGraphTab(hull);
            _tabs.Pages.Add(new TabPage { Text = "Custom", Padding = new Padding(0), Content = _customTab });

            _stabilityTab = new StabilityGraphTab(hull);
            _tabs.Pages.Add(new TabPage { Text = "Stability", Padding = new Padding(0), Content = _stabilityTab });

            // The hidden button is set as both default and abort button, so the keyboard default
            // and cancel actions close the dialog without showing a button.
            var closeButton = new Button { Text = "Close", Visible = false };
            closeButton.Click += (s, e) => Close();
            DefaultButton = closeButton;
            AbortButton = closeButton;

            var layout = new DynamicLayout { Padding = 0, Spacing = new Size(0, 0) };
            layout.Add(_tabs, null, true);
            Content = layout;
        }

        /// <summary>
        /// Dispatches on the selected page's content type; with no selection, or a page holding
        /// neither tab type, nothing happens.
        /// </summary>
        private void ActiveTabSavePng()
        {
            if (_tabs.SelectedPage == null) return;

            if (_tabs.SelectedPage.Content is CustomGraphTab ct)
                ct.SavePng(ChartWidth, ChartHeight);
            else if (_tabs.SelectedPage.Content is StabilityGraphTab st)
                st.SavePng(ChartWidth, ChartHeight);
        }

        /// <summary>
        /// Same dispatch as ActiveTabSavePng; each tab saves its own chart as HTML.
        /// </summary>
        private void ActiveTabSaveHtml()
        {
            if (_tabs.SelectedPage == null) return;

            if (_tabs.SelectedPage.Content is CustomGraphTab ct)
                ct.SaveHtml();
            else if (_tabs.SelectedPage.Content is StabilityGraphTab st)
                st.SaveHtml();
        }
    }
}
