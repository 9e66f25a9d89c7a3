// Stand-in for Eto.Forms grids, cells and bindings (headless): written from the callers in src/, not Eto's code.
// Grids keep the DataStore instance they are given; cell bindings read and write the row objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Eto.Drawing;

namespace Eto.Forms
{
    public abstract class Binding
    {
        public static IndirectBinding<TValue> Property<T, TValue>(Expression<Func<T, TValue>> propertyExpression)
        {
            var body = propertyExpression.Body;
            while (body is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                body = u.Operand;
            var member = (body as MemberExpression)?.Member;
            var getter = propertyExpression.Compile();
            Action<T, TValue> setter = null;
            if (member is PropertyInfo pi && pi.CanWrite)
                setter = (item, value) => pi.SetValue(item, ConvertTo(value, pi.PropertyType));
            else if (member is FieldInfo fi)
                setter = (item, value) => fi.SetValue(item, ConvertTo(value, fi.FieldType));
            return new DelegateBinding<T, TValue>(getter, setter);
        }

        public static IndirectBinding<TValue> Delegate<T, TValue>(Func<T, TValue> getValue, Action<T, TValue> setValue = null)
            => new DelegateBinding<T, TValue>(getValue, setValue);

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null) return null;
            if (type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string)) return value.ToString();
            if (value is string s && s.Length == 0 && Nullable.GetUnderlyingType(type) != null) return null;
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static T ConvertTo<T>(object value)
        {
            if (value is T t) return t;
            if (value == null) return default;
            return (T)ConvertTo(value, typeof(T));
        }
    }

    public abstract class IndirectBinding<T> : Binding
    {
        public abstract T GetValue(object dataItem);
        public abstract void SetValue(object dataItem, T value);
    }

    public class DelegateBinding<T, TValue> : IndirectBinding<TValue>
    {
        readonly Func<T, TValue> _get;
        readonly Action<T, TValue> _set;

        public DelegateBinding(Func<T, TValue> getValue, Action<T, TValue> setValue = null)
        {
            _get = getValue;
            _set = setValue;
        }

        public override TValue GetValue(object dataItem)
            => dataItem is T item && _get != null ? _get(item) : default;

        public override void SetValue(object dataItem, TValue value)
        {
            if (dataItem is T item) _set?.Invoke(item, value);
        }
    }

    // binds a cell to a property by name, or to a column index of an array/list row or of TreeGridItem.Values
    class CellBinding<T> : IndirectBinding<T>
    {
        readonly string _property;
        readonly int _column = -1;

        public CellBinding(string property) { _property = property; }
        public CellBinding(int column) { _column = column; }

        public override T GetValue(object dataItem)
        {
            if (dataItem == null) return default;
            if (_property != null)
            {
                var pi = dataItem.GetType().GetProperty(_property);
                return pi == null ? default : ConvertTo<T>(pi.GetValue(dataItem));
            }
            var list = dataItem is TreeGridItem tgi ? tgi.Values : dataItem as IList;
            if (list == null || _column < 0 || _column >= list.Count) return default;
            return ConvertTo<T>(list[_column]);
        }

        public override void SetValue(object dataItem, T value)
        {
            if (dataItem == null) return;
            if (_property != null)
            {
                var pi = dataItem.GetType().GetProperty(_property);
                if (pi != null && pi.CanWrite) pi.SetValue(dataItem, ConvertTo(value, pi.PropertyType));
                return;
            }
            var list = dataItem is TreeGridItem tgi ? tgi.Values : dataItem as IList;
            if (list == null || _column < 0 || _column >= list.Count) return;
            var elementType = list.GetType().IsArray ? list.GetType().GetElementType() : typeof(object);
            list[_column] = ConvertTo(value, elementType);
        }
    }

    public abstract class Cell
    {
        // host side: the value the cell shows for a row object, and the user's edit written back through the binding
        public abstract object GetValue(object item);
        public abstract void SetValue(object item, object value);
    }

    public class TextBoxCell : Cell
    {
        public TextBoxCell() { }
        public TextBoxCell(string property) { Binding = new CellBinding<string>(property); }
        public TextBoxCell(int column) { Binding = new CellBinding<string>(column); }

        public IndirectBinding<string> Binding { get; set; }

        public override object GetValue(object item) => Binding?.GetValue(item);
        public override void SetValue(object item, object value) => Binding?.SetValue(item, value?.ToString());
    }

    public class CheckBoxCell : Cell
    {
        public CheckBoxCell() { }
        public CheckBoxCell(int column) { Binding = new CellBinding<bool?>(column); }

        public IndirectBinding<bool?> Binding { get; set; }

        public override object GetValue(object item) => Binding?.GetValue(item);
        public override void SetValue(object item, object value) => Binding?.SetValue(item, Eto.Forms.Binding.ConvertTo<bool?>(value));
    }

    public class CellPaintEventArgs : EventArgs
    {
        public CellPaintEventArgs(Graphics graphics, RectangleF clipRectangle, bool isSelected, object item)
        {
            Graphics = graphics; ClipRectangle = clipRectangle; IsSelected = isSelected; Item = item;
        }

        public Graphics Graphics { get; }
        public RectangleF ClipRectangle { get; }
        public bool IsSelected { get; }
        public object Item { get; }
    }

    // never painted headless
    public class DrawableCell : Cell
    {
#pragma warning disable CS0067
        /// <summary>
        /// No row is ever painted here, so Paint is never raised. Eto raises it for each cell the
        /// grid draws.
        /// </summary>
        public event EventHandler<CellPaintEventArgs> Paint;
#pragma warning restore CS0067

        public override object GetValue(object item) => null;
        public override void SetValue(object item, object value) { }
    }

    public class GridColumn
    {
        public string HeaderText { get; set; }
        public Cell DataCell { get; set; }
        public bool Editable { get; set; }
        public int Width { get; set; }
        public bool AutoSize { get; set; }
        public bool Resizable { get; set; } = true;
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridColumn gridColumn, int row, int column, object item)
        {
            GridColumn = gridColumn; Row = row; Column = column; Item = item;
        }

        public GridColumn GridColumn { get; }
        public int Row { get; }
        public int Column { get; }
        public object Item { get; }
    }

    public abstract class Grid : Control
    {
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public bool ShowHeader { get; set; } = true;
        public bool AllowMultipleSelection { get; set; }

        public event EventHandler<GridViewCellEventArgs> CellEdited;

        // the user edits a cell: the column's binding writes the value, then CellEdited is raised
        internal void Edit(object item, int row, int column, object value)
        {
            var col = Columns[column];
            col.DataCell?.SetValue(item, value);
            CellEdited?.Invoke(this, new GridViewCellEventArgs(col, row, column, item));
        }
    }

    public class GridView : Grid
    {
        IEnumerable<object> _dataStore;
        List<int> _selected = new List<int>();

        public IEnumerable<object> DataStore
        {
            get => _dataStore;
            set
            {
                _dataStore = value;
                _selected = new List<int>();
            }
        }

        public IEnumerable<int> SelectedRows
        {
            get => _selected.ToArray();
            set
            {
                var rows = (value ?? Enumerable.Empty<int>()).Distinct().ToList();
                if (rows.SequenceEqual(_selected)) return;
                _selected = rows;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int SelectedRow
        {
            get => _selected.Count > 0 ? _selected[0] : -1;
            set => SelectedRows = value >= 0 ? new[] { value } : Array.Empty<int>();
        }

        public object SelectedItem => _selected.Count > 0 ? RowItem(_selected[0]) : null;

        public IEnumerable<object> SelectedItems => _selected.Select(RowItem).Where(o => o != null).ToList();

        public event EventHandler<EventArgs> SelectionChanged;
        public event EventHandler<GridViewCellEventArgs> CellClick;

        public void UnselectAll() => SelectedRows = null;

        // host side: the user edits / clicks a cell, or reads what a cell shows
        public void EditCell(int row, int column, object value) => Edit(RowItem(row), row, column, value);

        public void PerformCellClick(int row, int column)
            => CellClick?.Invoke(this, new GridViewCellEventArgs(Columns[column], row, column, RowItem(row)));

        public object GetCellValue(int row, int column) => Columns[column].DataCell?.GetValue(RowItem(row));

        object RowItem(int row)
        {
            if (_dataStore == null || row < 0) return null;
            if (_dataStore is IList list) return row < list.Count ? list[row] : null;
            return _dataStore.ElementAtOrDefault(row);
        }
    }

    public interface ITreeGridItem
    {
    }

    public interface ITreeGridStore<T> : IEnumerable<T>
    {
    }

    public class TreeGridItemCollection : List<ITreeGridItem>, ITreeGridStore<ITreeGridItem>
    {
    }

    public class TreeGridItem : ITreeGridItem
    {
        TreeGridItemCollection _children;

        public object[] Values { get; set; }
        public TreeGridItemCollection Children => _children ??= new TreeGridItemCollection();
    }

    public class TreeGridView : Grid
    {
        public ITreeGridStore<ITreeGridItem> DataStore { get; set; }

        /// <summary>
        /// This does nothing here. In Eto it makes the tree grid redraw.
        /// </summary>
        public void Invalidate() { }

        // host side: the user edits a cell of a tree item
        public void EditCell(ITreeGridItem item, int column, object value) => Edit(item, -1, column, value);
    }
}
