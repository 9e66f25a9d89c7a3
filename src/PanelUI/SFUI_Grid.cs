/*
 * Turns the hull calculations a user picked in settings into a read-only table of name, value and
 * unit, and lets the user copy rows out as tab-separated text. The constructor lays out the
 * columns and binds the grid to a private row list. RefreshGrid refills that list from Hull
 * according to Form, converting each number to the unit chosen in settings and rounding it. Hull
 * and Form must be set before RefreshGrid is called, since the constructor leaves the table empty.
 * Copy actions from the keyboard or the context menu read the same row list or the current
 * selection.
 */
namespace FenreDex.PanelUI;

using System.Collections.Generic;
using System.Linq;
using Rhino;
using Eto.Forms;

/// <summary>
/// Class to independently generate grids from a passed in SFHull
/// </summary>
public class SFUI_Grid : GridView
{
    /// <summary>
    /// Source of every value; when null, each requested property is listed with the value "null".
    /// </summary>
    public SFHull Hull { get; set; }
    /// <summary>
    /// Selects the settings list: 0 hydrostatics, 1 balance, 2 stability; any other number yields
    /// an empty table.
    /// </summary>
    public int Form { get; set; }

    /// <summary>
    /// One list reused across refreshes, both as the grid's data store and as the source for "Copy
    /// all".
    /// </summary>
    private readonly List<hRecord> rows = new();
    private readonly GridView grid = new();

    public SFUI_Grid()
    {
        // Columns are added before the data store is bound, so the cells have their property
        // bindings when rows appear.
        BuildGrid();
        DataStore = rows;

        EnableClipboardCopy();
    }

