// Stand-in for Eto.Forms containers and layouts (headless): written from the callers in src/, not Eto's code.
// Containers keep their children; nothing is measured or arranged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;

namespace Eto.Forms
{
    public class Panel : Control
    {
        public Control Content { get; set; }
        public Padding Padding { get; set; }
        public Size MinimumSize { get; set; }

        internal override IEnumerable<Control> LogicalChildren()
        {
            yield return Content;
        }
    }

    public class GroupBox : Panel
    {
        string _text = string.Empty;
        public string Text { get => _text; set => _text = value ?? string.Empty; }
    }

    public class TabPage : Panel
    {
        string _text = string.Empty;
        public string Text { get => _text; set => _text = value ?? string.Empty; }
    }

    public class Scrollable : Panel
    {
        public BorderType Border { get; set; } = BorderType.Bezel;
        public bool ExpandContentWidth { get; set; } = true;
        public bool ExpandContentHeight { get; set; } = true;
    }

    public class Expander : Panel
    {
        bool _expanded;

        public Control Header { get; set; }

        public bool Expanded
        {
            get => _expanded;
            set
            {
                if (_expanded == value) return;
                _expanded = value;
                ExpandedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ExpandedChanged;

        internal override IEnumerable<Control> LogicalChildren()
        {
            yield return Header;
            yield return Content;
        }
    }

    public enum SplitterFixedPanel { Panel1, Panel2, None }

    public class Splitter : Control
    {
        public Orientation Orientation { get; set; }
        public Control Panel1 { get; set; }
        public Control Panel2 { get; set; }
        public int Panel1MinimumSize { get; set; }
        public int Panel2MinimumSize { get; set; }
        public int Position { get; set; }
        public SplitterFixedPanel FixedPanel { get; set; } = SplitterFixedPanel.Panel1;

        internal override IEnumerable<Control> LogicalChildren()
        {
            yield return Panel1;
            yield return Panel2;
        }
    }

    public class TabControl : Control
    {
        int _selectedIndex = -1;

        public TabControl() { Pages = new TabPageCollection(this); }

        public Collection<TabPage> Pages { get; }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value < -1 || value >= Pages.Count) value = -1;
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TabPage SelectedPage
        {
            get => _selectedIndex >= 0 && _selectedIndex < Pages.Count ? Pages[_selectedIndex] : null;
            set => SelectedIndex = Pages.IndexOf(value);
        }

        public event EventHandler<EventArgs> SelectedIndexChanged;

        internal override IEnumerable<Control> LogicalChildren() => Pages;

        class TabPageCollection : Collection<TabPage>
        {
            readonly TabControl _owner;
            public TabPageCollection(TabControl owner) { _owner = owner; }

            protected override void InsertItem(int index, TabPage item)
            {
                base.InsertItem(index, item);
                if (_owner._selectedIndex < 0) _owner.SelectedIndex = 0;
                else if (index <= _owner._selectedIndex) _owner._selectedIndex++;
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                if (index == _owner._selectedIndex) { _owner._selectedIndex = -2; _owner.SelectedIndex = Count > 0 ? 0 : -1; }
                else if (index < _owner._selectedIndex) _owner._selectedIndex--;
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                _owner.SelectedIndex = -1;
            }
        }
    }

    public class DynamicLayout : Control
    {
        readonly List<Control[]> _rows = new List<Control[]>();

        public Padding Padding { get; set; }
        public Size Spacing { get; set; }

        /// <summary>
        /// xscale and yscale are ignored in this stub, unlike Eto, where they set whether the
        /// control scales horizontally and vertically within the layout.
        /// </summary>
        public void Add(Control control, bool? xscale = null, bool? yscale = null)
        {
            _rows.Add(new[] { control });
        }

        // AddRow(null) binds to a null array: an empty (scaling) row
        public void AddRow(params Control[] controls)
        {
            _rows.Add(controls ?? Array.Empty<Control>());
        }

        internal override IEnumerable<Control> LogicalChildren() => _rows.SelectMany(r => r);
    }

    public class TableCell
    {
        public TableCell() { }

        public TableCell(Control control, bool scaleWidth = false)
        {
            Control = control;
            ScaleWidth = scaleWidth;
        }

        public Control Control { get; set; }
        public bool ScaleWidth { get; set; }

        public static implicit operator TableCell(Control control) => new TableCell(control);
    }

    public class TableRow
    {
        public TableRow() { }

        public TableRow(params TableCell[] cells)
        {
            if (cells != null)
                foreach (var c in cells) Cells.Add(c);
        }

        public Collection<TableCell> Cells { get; } = new Collection<TableCell>();
        public bool ScaleHeight { get; set; }

        public static implicit operator TableRow(Control control) => new TableRow(new TableCell(control));
    }

    public class TableLayout : Control
    {
        public Collection<TableRow> Rows { get; } = new Collection<TableRow>();
        public Padding Padding { get; set; }
        public Size Spacing { get; set; }

        internal override IEnumerable<Control> LogicalChildren()
            => Rows.Where(r => r != null).SelectMany(r => r.Cells).Where(c => c != null).Select(c => c.Control);
    }

    public class StackLayoutItem
    {
        public StackLayoutItem() { }

        public StackLayoutItem(Control control, bool expand = false)
        {
            Control = control;
            Expand = expand;
        }

        public Control Control { get; set; }
        public bool Expand { get; set; }

        public static implicit operator StackLayoutItem(Control control) => new StackLayoutItem(control);
    }

    public class StackLayout : Control
    {
        public Collection<StackLayoutItem> Items { get; } = new Collection<StackLayoutItem>();
        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public int Spacing { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }

        internal override IEnumerable<Control> LogicalChildren()
            => Items.Where(i => i != null).Select(i => i.Control);
    }
}
