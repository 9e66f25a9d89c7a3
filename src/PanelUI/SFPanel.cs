/*
 * An Eto panel that gathers the plugin's entry points: a units banner, a hull block, four buttons
 * that open or re-show the hull design, design grid, hydrostatic and balance/stability windows, a
 * settings and terms footer, and a rotating ad strip. Those windows are held in static fields on
 * SFPlugin, so they are created once and reused across clicks. The constructor builds the layout
 * first and then subscribes to the plugin's ad-cache event and to Rhino document events; Dispose
 * removes those subscriptions. The units banner is re-evaluated when a document is created or
 * opened, and when its properties change with different model units.
 */
using Rhino;
using Rhino.UI;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Eto.Forms;
using Eto.Drawing;
using System.Reflection;
using Rhino.Geometry;
using static Rhino.UI.EtoExtensions;
using Rhino.Commands;
using FenreDex.Adv;
using FenreDex.Design;
using FenreDex.Utils;
using FenreDex.Telemetry;
using Newtonsoft.Json;

namespace FenreDex.PanelUI
{
  /// <summary>
  /// The fixed Guid gives the panel a stable identity, which PanelId reads back through
  /// typeof(SFPanel).GUID.
  /// </summary>
  [Guid("E1B73639-67E1-42A8-9C44-E461B3CD8FD2")]
  public class SFPanel : Panel
  {
    private bool _isForeground;
    public HullBlock HomeHullBlock { get; set; }
    public SettingsDialog SettingsDialog { get; set; }
    public AdvRotatorPanel _advPanel;
    /// <summary>
    /// Static, so every SFPanel instance shares this one label and each instance's CheckUnits
    /// writes to it.
    /// </summary>
    public static Label _unitsLabel = new Label { Text = "", TextColor = Colors.Gray };
    public Panel unitsPanel = new Panel
    {
      Content = _unitsLabel,
      Padding = new Padding(10, 5)
    };
    /// <summary>
    /// Stays null until CheckUnits first runs, which makes the next properties-changed event always
    /// re-check.
    /// </summary>
    private UnitSystem? _lastUnits;
    public static Guid PanelId
    {
      get { return typeof(SFPanel).GUID; }
    }

    public SFPanel()
    {
      try
      {
        // Must run before TryApplyCachedPanelMainAds, which calls into _advPanel, and only
        // InitializeLayout creates it.
        InitializeLayout();

        // Subscribing first and then applying the current cache means ads already cached at
        // construction are shown, as are any cached later.
        SFPlugin.AdsCacheUpdated += OnAdsCacheUpdated;
        TryApplyCachedPanelMainAds();
        _isForeground = true;

        RhinoDoc.NewDocument += RhinoDoc_NewDocument;
        RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
        RhinoDoc.DocumentPropertiesChanged += RhinoDoc_DocumentPropertiesChanged;
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine(ex.ToString());
        if (ex.InnerException != null) { RhinoApp.WriteLine(ex.InnerException.ToString()); }
        // The exception and any inner exception are printed to the Rhino command line, then
        // rethrown so construction still fails.
        throw;
      }
    }

    private void OnAdsCacheUpdated()
    {
      TryApplyCachedPanelMainAds();
    }

    private void TryApplyCachedPanelMainAds()
    {
      // A null or empty cache returns early, so the rotator keeps whatever items it already shows.
      var adsList = SFPlugin.CachedAdsPanelMain;
      if (adsList == null || adsList.Count == 0)
        return;
      _advPanel.SetItems(adsList);
    }

