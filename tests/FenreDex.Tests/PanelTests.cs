/*
 * Tests for panel start-up, plugin loading, the command, the settings and terms dialogs, and
 * shutdown. WithAppData points XDG_CONFIG_HOME at a fresh temp folder, so settings.json and the
 * terms acceptance file are written there and deleted afterwards. Modal dialogs are driven through
 * Dialog.ModalHook, and message boxes are answered and recorded through Host.AnswerMessages.
 */
using Eto.Forms;
using FenreDex.PanelUI;
using FenreDex.Telemetry;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;

namespace FenreDex.Tests;

public class PanelTests
{
    // Points the user's application-data folder (settings.json, terms acceptance) at a fresh temp folder.
    private static void WithAppData(Action<string> body)
    {
        // The previous value may be null, and restoring null removes the variable again.
        var old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        var dir = Path.Combine(Path.GetTempPath(), "sf-appdata-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir); // ApplicationData is "" while the folder does not exist
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        // The body receives the subfolder where the settings and terms files are expected to
        // appear.
        try { body(Path.Combine(dir, "Swordfish", "rhino")); }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            // The temp folder is removed recursively, together with any files the test wrote.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void PanelOpensWithUnitsBannerHullBlockVersionAndNoAds()
    {
        // A Meters document is expected to show the units banner with a warning, since mm is
        // expected.
        var panel = Host.Start(UnitSystem.Meters);
        Assert.Equal("WARNING Units: Meters (expected: mm)", SFPanel._unitsLabel.Text);
        Assert.True(panel.unitsPanel.Visible);

        // Rhino runs OnLoad before it creates the panel: it stops at the version check, after reading the version.
        Assert.Equal(LoadReturnCode.ErrorShowDialog, PlugIn.HostLoad(SFPlugin.Instance, out var message));
        Assert.Contains("no longer valid", message);

        panel = Host.Start();
        Assert.False(panel.unitsPanel.Visible);
        Assert.Contains(panel.Children, c => c is GroupBox g && g.Text == "My Hull");
        // The version label must read the app name followed by three dot-separated numbers.
        Assert.Matches(@"^Swordfish \d+\.\d+\.\d+$", panel.Find<Label>(l => l.Text.StartsWith("Swordfish ")).Text);
        Assert.Contains(panel._advPanel, panel.Children);
        // The advertising panel is present but holds no items.
        Assert.Empty(panel._advPanel.Items);

        // _unitsLabel is static, so a panel created with no active document updates the same
        // label.
        RhinoDoc.ActiveDoc = null;
        new SFPanel();
        Assert.Equal("No active document", SFPanel._unitsLabel.Text);
    }

    [Fact]
    public void SwordfishCommandShowsTheCompatibilityMessage()
    {
        Host.Start();
        var texts = Host.AnswerMessages();
        Assert.Equal(Result.Success, Rhino.Commands.Command.HostRun("Swordfish", RhinoDoc.ActiveDoc));
        // The command succeeds and shows exactly one message, the compatibility notice.
        Assert.StartsWith("Swordfish requires Rhino to run on the .NET Core runtime.", Assert.Single(texts));
    }

    [Fact]
    public void SettingsSaveCancelAndSaveAsDefault() => WithAppData(folder =>
    {
        var panel = Host.Start();
        SettingsDialog dialog = null;
        // Every control is set and then saved, so each setting can be checked against its stored
        // value.
        Dialog.ModalHook = w =>
        {
            dialog = (SettingsDialog)w;
            dialog.WaterDensity.Value = 1000;
            dialog.DecimalPlaces.Value = 2;
            // Quality index 3 is expected to give a section count of 400.
            dialog.SectionQuality.SelectedIndex = 3;
            dialog.VolumeTol.Value = 0.05;
            dialog.DistanceTol.Value = 0.02;
            dialog.BalanceMaxStepper.Value = 50;
            dialog.StabilityMaxStepper.Value = 500;
            dialog.length.SelectedKey = "mm";
            dialog.mass.SelectedKey = "t";
            dialog.moment.SelectedKey = "t*m";
            dialog.Click("Check all");                               // Hydrostatic column: every property
            dialog.Find<GridView>(_ => true).EditCell(0, 2, false); // Balance: drop the first property (Vol)
            dialog.Click("Save");
        };
        panel.Click("Settings");
        var s = SFPlugin.MySettings;
        Assert.Equal((1000.0, 2, 3, 400, 0.05, 0.02, 50, 500), (s.WaterDensity, s.DecimalPlaces, s.SectionQualityIndex, s.SectionQualityNumber, s.VolumeTolerance, s.DistanceTolerance, s.BalanceMaxI, s.StabilityMaxI));
        // Area is not set in the dialog, yet it is expected to come out as m2.
        Assert.Equal(("mm", "m2", "t", "t*m"), (s.Length, s.Area, s.Mass, s.Moment));
        Assert.Equal(s.DataOutput.Default, s.DataOutput.Hydrostatic);
        Assert.DoesNotContain("Vol", s.DataOutput.Balance);
        Assert.Contains("Displ", s.DataOutput.Balance);
        // After Save, the dialog is expected to be hidden and the plugin's dialog-open flag
        // cleared.
        Assert.False(dialog.Visible);
        Assert.False(SFPlugin.Instance.IsDialogSettingsOpen);

        // Cancel discards the 900 typed into the dialog; the saved 1000 stays.
        Dialog.ModalHook = w => { ((SettingsDialog)w).WaterDensity.Value = 900; w.Click("Cancel"); };
        panel.Click("Settings");
        Assert.Equal(1000, SFPlugin.MySettings.WaterDensity);

        var texts = Host.AnswerMessages();
        // Save as Default shows one message and writes settings.json into the redirected folder.
        Dialog.ModalHook = w => { ((SettingsDialog)w).WaterDensity.Value = 1100; w.Click("Save as Default"); };
        panel.Click("Settings");
        Assert.Equal(new[] { "Settings saved as default" }, texts);
        Assert.True(File.Exists(Path.Combine(folder, "settings.json")));
        Assert.True(SFPlugin.TryLoadSettings("Swordfish", "rhino", out var loaded));
        Assert.Equal((1100.0, 2, "mm", "t"), (loaded.WaterDensity, loaded.DecimalPlaces, loaded.Length, loaded.Mass));
        Assert.Contains("Trim", loaded.DataOutput.Hydrostatic); // not a default hydrostatic output: checked by "Check all"

        // Corrupt JSON makes loading fail, and the settings in memory keep 1100.
        File.WriteAllText(Path.Combine(folder, "settings.json"), "{ broken");
        Assert.False(SFPlugin.TryLoadSettings("Swordfish", "rhino", out loaded));
        Assert.Equal(1100, SFPlugin.MySettings.WaterDensity);
    });

    [Fact]
    public void TermsAcceptedOnceDeclinedOrShownFromThePanel() => WithAppData(folder =>
    {
        var panel = Host.Start();
        var shown = new List<Window>();
        // On first load, Accept writes the acceptance file. The second call finds the file and
        // shows no dialog, so only one window is recorded.
        Dialog.ModalHook = w => { shown.Add(w); w.Click("Accept"); };
        Assert.True(TermsDialog.EnsureAcceptedOnLoad());
        Assert.True(File.Exists(Path.Combine(folder, "terms_accepted.json")));
        Assert.True(TermsDialog.EnsureAcceptedOnLoad());
        Assert.Single(shown);

        File.Delete(Path.Combine(folder, "terms_accepted.json"));
        // After the file is deleted, Decline returns false and writes nothing.
        Dialog.ModalHook = w => { shown.Add(w); w.Click("Decline"); };
        Assert.False(TermsDialog.EnsureAcceptedOnLoad());
        Assert.False(File.Exists(Path.Combine(folder, "terms_accepted.json")));

        Dialog.ModalHook = w => { shown.Add(w); w.Click("Close"); };
        // The panel's terms button opens a read-only view: no Accept button, hidden after Close.
        // In Eto captions, && shows a single ampersand.
        panel.Click("Terms && Conditions");
        var terms = shown[^1];
        Assert.Contains("Terms && Conditions", terms.Title);
        Assert.Contains("Terms and Conditions", terms.Find<TextArea>(_ => true).Text);
        Assert.DoesNotContain(terms.Children, c => c is Button b && b.Text == "Accept");
        Assert.False(terms.Visible);
    });

    [Fact]
    public void ShutdownEndsTheSessionAndDisablesTheConduits()
    {
        Host.Start();
        UsageLogManager.Initialize(); // as OnLoad does behind the version check
        // All seven display conduits are enabled first so the test can see shutdown turn each one
        // off.
        var conduits = new Rhino.Display.DisplayConduit[] { SFPlugin._HullDisplay, SFPlugin._LoadCaseConduit, SFPlugin._HydroConduit, SFPlugin._BalanceConduit, SFPlugin._StabilityConduit, SFPlugin._StabilityGridConduit, SFPlugin._WpConduit };
        foreach (var c in conduits) c.Enabled = true;
        // Shutdown is expected to close the usage session, disable every listed conduit and
        // dispose DispSections.
        SFPlugin.Instance.HostShutdown();
        Assert.False(UsageLogManager.SessionOpen);
        Assert.All(conduits, c => Assert.False(c.Enabled));
        Assert.True(SFPlugin.DispSections.IsDisposed);
    }
}