    /// <summary>
    /// Accesses the SFHull object and grabs all requested
    /// calculations from the settings...then builds list from
    /// that, adds the data into 'DataStore' for the Grid
    /// </summary>
    public void RefreshGrid()
    {
        // Rows from the previous refresh are dropped so that nothing is duplicated when the list
        // is rebuilt.
        rows.Clear();
        
        //Form 0: hydrostatics
        //Form 1: balance
        //Form 2: stability
        List<string> tmpList = new();
        if (Form == 0) tmpList = SFPlugin.MySettings.DataOutput.Hydrostatic;
        else if (Form == 1) tmpList = SFPlugin.MySettings.DataOutput.Balance;
        else if (Form == 2) tmpList = SFPlugin.MySettings.DataOutput.Stability;

        foreach (string tmpItem in tmpList)
        {
            string rtnName = tmpItem;   //property name
            int dec = SFPlugin.MySettings.DecimalPlaces;  //number of decimal places to round to
            string unit = "";   //unit type e.g. 'm3' -- to be specified below, returned from SFHull
            string rtnValue = string.Empty; //value
            object tmpObj = null;  //holderfor the result
            string type = "";   //defined datatype of returned property (length, volume, area, mass, etc)
            string note = "";   //notes about the property from the json file
            // GetProperty fills in the value, a note and a type tag; the tag picks which
            // conversion branch below runs.
            if (Hull != null) Hull.GetProperty(tmpItem, out tmpObj, out string _, out note, out type);
            // A missing hull or property leaves tmpObj null, which falls through to a "null" row
            // with an empty unit.
            if (tmpObj != null)
            {
                // Each numeric branch below casts with (double), so GetProperty must hand back a
                // boxed double for these type tags, or the cast throws.
                if (type == "length")
                {
                    double output = (double)tmpObj;
                    // Values are divided as if stored in millimetres: 12345.678 with 2 decimals
                    // and "m" gives 12.35. An unrecognised setting keeps the raw value unrounded,
                    // logs a line, and still shows the setting text as the unit.
                    if (SFPlugin.MySettings.Length == "m") output = System.Math.Round(output / 1000, dec);
                    else if (SFPlugin.MySettings.Length == "cm") output = System.Math.Round(output / 10, dec);
                    else if (SFPlugin.MySettings.Length == "mm") output = System.Math.Round(output, dec);
                    else RhinoApp.WriteLine(
                        "*** SWORDFISH Error : from HydroUI, SF can't understand data length selection '" + SFPlugin.MySettings.Length + "'");
                    unit = SFPlugin.MySettings.Length;
                    rtnValue = output.ToString();
                }
                else if (type == "area")
                {
                    double output = (double)tmpObj;

                    // Area scales by the square of the length factor: 2500000 becomes 2.5 for "m2"
                    // and 25000 for "cm2".
                    if (SFPlugin.MySettings.Area == "m2") output = System.Math.Round(output / 1000000, dec);
                    else if (SFPlugin.MySettings.Area == "cm2") output = System.Math.Round(output / 100, dec);
                    else if (SFPlugin.MySettings.Area == "mm2") output = System.Math.Round(output, dec);
                    else RhinoApp.WriteLine(
                        "*** SWORDFISH Error : from HydroUI, can't understand data area selection '" + SFPlugin.MySettings.Area + "'");

                    unit = SFPlugin.MySettings.Area;
                    rtnValue = output.ToString();
                }
                else if (type == "volume")
                {
                    double output = (double)tmpObj;

                    // Volume scales by the cube of the length factor: 3000000000 becomes 3 for
                    // "m3" and 3000000 for "cm3".
                    if (SFPlugin.MySettings.Volume == "m3") output = System.Math.Round(output / 1000000000, dec);
                    else if (SFPlugin.MySettings.Volume == "cm3") output = System.Math.Round(output / 1000, dec);
                    else if (SFPlugin.MySettings.Volume == "mm3") output = System.Math.Round(output, dec);
                    else RhinoApp.WriteLine(
                        "*** SWORDFISH Error : from HydroUI, can't understand data volume selection '" + SFPlugin.MySettings.Volume + "'");

                    unit = SFPlugin.MySettings.Volume;
                    rtnValue = output.ToString();

                }
                else if (type == "mass")
                {
                    double output = (double)tmpObj;

                    // Mass is taken as kilograms: 1500 gives 1.5 for "t" and 15 for "q".
                    if (SFPlugin.MySettings.Mass == "kg") output = System.Math.Round(output, dec);
                    else if (SFPlugin.MySettings.Mass == "q") output = System.Math.Round(output / 100, dec);
                    else if (SFPlugin.MySettings.Mass == "t") output = System.Math.Round(output / 1000, dec);
                    else RhinoApp.WriteLine(
                        "*** SWORDFISH Error : from HydroUI, can't understand data mass selection '" + SFPlugin.MySettings.Mass + "'");

                    unit = SFPlugin.MySettings.Mass;
                    rtnValue = output.ToString();
                }
                else if (type == "moment")
                {
                    double output = (double)tmpObj;

                    // Only "kg*m" and "t*m" are recognised; "t*m" divides by 1000.
                    if (SFPlugin.MySettings.Moment == "kg*m") output = System.Math.Round(output, dec);
                    else if (SFPlugin.MySettings.Moment == "t*m") output = System.Math.Round(output / 1000, dec);
                    else RhinoApp.WriteLine(
                        "*** SWORDFISH Error : from HydroUI, can't understand data moment selection '" + SFPlugin.MySettings.Moment + "'");

                    unit = SFPlugin.MySettings.Moment;
                    rtnValue = output.ToString();
                }
                else if (type == "unitless")
                {
                    // Unitless, degree, percent and t/cm values are only rounded, never rescaled,
                    // and each gets a fixed unit label.
                    double output = (double)tmpObj;

                    output = System.Math.Round(output, dec);

                    unit = "-";
                    rtnValue = output.ToString();
                }
                else if (type == "degrees")
                {
                    double output = (double)tmpObj;

                    output = System.Math.Round(output, dec);

                    unit = "deg";
                    rtnValue = output.ToString();
                }
                else if (type == "%")
                {
                    double output = (double)tmpObj;

                    output = System.Math.Round(output, dec);

                    unit = "%";
                    rtnValue = output.ToString();
                }
                else if (type == "t/cm")
                {
                    double output = (double)tmpObj;

                    output = System.Math.Round(output, dec);

                    unit = "t/cm";
                    rtnValue = output.ToString();
                }
                else
                {
                    // An unknown type tag still produces a row holding the value's text with no
                    // unit, and a message is logged.
                    string output = tmpObj.ToString();
                    unit = "";
                    rtnValue = output.ToString();
                    RhinoApp.WriteLine(
                        "*** SWORDFISH Error : from HydroUI, can't understand datatype '" + type + "'");
                }
            }
            else
            {
                rtnValue = "null";
            }
            // A failure here is logged with the property name, and the loop moves on to the next
            // property.
            try
            {
                rows.Add(new hRecord { Name=rtnName, Value=rtnValue.ToString(), Unit=unit });
            }
            catch (System.Exception)
            {
                RhinoApp.WriteLine(
                        "*** SWORDFISH ERROR: from HydroUI, error trying to add property to grid.Property name: " 
                        + tmpItem);
            }
        }
        // Assigning null first means the grid receives a different value before the list comes
        // back, rather than being handed the reference it already holds.
        DataStore = null;
        DataStore = rows;
    }