    private void InitializeLayout()
    {
      // Without an active document the label says so, and _lastUnits stays null.
      if (RhinoDoc.ActiveDoc != null)
        CheckUnits(RhinoDoc.ActiveDoc);
      else
        _unitsLabel.Text = "No active document";

      SFPlugin.Instance.IsDialogSettingsOpen = false;

      HomeHullBlock = new HullBlock();

      _advPanel = new AdvRotatorPanel(30, "panel_main")
      {
        Padding = 2,
        Cursor = Cursors.Pointer
      };

      // Create a modern simple layout
      var layout = new DynamicLayout
      {
        Padding = new Padding(20, 10),
        Spacing = new Size(20, 20)
      };

      var scrollableContent = new Scrollable { Content = layout };

      // Create your buttons
      Button btn_design = new Button { Text = "Hull Design", Height = 50 };
      // An existing hull dialog is only brought forward. IsDesignHullOpen records whether one
      // existed before this click, so it is false on the click that creates the dialog.
      btn_design.Click += (s, e) =>
      {
        UsageLogManager.AddEvent("SailingHull Opening");
        bool flagDesignHull = SFPlugin.DesignHullModal != null;
        SFPlugin.IsDesignHullOpen = flagDesignHull;
        if (flagDesignHull)
          SFPlugin.DesignHullModal.BringToFront();
        else
        {
          var sailingHullDialog = new SailingHullDialog(SFPlugin.LastDesignParams);
          SFPlugin.DesignHullModal = sailingHullDialog;
          sailingHullDialog.Show();

          if (RhinoDoc.ActiveDoc != null)
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
      };

      Button btn_design_grid = new Button { Text = "Design Grid", Height = 50 };
      // The grid form is created once. Every click refreshes its layer name, enables the curvature
      // graph and redraws its current state, even when it was already visible.
      btn_design_grid.Click += (s, e) =>
      {
        UsageLogManager.AddEvent("DesignGrid Opening");
        if (SFPlugin.DesignGridModal == null)
          SFPlugin.DesignGridModal = new DesignGridUI() { Icon = SFPlugin.SFEtoIcon };

        SFPlugin.DesignGridModal.UpdateLayerName();
        SFPlugin.CurvatureGraph.Enabled = true;

        SFPlugin.IsDesignGridOpen = true;
        SFPlugin.DesignGridModal.Visible = true;  // Non-modal Eto form - we could have the Hydro UI open at the same time
        SFPlugin.DesignGridModal.BringToFront();
        SFPlugin.DesignGridModal.DrawCurrentState();
      };

      Button btn_hydro = new Button { Text = "Hydrostatic", Height = 50 };
      btn_hydro.Click += (s, e) =>
      {
        UsageLogManager.AddEvent("Hydrostatic Opening");
        if (SFPlugin.HydroModal == null)
          SFPlugin.HydroModal = new HydrostaticUI() { Icon = SFPlugin.SFEtoIcon };

        SFPlugin.IsHydroUIOpen = true;
        SFPlugin.HydroModal.Visible = true; // Non-modal Eto form - we could have the Design Grid open at the same time
        SFPlugin.HydroModal.BringToFront();

        if (SFPlugin.HydroModal.ProExpander.Expanded) // this click happens before the form load event, so we need to enable the conduit for the first time
          SFPlugin._WpConduit.Enabled = true;

        SFPlugin._HydroConduit.Enabled = true;
        SFPlugin.HydroModal.UpdateFormLayout();  // in case SFPlugin.MyHull is null, we need to disable the controls
        SFPlugin.HydroModal.UpdateHydrostatics();
      };

      Button btn_balstab = new Button { Text = "Balance && Stability", Height = 50 };
      // The form, input and all three balance/stability conduits are set up before the null-hull
      // check, so the window opens even when the warning follows.
      btn_balstab.Click += (s, e) =>
      {
        UsageLogManager.AddEvent("BalStab Opening");
        if (SFPlugin.BalStabModal == null)
          SFPlugin.BalStabModal = new BalStabUI() { Icon = SFPlugin.SFEtoIcon };

        SFPlugin.IsBalStabOpen = true;
        SFPlugin.BalStabModal.Visible = true; // Non-modal Eto form - we could have the Hydro UI open at the same time
        SFPlugin.BalStabModal.BringToFront();

        SFPlugin.BalStabModal.UpdateInput();
        SFPlugin._BalanceConduit.Enabled = true;
        SFPlugin._StabilityConduit.Enabled = true;
        SFPlugin._StabilityGridConduit.Enabled = true;
        // Only the selected tab's preview gets a hull; the other preview is cleared and its CG0
        // marker reset, so one set of overlays shows. A selected index other than 0 or 1 leaves
        // both previews as they were.
        if (SFPlugin.BalStabModal.tabs.SelectedIndex == 0) // Balance 
        {
          SFPlugin.BalStabModal.UpdateStabilityPreview(null);
          SFPlugin._StabilityConduit.CG0 = null;
          SFPlugin._StabilityConduit.CG0name = null;
          SFPlugin.BalStabModal.UpdateBalancePreview(SFPlugin.BalStabModal.BalancedHull);
        }
        else if (SFPlugin.BalStabModal.tabs.SelectedIndex == 1) // Stability 
        {
          SFPlugin.BalStabModal.UpdateBalancePreview(null);
          SFPlugin._BalanceConduit.CG0 = null;
          SFPlugin._BalanceConduit.CG0name = null;
          SFPlugin.BalStabModal.UpdateStabilityPreview(SFPlugin.BalStabModal.StabTempHull);
        }
        RhinoDoc.ActiveDoc?.Views.Redraw();

        if (SFPlugin.MyHull == null)
        {
          MessageBox.Show("You can't use this module with a null SFHull", MessageBoxType.Warning);
          return;
        }
      };

      // SETTINGS      
      var footerPanel = new TableLayout
      {
        Rows = {
            new TableRow(new Panel { Content = scrollableContent })
            {
                // The scrolling button area takes any extra height, while the ad row keeps its
                // natural height at the bottom.
                ScaleHeight = true
            },
            new TableRow(_advPanel)
            {
                ScaleHeight = false
            }
        }
      };

      var version = SFPlugin.Version;

      var settingsLayout = new DynamicLayout { Spacing = new Size(10, 5) };

      var labelVersion = new Label { Text = $"Swordfish {version}" };
      var btnOpenSettings = new Button { Text = "Settings" };
      var btnOpenTermsAndConditions = new Button { Text = "Terms && Conditions" };

      settingsLayout.AddRow(labelVersion);
      settingsLayout.AddRow(btnOpenSettings);
      settingsLayout.AddRow(btnOpenTermsAndConditions);

      // Event handler for the settings button
      btnOpenSettings.Click += (s, e) =>
      {
        // When the flag is false a new SettingsDialog replaces the property and is shown
        // semi-modal over the active document's main window. Otherwise the existing instance is
        // raised, which needs SettingsDialog to have been assigned earlier.
        if (!SFPlugin.Instance.IsDialogSettingsOpen)
        {
          SettingsDialog = new SettingsDialog();
          var owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
          SettingsDialog.ShowSemiModal(RhinoDoc.ActiveDoc, owner);
          SettingsDialog.BringToFront();
        }
        else
        {
          SettingsDialog.BringToFront();
        }
      };

      btnOpenTermsAndConditions.Click += (s, e) =>
      {
        // The Terms button passes the same version string shown in the footer label.
        TermsDialog.ShowFromButton(version, true);
      };

      // ALL
      layout.AddRow(unitsPanel);
      layout.AddRow(HomeHullBlock);
      layout.AddRow(btn_design);
      layout.AddRow(btn_design_grid);
      layout.AddRow(btn_hydro);
      layout.AddRow(btn_balstab);
      layout.AddRow(settingsLayout); // Add the version label and buttons at the bottom
      layout.AddRow(null); // Add an empty row to fill any remaining space
      Content = footerPanel;
    }

    /// <summary>
    /// The RhinoDoc events are static and keep a reference to this panel, so without these removals
    /// a disposed panel would keep handling document events.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unsubscribe from all events
        RhinoDoc.NewDocument -= RhinoDoc_NewDocument;
        RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
        RhinoDoc.DocumentPropertiesChanged -= RhinoDoc_DocumentPropertiesChanged;
        SFPlugin.AdsCacheUpdated -= OnAdsCacheUpdated;
      }

