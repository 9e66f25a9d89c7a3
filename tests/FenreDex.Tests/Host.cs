using Eto.Forms;
using FenreDex;
using FenreDex.PanelUI;
using Rhino;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FenreDex.Tests;

// Plays Rhino and the user: tests begin behind the version check, as Rhino would have gone on.
public static class Host
{
    public static SFPanel Start(UnitSystem units = UnitSystem.Millimeters)
    {
        Dialog.ModalHook = null;
        MessageBox.Hook = null;
        FileDialog.Hook = null;
        Rhino.Input.Custom.GetPoint.Queue.Clear();
        RhinoDoc.ActiveDoc = new RhinoDoc { ModelUnitSystem = units };
        SFPlugin.HydroModal = null;
        SFPlugin.BalStabModal = null;
        SFPlugin.DesignGridModal = null;
        SFPlugin.DesignHullModal = null;
        new SFPlugin();
        return new SFPanel();
    }

    public static T Find<T>(this Control root, Func<T, bool> match) where T : Control =>
        root.Children.OfType<T>().First(match);

    public static Button Button(this Control root, string text) => root.Find<Button>(b => b.Text == text);

    public static void Click(this Control root, string text) => root.Button(text).PerformClick();

    // Answers every message box with the given result and records its text.
    public static List<string> AnswerMessages(DialogResult answer = DialogResult.Ok)
    {
        var texts = new List<string>();
        MessageBox.Hook = (text, caption, buttons) => { texts.Add(text); return answer; };
        return texts;
    }
}
