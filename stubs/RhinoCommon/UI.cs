// Stand-in for Rhino (RhinoCommon): namespace Rhino.UI (its Eto-flavoured members). Written from the
// callers in src/ and the host's needs (tests, example), not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino.PlugIns;

namespace Rhino.UI
{
    public enum PanelType { PerDoc = 0, System = 1 }

    public static class Panels
    {
        /// <summary>Host-side: the panel types registered, in order.</summary>
        public static List<Type> RegisteredPanels { get; } = new List<Type>();

        public static void RegisterPanel(PlugIn plugin, Type type, string caption, System.Drawing.Icon icon, PanelType panelType)
        {
            if (type != null && !RegisteredPanels.Contains(type)) RegisteredPanels.Add(type);
        }
    }

    public static class RhinoEtoApp
    {
        static Window s_main;

        /// <summary>Rhino's main window: a plain Form, made on first use (the host may set another, or null).</summary>
        public static Window MainWindow
        {
            get => s_main ??= new Form();
            set => s_main = value;
        }

        public static Window MainWindowForDocument(RhinoDoc doc) => MainWindow;
    }

    public static class EtoExtensions
    {
        public static void UseRhinoStyle(this Window window) { }

        /// <summary>A modal show: answered by Eto.Forms.Dialog.ModalHook like any modal dialog.</summary>
        public static void ShowSemiModal(this Dialog dialog, RhinoDoc doc, Window owner) => dialog.ShowModal(owner);
        public static T ShowSemiModal<T>(this Dialog<T> dialog, RhinoDoc doc, Window owner) => dialog.ShowModal(owner);

        public static Eto.Drawing.Color ToEto(this System.Drawing.Color color)
            => Eto.Drawing.Color.FromArgb(color.R, color.G, color.B, color.A);

        public static System.Drawing.Color ToSystemDrawing(this Eto.Drawing.Color color)
            => System.Drawing.Color.FromArgb(color.Ab, color.Rb, color.Gb, color.Bb);
    }
}