    /// <summary>
    /// Build out the headers and cells of the grid.
    /// </summary>
    public void BuildGrid()
    {
        // Multiple selection lets Copy take several rows at once.
        AllowMultipleSelection = true;
        ShowHeader = true;
        Height = 250;

        // add some default columns
        Columns.Clear();
        // The TextBoxCell names map each column to the Name, Value and Unit properties of hRecord.
        Columns.Add(new GridColumn
        {
            HeaderText = "Name",
            DataCell = new TextBoxCell("Name"),
            Editable = false,
            Width = 100
        });
        Columns.Add(new GridColumn
        {
            HeaderText = "Value",
            DataCell = new TextBoxCell("Value"),
            Editable = false,
            Width = 70
        });

        Columns.Add(new GridColumn
        {
            HeaderText = "Unit",
            DataCell = new TextBoxCell("Unit"),
            Editable = false,
            Width = 70
        });
    }

    /// <summary>
    /// Wires the shortcut and the context menu to the same copy helpers, and every copy includes a
    /// header line.
    /// </summary>
    private void EnableClipboardCopy()
    {
        // Keyboard shortcuts: Cmd/Ctrl+C copies the selection; add Shift for the whole table.
        KeyDown += (s, e) =>
        {
            var cmd = Application.Instance.CommonModifier; // Cmd (macOS) or Ctrl (Win/Linux)
            // The mask test passes even when other modifiers are held too, so Ctrl+Shift+C still
            // counts as a copy and only Shift decides between selection and whole table.
            bool isCmd = (e.Modifiers & cmd) == cmd;
            bool isShift = (e.Modifiers & Keys.Shift) == Keys.Shift;

            if (isCmd && e.Key == Keys.C)
            {
                if (isShift) CopyAllToClipboard(includeHeaders: true);
                else CopySelectionToClipboard(includeHeaders: true);
                // Marks the key press as handled once a copy has been made.
                e.Handled = true;
            }
        };

        // Right-click context menu on the grid.
        ContextMenu = new ContextMenu
        {
            Items =
            {
                new ButtonMenuItem
                {
                    Text = "Copy",
                    Command = new Command((_, __) => CopySelectionToClipboard(includeHeaders: true))
                },
                new ButtonMenuItem
                {
                    Text = "Copy all",
                    Command = new Command((_, __) => CopyAllToClipboard(includeHeaders: true))
                }
            }
        };
    }

    /// <summary>
    /// Copies every row in list order, regardless of what is selected.
    /// </summary>
    private void CopyAllToClipboard(bool includeHeaders)
    {
        // 'rows' is the authoritative dataset; this writes textual values.
        CopyRecordsToClipboard(rows, includeHeaders);
    }

    private void CopySelectionToClipboard(bool includeHeaders)
    {
        var selected = GetSelectedRecords().ToList();
        // With nothing selected, the clipboard is left untouched.
        if (selected.Count == 0) return;
        CopyRecordsToClipboard(selected, includeHeaders);
    }

    private IEnumerable<hRecord> GetSelectedRecords()
    {
        // Prefer SelectedItems; else fall back to index mapping.
        var fromItems = SelectedItems?.OfType<hRecord>().ToList();
        // When SelectedItems yields hRecord objects they are used directly; otherwise the selected
        // row indices are looked up in rows.
        if (fromItems != null && fromItems.Count > 0) return fromItems;

        var list = new List<hRecord>();
        if (SelectedRows != null)
        {
            // Indices outside the bounds of rows are skipped, so a selection that no longer
            // matches a shorter list does not throw.
            foreach (int i in SelectedRows)
                if (i >= 0 && i < rows.Count) list.Add(rows[i]);
        }
        return list;
    }

    private void CopyRecordsToClipboard(IEnumerable<hRecord> recs, bool includeHeaders)
    {
        // Guard against literal TAB/newlines inside a cell
        string Clean(string x) => (x ?? "").Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");

        var sb = new System.Text.StringBuilder();
        // The output is the header line "Name\tValue\tUnit", then one line per record, such as
        // "Draft\t1.2\tm".
        if (includeHeaders) sb.AppendLine("Name\tValue\tUnit");

        foreach (var r in recs)
        {
            sb.Append(Clean(r.Name));
            sb.Append('\t');
            sb.Append(Clean(r.Value));
            sb.Append('\t');
            sb.AppendLine(Clean(r.Unit));
        }

        Clipboard.Instance.Text = sb.ToString(); // TSV: pastes into spreadsheets
    }
}