      base.Dispose(disposing);
    }

    private void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
    {
      CheckUnits(e.Document);
    }

    private void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
    {
      CheckUnits(e.Document);
    }

    private void RhinoDoc_DocumentPropertiesChanged(object sender, DocumentEventArgs e)
    {
      var currentUnits = e.Document.ModelUnitSystem;

      // The first event after construction always checks, because _lastUnits is null. Later events
      // check only when ModelUnitSystem differs, for example after a switch from Millimeters to
      // Inches.
      if (_lastUnits == null || currentUnits != _lastUnits)
      {
        // Units changed
        CheckUnits(e.Document);
      }
    }

    /// <summary>
    /// Any model unit other than millimetres shows a 30-high coral banner; for Inches it reads
    /// "WARNING Units: Inches (expected: mm)". For millimetres the banner is hidden and shrunk to
    /// height 1. Each call also stores the units for the properties-changed comparison.
    /// </summary>
    private void CheckUnits(RhinoDoc doc)
    {
      var units = doc.ModelUnitSystem;
      _lastUnits = units;
      if (units != UnitSystem.Millimeters)
      {
        _unitsLabel.Text = $"WARNING Units: {units} (expected: mm)";
        _unitsLabel.TextColor = Colors.Black;
        unitsPanel.BackgroundColor = Colors.Coral;
        unitsPanel.Visible = true;
        unitsPanel.Height = 30;
      }
      else
      {
        unitsPanel.Visible = false; // doesn't seem to work until after a collapse
        unitsPanel.Height = 1; // can't use zero
      }
    }
  }

  /// <summary>
  /// A named X, Y, Z coordinate with a Show flag; this file defines it but does not reference it.
  /// </summary>
  public class DfRecord
  {
    public string Name { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public bool Show { get; set; }
  }
}
