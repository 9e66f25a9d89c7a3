/*
 * Shows delimited text rows in a read-only grid inside a Rhino dialog and lets the user save or
 * copy them. The constructor keeps the raw lines and builds the grid from them, using the first
 * line as column headers. It then places the grid beside a button panel. Each data row is padded
 * or trimmed to the header's column count before binding, and the copy paths split the header
 * again and normalize each row. Saving and "Copy all" use the raw lines unchanged, while the
 * keyboard shortcut and the context menu copy tab-separated text built from the parsed rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Rhino;
using System.Reflection;
using System.Collections; // <-- necessario per casting a IEnumerable

namespace FenreDex.PanelUI
{
    public class ExportCsvDialog : Dialog
    {
        /// <summary>
        /// Lines exactly as passed in, with index 0 as the header; export and CSV copy write these
        /// untouched.
        /// </summary>
        private readonly List<string> _rawRows;
        private readonly string _separator;
        private readonly GridView _grid;
        /// <summary>
        /// Parsed data rows without the header, bound to the grid, so a list index equals a grid
        /// row index, which the selection copy relies on.
        /// </summary>
        private List<string[]> _items = new List<string[]>();

        public ExportCsvDialog(IEnumerable<string> rows, string separator)
        {
            // Materialized once so later passes don't re-enumerate the source; null becomes an
            // empty list, which leaves the grid with no columns.
            _rawRows = rows?.ToList() ?? new List<string>();
            // A null separator falls back to a comma; the two-character text "\t" is turned into a
            // real tab in SplitLine.
            _separator = separator ?? ",";

            Title = "Export CSV";
            ClientSize = new Size(900, 500);
            Resizable = true;
            Minimizable = false;
            Maximizable = true;

            Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

            _grid = new GridView();
            this.UseRhinoStyle();
            InitializeGrid();

            Content = BuildLayout();
        }

        private void InitializeGrid()
        {
            _grid.AllowMultipleSelection = true;  // <-- abilita multi-selezione
            _grid.ShowHeader = true; // header sempre visibile

            // With no rows the method returns before binding data and before wiring the copy
            // shortcut and context menu, so those are absent on an empty dialog.
            if (_rawRows.Count == 0) return;

            // Header
            var headers = SplitLine(_rawRows[0]).ToList();
            // A null header line yields no fields; one empty column keeps the grid and the row
            // width above zero.
            if (headers.Count == 0) headers.Add(string.Empty);

            _grid.Columns.Clear();
            for (int i = 0; i < headers.Count; i++)
            {
                var col = new GridColumn
                {
                    HeaderText = headers[i],
                    DataCell = new TextBoxCell(i),
                    Editable = false,
                    Resizable = true
                };
                _grid.Columns.Add(col);
            }

            // Dati
            _items = new List<string[]>();
            for (int r = 1; r < _rawRows.Count; r++)
            {
                var cols = SplitLine(_rawRows[r]).ToList();
                // Example with three headers: "a,b" becomes a, b, "" and "a,b,c,d" becomes a, b,
                // c.
                if (cols.Count < headers.Count)
                    cols.AddRange(Enumerable.Repeat(string.Empty, headers.Count - cols.Count));
                else if (cols.Count > headers.Count)
                    cols = cols.Take(headers.Count).ToList();

                _items.Add(cols.ToArray());
            }
            _grid.DataStore = _items;


            EnableGridCopyToClipboard();
        }

        private Control BuildLayout()
        {
            var btnExport = new Button { Text = "Export CSV" };
            // Export saves the original lines, not what the grid shows.
            btnExport.Click += (s, e) => ExportOriginalRows();  // <-- salva righe originali

            var btnClose = new Button { Text = "Close" };
            btnClose.Click += (s, e) => Close();

            var btnCopyAll = new Button { Text = "Copy all" };
            btnCopyAll.Click += (s, e) => CopyAllToClipboardAsCsv();

            // Bottoni di attivazione
            DefaultButton = btnExport;
            // Escape triggers Close through the abort button.
            AbortButton = btnClose;

            var buttonsPanel = new DynamicLayout
            {
                Padding = new Padding(8),
                Spacing = new Size(6, 6),
                Width = 160
            };
            buttonsPanel.Add(btnExport);
            buttonsPanel.Add(btnCopyAll);
            buttonsPanel.Add(btnClose);
            // The null entry adds stretch space so the buttons stay at the top.
            buttonsPanel.Add(null);

            var sc = new Scrollable { Content = _grid, MinimumSize = new Size(400, 300) };
            // Set by reflection so the call is skipped quietly if the property is absent.
            TrySetProp(sc, "ExpandContentWidth", false);
            TrySetProp(sc, "ExpandContentHeight", false);

            var splitter = new Splitter
            {
                Orientation = Orientation.Horizontal,
                Panel1 = sc,
                Panel2 = buttonsPanel,
                Position = 700
            };
            // With Panel2 fixed, resizing the window grows the grid while the button panel keeps
            // its width.
            TrySetProp(splitter, "FixedPanel", SplitterFixedPanel.Panel2);

            var root = new TableLayout
            {
                Padding = new Padding(8),
                Spacing = new Size(8, 8),
                Rows = { new TableRow(new TableCell(splitter, true)) }
            };
            return root;
        }

        /// <summary>
        /// Looks up a public property by name and sets it only when it exists and is writable; any
        /// exception from the setter, such as a type mismatch, is swallowed.
        /// </summary>
        private static void TrySetProp(object obj, string prop, object value)
        {
            try
            {
                var p = obj.GetType().GetProperty(prop);
                if (p != null && p.CanWrite) p.SetValue(obj, value);
            }
            catch { }
        }

        private void ExportOriginalRows()
        {
            try
            {
                // The suggested name carries the local time down to seconds.
                var sfd = new SaveFileDialog
                {
                    FileName = $"Export_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };
                sfd.Filters.Add(new FileFilter("CSV files", ".csv"));
                sfd.Filters.Add(new FileFilter("All files", ".*"));

                if (sfd.ShowDialog(this) == DialogResult.Ok && !string.IsNullOrWhiteSpace(sfd.FileName))
                {
                    var utf8NoBom = new System.Text.UTF8Encoding(false);
                    // WriteAllLines ends every line, including the last, with a line terminator;
                    // the text is UTF-8 without a byte order mark.
                    File.WriteAllLines(sfd.FileName, _rawRows, utf8NoBom); // salvo esattamente come nel file originale
                    MessageBox.Show(this, "Export completed!", "Export CSV", MessageBoxType.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported here and the dialog stays open.
                MessageBox.Show(this, "Error during export:\n" + ex.Message, "Error", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Splits on the separator literally with no quote handling, so a,"b,c" gives a, "b and c";
        /// StringSplitOptions.None keeps empty fields, so a,,b gives a, "", b; a null line yields
        /// nothing.
        /// </summary>
        private IEnumerable<string> SplitLine(string? line)
        {
            if (line == null) yield break;

            string sep = _separator == "\\t" ? "\t" : _separator;
            foreach (var f in line.Split(new[] { sep }, StringSplitOptions.None))
                yield return f;
        }

        private void EnableGridCopyToClipboard()
        {
            // Command+C or Ctrl+C copies the selected rows; adding Shift copies all rows, both as
            // tab-separated text with the header.
            _grid.KeyDown += (s, e) =>
            {
                // Modifier "Command" (Win=Ctrl, macOS=Cmd); con Shift copia tutto
                var commonMod = Eto.Forms.Application.Instance.CommonModifier; // Keys.Control o Keys.Application
                // Only checks that the common modifier is among those pressed, so extra modifiers
                // such as Alt don't prevent the copy.
                bool hasCommon = (e.Modifiers & commonMod) == commonMod;
                bool hasShift = (e.Modifiers & Keys.Shift) == Keys.Shift;

                if (hasCommon && e.Key == Keys.C)
                {
                    if (hasShift)
                        CopyAllToClipboardAsTsv(includeHeaders: true);
                    else
                        CopySelectionToClipboardAsTsv(includeHeaders: true);

                    // Marks the key as handled so the grid's own handling of the shortcut is
                    // skipped.
                    e.Handled = true;
                }
            };

            _grid.ContextMenu = new ContextMenu
            {
                Items =
        {
            new ButtonMenuItem
            {
                Text = "Copy",
                Command = new Command((_, __) => CopySelectionToClipboardAsTsv(includeHeaders: true))
            },
            new ButtonMenuItem
            {
                Text = "Copy all",
                Command = new Command((_, __) => CopyAllToClipboardAsTsv(includeHeaders: true))
            }
        }
            };
        }

        // === COPIA TUTTO ===
        private void CopyAllToClipboardAsTsv(bool includeHeaders)
        {
            // The header is split again from the raw first line on each call rather than stored.
            if (_rawRows == null || _rawRows.Count == 0) return;

            // header
            var headers = SplitLine(_rawRows[0]).ToList();
            if (headers.Count == 0) headers.Add(string.Empty);

            // righe
            var sb = new System.Text.StringBuilder();

            if (includeHeaders)
                sb.AppendLine(string.Join("\t", headers.Select(CleanTsv)));

            foreach (var row in _items ?? Enumerable.Empty<string[]>())
            {
                // Pads or trims each row to the header width before joining with tabs.
                var normalized = NormalizeRow(row, headers.Count);
                sb.AppendLine(string.Join("\t", normalized.Select(CleanTsv)));
            }

            Clipboard.Instance.Text = sb.ToString();   // <-- proprietà C#
        }

        // === COPIA SOLO LE RIGHE SELEZIONATE ===
        private void CopySelectionToClipboardAsTsv(bool includeHeaders)
        {
            if (_rawRows == null || _rawRows.Count == 0) return;

            var headers = SplitLine(_rawRows[0]).ToList();
            if (headers.Count == 0) headers.Add(string.Empty);

            // Rows are written in the order the indices come back; indices outside _items are
            // skipped.
            var selectedIndices = GetSelectedRowIndices().ToList();
            if (selectedIndices.Count == 0) return;

            var sb = new System.Text.StringBuilder();

            if (includeHeaders)
                sb.AppendLine(string.Join("\t", headers.Select(CleanTsv)));

            foreach (var idx in selectedIndices)
            {
                if (_items != null && idx >= 0 && idx < _items.Count)
                {
                    var row = _items[idx];
                    var normalized = NormalizeRow(row, headers.Count);
                    sb.AppendLine(string.Join("\t", normalized.Select(CleanTsv)));
                }
            }

            Clipboard.Instance.Text = sb.ToString();
        }

        /// <summary>
        /// Reads the selection by reflection: first a SelectedRows collection of ints, and if that
        /// is missing, null or has no ints, a single SelectedRow when it is zero or more; otherwise
        /// it returns an empty sequence.
        /// </summary>
        private IEnumerable<int> GetSelectedRowIndices()
        {
            // 1) Prova la proprietà "SelectedRows" (IEnumerable<int>)
            var propMulti = _grid.GetType().GetProperty("SelectedRows");
            if (propMulti != null)
            {
                var val = propMulti.GetValue(_grid) as System.Collections.IEnumerable;
                if (val != null)
                {
                    var list = new List<int>();
                    foreach (var o in val)
                        if (o is int i) list.Add(i);
                    if (list.Count > 0) return list;
                }
            }

            // 2) Fallback: "SelectedRow" singolo indice (int)
            var propSingle = _grid.GetType().GetProperty("SelectedRow");
            if (propSingle != null)
            {
                var val = propSingle.GetValue(_grid);
                if (val is int one && one >= 0)
                    return new[] { one };
            }

            return Array.Empty<int>();
        }

        /// <summary>
        /// Example with colCount 3: ["a"] becomes a, "", "", while null becomes three empty
        /// strings.
        /// </summary>
        private static IEnumerable<string> NormalizeRow(string[] row, int colCount)
        {
            row ??= Array.Empty<string>();
            if (row.Length == colCount) return row;
            if (row.Length < colCount)
                return row.Concat(Enumerable.Repeat(string.Empty, colCount - row.Length));
            return row.Take(colCount);
        }

        /// <summary>
        /// Replaces tab, CR and LF with spaces so each value stays one cell on one line, for
        /// example "a\tb" becomes "a b".
        /// </summary>
        private static string CleanTsv(string? s)
        {
            // evita che TAB e newline rovinino il layout durante l’incollo in Excel
            return (s ?? string.Empty).Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Copia nel clipboard tutte le righe originali (header + dati) come testo CSV separato da <see cref="_separator"/>.
        /// </summary>
        public void CopyAllToClipboardAsCsv()
        {
            if (_rawRows == null || _rawRows.Count == 0) return;

            // Lines are joined with Environment.NewLine and, unlike the exported file, have no
            // line break after the last line.
            Clipboard.Instance.Text = string.Join(Environment.NewLine, _rawRows);  // <-- proprietà C#
        }

        // Compat: se esistono già chiamate a CopyAllToClipboard(), ora copio come CSV "splittato"
        // così incolli in Excel direttamente a colonne.
        public void CopyAllToClipboard()
        {
            // Delegates to the tab-separated copy of all parsed rows with the header.
            CopyAllToClipboardAsTsv(includeHeaders: true);
        }


    }
}
