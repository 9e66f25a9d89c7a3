/*
 * Edits the plugin's global list of load cases (name, weight and CG point) in a grid dialog. The
 * constructor copies each entry of SFPlugin.LoadCases into a local rows list of Record, and every
 * button action changes that list and rebinds the grid. Save clears SFPlugin.LoadCases and
 * rebuilds it from the grid; Cancel only closes, so the global list keeps its earlier values. Rows
 * with Show ticked are drawn through the shared load-case conduit, which BuildLayout enables and
 * OnClosing clears and disables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using FenreDex.Display;

namespace FenreDex.PanelUI
{
  public class LoadCaseDialog : Dialog
  {
    int _showColIndex = -1;
    public Control outLabel { get; set; }
    readonly GridView grid = new GridView();
    /// <summary>
    /// Working copy bound to the grid. DoImport swaps in a new list, so the grid's DataStore must
    /// be reassigned after that.
    /// </summary>
    List<Record> rows = new List<Record>();
    readonly Button btnAdd = new Button { Text = "Add", ToolTip = "Add new Load Case" };
    readonly Button btnAddAsIs = new Button { Text = "Add DWLc", ToolTip = "Add Load Case at the current DWL state. CG equal to CB and weight from hydrostatics." };
    readonly Button btnDuplicate = new Button { Text = "Duplicate", ToolTip = "Duplicate selected Load Case" };
    readonly Button btnEdit = new Button { Text = "Edit", ToolTip = "Edit selected Load Case" };
    readonly Button btnRemove = new Button { Text = "Remove", ToolTip = "Remove selected Load Case" };
    readonly Button btnImport = new Button { Text = "Import", ToolTip = "Import Load Cases from JSON file" };
    readonly Button btnExport = new Button { Text = "Export", ToolTip = "Export Load Cases to JSON file" };
    readonly Button btnOk = new Button { Text = "Save" };
    readonly Button btnCancel = new Button { Text = "Cancel" };
    /// <summary>
    /// Clearing the store before assigning the same list again makes the grid reload after changes
    /// made in place. Selection is dropped, so UpdateButtons then disables Edit, Remove and
    /// Duplicate.
    /// </summary>
    void RefreshGrid()
    {
      grid.DataStore = null;
      grid.DataStore = rows;
      grid.UnselectAll();
      UpdateButtons();
    }

    public LoadCaseDialog(Button button)
    {
      Title = "Load Cases";
      MinimumSize = new Size(600, 360);
      Padding = 10;
      // Prefers the window of the active document and falls back to the main window.
      Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;
      this.UseRhinoStyle();
      DefaultButton = btnOk;
      AbortButton = btnCancel;

      BuildGrid();
      BuildLayout();
      // Toggling Show or editing a coordinate in place redraws the markers straight away.
      grid.CellEdited += (s, e) => ShowPts();
      btnAdd.Click += (s, e) => DoAdd();
      btnAddAsIs.Click += (s, e) => DoAddAsIs();
      btnDuplicate.Click += (s, e) => DoDuplicateSelected();
      btnEdit.Click += (s, e) => DoEditSelected();
      btnRemove.Click += (s, e) => DoRemoveSelected();
      btnImport.Click += (s, e) => DoImport();
      btnExport.Click += (s, e) => DoExport();
      btnOk.Click += (s, e) =>
      {
        // Save replaces the whole global list instead of merging, so rows removed here are gone
        // from the plugin too.
        SFPlugin.LoadCases.Clear();
        foreach (Record row in grid.DataStore)
        {
          var p = new Point3d(row.CGX, row.CGY, row.CGZ);
          SFPlugin.LoadCases.Add(new SFLoadCase { Name = row.Name, Weight = row.Weight, CG = p });
        }
        if (button != null)
          button.Text = $"Load Cases ({grid.DataStore.Count()}) ";
        // An open balance/stability window, if any, re-reads its input.
        SFPlugin.BalStabModal?.UpdateInput();
        Close();
      };
      btnCancel.Click += (s, e) => Close();
      grid.SelectionChanged += (s, e) => UpdateButtons();
      // Records are new copies, so edits made in the grid reach the plugin only through Save.
      foreach (var rec in SFPlugin.LoadCases)
      {
        rows.Add(new Record
        {
          Name = rec.Name,
          Weight = rec.Weight,
          CGX = rec.CG.X,
          CGY = rec.CG.Y,
          CGZ = rec.CG.Z
        });
      }
      grid.DataStore = rows;
      UpdateButtons();
    }
    /// <summary>
    /// Runs for both Save and Cancel and removes every marker this dialog drew.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      SFPlugin._LoadCaseConduit.Items.Clear();
      SFPlugin._LoadCaseConduit.Enabled = false;
      RhinoDoc.ActiveDoc?.Views.Redraw();
      base.OnClosing(e);
    }
    void BuildGrid()
    {
      grid.AllowMultipleSelection = false;
      grid.ShowHeader = true;
      grid.Height = 250;
      grid.Columns.Clear();

      // The checkbox may hand back null; the setter stores that as false.
      var showCol = new GridColumn
      {
        HeaderText = "Show",
        Editable = true,
        Width = 60,
        DataCell = new CheckBoxCell
        {
          Binding = Binding.Delegate<Record, bool?>(r => r.Show, (r, v) => r.Show = v ?? false)
        }
      };
      grid.Columns.Add(showCol);
      // Index of the Show column among the grid columns.
      _showColIndex = grid.Columns.IndexOf(showCol);
      grid.Columns.Add(new GridColumn
      {
        HeaderText = "Name",
        Editable = true,
        Width = 180,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Delegate<Record, string>(r => r.Name ?? string.Empty, (r, v) => r.Name = v?.Trim() ?? string.Empty)
        }
      });
      // An entry that does not parse keeps the previous value; typing "abc" over 1200 leaves 1200.
      grid.Columns.Add(new GridColumn
      {
        HeaderText = "Weight [Kg]",
        Editable = true,
        Width = 100,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Delegate<Record, string>(
                  r => ToStr(r.Weight),
                  (r, v) => r.Weight = ToDouble(v, r.Weight))
        }
      });

      // The CG columns use the same text conversion and fallback as Weight.
      grid.Columns.Add(new GridColumn
      {
        HeaderText = "CG.X [mm]",
        Editable = true,
        Width = 100,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Delegate<Record, string>(
                  r => ToStr(r.CGX),
                  (r, v) => r.CGX = ToDouble(v, r.CGX))
        }
      });
      grid.Columns.Add(new GridColumn
      {
        HeaderText = "CG.Y [mm]",
        Editable = true,
        Width = 100,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Delegate<Record, string>(
                  r => ToStr(r.CGY),
                  (r, v) => r.CGY = ToDouble(v, r.CGY))
        }
      });
      grid.Columns.Add(new GridColumn
      {
        HeaderText = "CG.Z [mm]",
        Editable = true,
        Width = 100,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Delegate<Record, string>(
                  r => ToStr(r.CGZ),
                  (r, v) => r.CGZ = ToDouble(v, r.CGZ))
        }
      });
    }
    void BuildLayout()
    {
      var rightButtons = new StackLayout
      {
        Orientation = Orientation.Vertical,
        Width = 140,
        Spacing = 6,
        Items =
              {
                  btnAdd,
                  btnAddAsIs,
                  btnDuplicate,
                  btnEdit,
                  btnRemove,
                  null
              }
      };
      var topGrid = new TableLayout
      {
        Spacing = new Size(8, 8),
        Rows =
              {
                  new TableRow(new TableCell(grid), new TableCell(rightButtons))
              }
      };

      var bottomLeft = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Spacing = 6,
        Items = { btnExport, btnImport }
      };

      var bottomRight = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Spacing = 6,
        Items = { btnOk, btnCancel }
      };

      // The left cell takes the spare width, which pushes Save and Cancel to the right edge.
      var actionBar = new TableLayout
      {
        Padding = new Padding(0, 6, 0, 0),
        Rows =
              {
                  new TableRow(
                      new TableCell(bottomLeft, true),
                      new TableCell(bottomRight)
                  )
              }
      };

      Content = new TableLayout
      {
        Rows =
              {
                  new TableRow(new TableCell(topGrid)) { ScaleHeight = true },
                  actionBar
              }
      };
      // Runs during construction, so markers can be drawn while the dialog is open.
      SFPlugin._LoadCaseConduit.Enabled = true;
    }
    void UpdateButtons()
    {
      // Edit, Remove and Duplicate need a selected row; Add, Import and Export do not.
      bool hasSel = grid.SelectedItem is Record;
      btnEdit.Enabled = hasSel;
      btnRemove.Enabled = hasSel;
      btnDuplicate.Enabled = hasSel;
    }
    void DoAdd()
    {
      // Passing null opens the editor for a new record; the result is appended only if it returns
      // true.
      var dlg = new EditRecordDialog(null);
      if (dlg.ShowModal(this))
      {
        rows.Add(dlg.ResultRow);
        RefreshGrid();
      }
    }
    void DoAddAsIs()
    {
      if (SFPlugin.MyHull == null)
      {
        MessageBox.Show(this, "No valid hull detected.", MessageBoxType.Error);
        return;
      }
      if (SFPlugin.MyHull != null)
      {
        // When IsPrimaryHP is false, the hull's sections and hydrostatic properties are computed
        // again before the volume and CB are read.
        if (!SFPlugin.MyHull.IsPrimaryHP)
        {
          if (SFPlugin.MySettings == null)
          {
            MessageBox.Show(this, "Settings not available.", MessageBoxType.Error);
            return;
          }
          int defaultSections = ModeType.Sections;
          SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, null, false);
          SFPlugin.MyHull.ComputeHydroProp(defaultSections, SFPlugin.MySettings.WaterDensity);
        }
        // Weight is density times volume scaled by 1E-09; a density of 1025 with Vol 2.0E9 gives
        // 1025 * 2.0E9 * 1E-09 = 2050. The CG is set equal to the centre of buoyancy.
        var displacement = SFPlugin.MySettings.WaterDensity * SFPlugin.MyHull.Vol * 1E-09;
        var rec = new Record
        {
          Name = "DWLc - Load Case",
          Weight = displacement,
          CGX = SFPlugin.MyHull.CB.X,
          CGY = SFPlugin.MyHull.CB.Y,
          CGZ = SFPlugin.MyHull.CB.Z
        };
        rows.Add(rec);
        RefreshGrid();
      }
      else
      {
        MessageBox.Show(this, "No valid hull detected.", MessageBoxType.Error);
      }
    }
    void DoDuplicateSelected()
    {
      // Duplicate copies Name, Weight and CG, adds " (Copy)" to the name and appends the record at
      // the end; Show keeps its default.
      if (grid.SelectedItem is not Record row) return;
      var clone = new Record
      {
        Name = row.Name + " (Copy)",
        Weight = row.Weight,
        CGX = row.CGX,
        CGY = row.CGY,
        CGZ = row.CGZ
      };

      rows.Add(clone);
      RefreshGrid();
    }
    void DoEditSelected()
    {
      if (grid.SelectedItem is not Record row) return;
      // The editor gets a copy, so cancelling it leaves the row untouched. On OK the fields are
      // copied back into the same record, and its Show state is kept.
      var dlg = new EditRecordDialog(new Record
      {
        Name = row.Name,
        Weight = row.Weight,
        CGX = row.CGX,
        CGY = row.CGY,
        CGZ = row.CGZ
      });

      if (dlg.ShowModal(this))
      {
        row.Name = dlg.ResultRow.Name;
        row.Weight = dlg.ResultRow.Weight;
        row.CGX = dlg.ResultRow.CGX;
        row.CGY = dlg.ResultRow.CGY;
        row.CGZ = dlg.ResultRow.CGZ;
        RefreshGrid();
        ShowPts();
      }
    }
    void DoRemoveSelected()
    {
      if (grid.SelectedItem is not Record row) return;
      // Markers are rebuilt afterwards so the removed row's point disappears.
      rows.Remove(row);
      RefreshGrid();
      ShowPts();
    }
    void DoImport()
    {
      var ofd = new OpenFileDialog { Title = "Import Load Cases" };
      ofd.Filters.Add(new FileFilter("JSON", ".json"));

      if (ofd.ShowDialog(this) != DialogResult.Ok)
        return;

      try
      {
        var txt = File.ReadAllText(ofd.FileName);
        // A file holding JSON null gives an empty list. Import replaces all current rows instead
        // of adding to them.
        var incoming = JsonConvert.DeserializeObject<List<Record>>(txt) ?? new List<Record>();
        // This line runs only after reading and parsing succeed, so a failed import leaves the
        // existing rows in place.
        rows = new List<Record>(incoming);

        grid.DataStore = rows;
        ShowPts();
        RhinoApp.WriteLine(
            $"Imported {rows.Count} Load Cases from {Path.GetFileName(ofd.FileName)}");
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, "Import failed:\n" + ex.Message, MessageBoxType.Error);
      }
    }
    void DoExport()
    {
      // The suggested export name holds the hull name, or "Hull name" without a hull, plus a
      // yyyyMMdd_HHmm timestamp.
      string hullName = "";
      if (SFPlugin.MyHull != null)
      {
        hullName = SFPlugin.MyHull.Name;
      }
      else
      {
        hullName = "Hull name";
      }
      var sfd = new SaveFileDialog
      {
        Title = "Export Load Cases",
        FileName = $"LoadCases_{hullName}_{DateTime.Now:yyyyMMdd_HHmm}.json"
      };
      sfd.Filters.Add(new FileFilter("JSON", ".json"));

      if (sfd.ShowDialog(this) != DialogResult.Ok)
        return;

      try
      {
        // Writes the current rows, including edits not yet saved, in the Record layout that
        // DoImport reads back.
        var json = JsonConvert.SerializeObject(rows, Formatting.Indented);
        File.WriteAllText(sfd.FileName, json);
        RhinoApp.WriteLine(
            $"Exported {rows.Count} Load Cases to {Path.GetFileName(sfd.FileName)}");
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, "Export failed:\n" + ex.Message, MessageBoxType.Error);
      }
    }
    void ShowPts()
    {
      // The conduit list is cleared and rebuilt from scratch, so rows that are unticked or removed
      // drop out.
      SFPlugin._LoadCaseConduit.Items.Clear();

      foreach (var lc in rows.Where(r => r.Show))
      {
        SFPlugin._LoadCaseConduit.Items.Add(
            new LoadCaseConduit.Item
            {
              Name = lc.Name,
              Weight = lc.Weight,
              Point = new Point3d(lc.CGX, lc.CGY, lc.CGZ)
            });
      }
      RhinoDoc.ActiveDoc?.Views.Redraw();
    }
    internal static string ToStr(double d) => d.ToString("0.###", CultureInfo.CurrentCulture);
    /// <summary>
    /// Returns the fallback when parsing fails, which keeps the cell's previous value when the
    /// entry is invalid.
    /// </summary>
    internal static double ToDouble(string s, double fallback) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var d) ? d : fallback;
  }
}
