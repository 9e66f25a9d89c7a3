// Stand-in for Eto.Forms controls (headless): written from the callers in src/, not Eto's code.
// Controls are plain objects; setting a value from code raises its change event at once (sender = the control).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Eto.Drawing;

namespace Eto.Forms
{
    public enum Orientation { Horizontal, Vertical }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Left, Center, Right }
    public enum WrapMode { None, Word, Character }
    public enum BorderType { Bezel, Line, None }

    [Flags]
    public enum Keys
    {
        None = 0,
        C = 0x43,
        H = 0x48,
        Shift = 0x10000,
        Control = 0x40000,
    }

    [Flags]
    public enum MouseButtons { None = 0, Primary = 1, Alternate = 2, Middle = 4 }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyData) { KeyData = keyData; }
        public Keys KeyData { get; }
        public Keys Key => KeyData & (Keys)0xFFFF;
        public Keys Modifiers => KeyData & ~(Keys)0xFFFF;
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(MouseButtons buttons) { Buttons = buttons; }
        public MouseButtons Buttons { get; }
        public bool Handled { get; set; }
    }

    public class Cursor
    {
    }

    public static class Cursors
    {
        public static Cursor Pointer { get; } = new Cursor();
    }

    public class Command
    {
        public Command() { }
        public Command(EventHandler<EventArgs> execute) { if (execute != null) Executed += execute; }
        public event EventHandler<EventArgs> Executed;
        public void Execute() => Executed?.Invoke(this, EventArgs.Empty);
    }

    public abstract class Control : IDisposable
    {
        Size _size = new Size(-1, -1);
        bool _visible = true;

        public int Width { get => _size.Width; set => _size = new Size(value, _size.Height); }
        public int Height { get => _size.Height; set => _size = new Size(_size.Width, value); }
        public Size Size { get => _size; set => _size = value; }
        public bool Enabled { get; set; } = true;
        public virtual bool Visible { get => _visible; set => _visible = value; }
        public string ToolTip { get; set; }
        public Color BackgroundColor { get; set; }
        public Cursor Cursor { get; set; }
        public ContextMenu ContextMenu { get; set; }

        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseUp;

        protected virtual void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected virtual void OnMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        protected virtual void OnMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
        protected virtual void OnUnLoad(EventArgs e) { }

        // host side: every descendant (depth first), so a test can find a control
        public IEnumerable<Control> Children
        {
            get
            {
                var seen = new HashSet<Control> { this };
                var result = new List<Control>();
                Walk(this, seen, result);
                return result;
            }
        }

        static void Walk(Control c, HashSet<Control> seen, List<Control> result)
        {
            foreach (var child in c.LogicalChildren())
            {
                if (child == null || !seen.Add(child)) continue;
                result.Add(child);
                Walk(child, seen, result);
            }
        }

        internal virtual IEnumerable<Control> LogicalChildren() => Array.Empty<Control>();

        internal void RaiseUnLoad()
        {
            foreach (var c in Children) c.OnUnLoad(EventArgs.Empty);
            OnUnLoad(EventArgs.Empty);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Control(string labelText) => new Label { Text = labelText };
    }

    public abstract class TextControl : Control
    {
        string _text = string.Empty;

        public string Text
        {
            get => _text;
            set
            {
                value ??= string.Empty;
                if (value == _text) return;
                _text = value;
                OnTextChanged(EventArgs.Empty);
            }
        }

        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public event EventHandler<EventArgs> TextChanged;
        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
    }

    public class Label : TextControl
    {
        public TextAlignment TextAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public WrapMode Wrap { get; set; } = WrapMode.Word;
    }

    public class Button : TextControl
    {
        public Command Command { get; set; }
        public event EventHandler<EventArgs> Click;

        protected virtual void OnClick(EventArgs e) => Click?.Invoke(this, e);

        // host side: the user clicks the button
        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
            Command?.Execute();
        }
    }

    public class CheckBox : TextControl
    {
        bool? _checked = false;

        public bool ThreeState { get; set; }

        public bool? Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> CheckedChanged;
    }

    public class TextBox : TextControl
    {
    }

    public class TextArea : TextControl
    {
        public bool ReadOnly { get; set; }
        public bool Wrap { get; set; } = true;
    }

    public class NumericStepper : Control
    {
        double _value;

        // no clamping: src sets Value before MinValue/MaxValue in initializers
        public double Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// These bounds are only stored and Value is never held inside them. In Eto the stepper
        /// keeps Value between MinValue and MaxValue.
        /// </summary>
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public double Increment { get; set; } = 1;
        public int DecimalPlaces { get; set; }
        public int MaximumDecimalPlaces { get; set; }
        public event EventHandler<EventArgs> ValueChanged;
    }

    public class Slider : Control
    {
        int _value;

        public int Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// These defaults span the whole int range, while Eto's slider starts with a range of 0 to
        /// 100. Value is not held inside MinValue and MaxValue here.
        /// </summary>
        public int MinValue { get; set; } = int.MinValue;
        public int MaxValue { get; set; } = int.MaxValue;
        public int TickFrequency { get; set; }
        public bool SnapToTick { get; set; }
        public event EventHandler<EventArgs> ValueChanged;
    }

    public class ProgressBar : Control
    {
        public int Value { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; } = 100;
    }

    public class ColorPicker : Control
    {
        Color _value;

        public Color Value
        {
            get => _value;
            set
            {
                if (_value.Equals(value)) return;
                _value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ValueChanged;
    }

    public class ImageView : Control
    {
        public Image Image { get; set; }
    }

    public class ListItem
    {
        string _key;
        public string Text { get; set; }
        public string Key { get => _key ?? Text; set => _key = value; }
        public override string ToString() => Text;
    }

    public class ListItemCollection : Collection<ListItem>
    {
        readonly ListControl _owner;
        internal ListItemCollection(ListControl owner) { _owner = owner; }

        public void Add(string text) => Add(new ListItem { Text = text });

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.SetSelected(-1);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            int sel = _owner.SelectedIndex;
            if (sel == index) _owner.SetSelected(-1);
            else if (sel > index) _owner.ShiftSelection(sel - 1);
        }
    }

    public abstract class ListControl : Control
    {
        int _selectedIndex = -1;

        protected ListControl() { Items = new ListItemCollection(this); }

        public ListItemCollection Items { get; }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetSelected(value);
        }

        public string SelectedKey
        {
            get => _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex].Key : null;
            set
            {
                int idx = -1;
                for (int i = 0; i < Items.Count; i++)
                    if (Items[i].Key == value) { idx = i; break; }
                SetSelected(idx);
            }
        }

        public object SelectedValue => _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null;

        public event EventHandler<EventArgs> SelectedIndexChanged;
        public event EventHandler<EventArgs> SelectedValueChanged;

        internal void SetSelected(int index)
        {
            if (index < -1 || index >= Items.Count) index = -1;
            if (index == _selectedIndex) return;
            _selectedIndex = index;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            SelectedValueChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void ShiftSelection(int index) => _selectedIndex = index;
    }

    public class DropDown : ListControl
    {
    }

    public class RadioButtonList : ListControl
    {
        public Orientation Orientation { get; set; }
        public Size Spacing { get; set; }
    }

    public abstract class MenuItem
    {
        public string Text { get; set; }
    }

    public class ButtonMenuItem : MenuItem
    {
        public Command Command { get; set; }
        public event EventHandler<EventArgs> Click;

        // host side: the user picks the menu item
        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            Command?.Execute();
        }
    }

    public class ContextMenu
    {
        public Collection<MenuItem> Items { get; } = new Collection<MenuItem>();
    }

    public class WebViewLoadingEventArgs : EventArgs
    {
        public WebViewLoadingEventArgs(Uri uri, bool isMainFrame) { Uri = uri; IsMainFrame = isMainFrame; }
        public Uri Uri { get; }
        public bool IsMainFrame { get; }
        public bool Cancel { get; set; }
    }

    public class WebViewLoadedEventArgs : EventArgs
    {
        public WebViewLoadedEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public class WebView : Control
    {
        Uri _url;

        public Uri Url
        {
            get => _url;
            set
            {
                string html = null;
                try
                {
                    // Only a local file that exists is read. Any other address leaves Html null,
                    // where Eto's browser would fetch and show the page.
                    if (value != null && value.IsFile && System.IO.File.Exists(value.LocalPath))
                        html = System.IO.File.ReadAllText(value.LocalPath);
                }
                catch (Exception) { }
                Load(value, html);
            }
        }

        // host side: the last page loaded (LoadHtml's html, or the text of a local file set as Url)
        public string Html { get; private set; }

        // host side: every script passed to ExecuteScript, in order
        public List<string> ExecutedScripts { get; } = new List<string>();

        public event EventHandler<WebViewLoadingEventArgs> DocumentLoading;
        public event EventHandler<WebViewLoadedEventArgs> DocumentLoaded;

        public void LoadHtml(string html, Uri baseUri = null) => Load(baseUri, html ?? string.Empty);

        /// <summary>
        /// The script is only recorded, never run, so the result is always null. Eto runs the
        /// script in the page and returns its result as a string.
        /// </summary>
        public string ExecuteScript(string script)
        {
            ExecutedScripts.Add(script);
            return null;
        }

        // host side: the page navigates (e.g. to an app:// address); returns true when a handler cancelled it
        public bool SimulateNavigate(Uri uri)
        {
            var e = new WebViewLoadingEventArgs(uri, true);
            DocumentLoading?.Invoke(this, e);
            if (e.Cancel) return true;
            _url = uri;
            DocumentLoaded?.Invoke(this, new WebViewLoadedEventArgs(uri));
            return false;
        }

        public bool SimulateNavigate(string uri) => SimulateNavigate(new Uri(uri));

        /// <summary>
        /// DocumentLoading and DocumentLoaded are raised at once, inside the Url setter or LoadHtml
        /// call. In Eto they come later, as the browser loads the page.
        /// </summary>
        void Load(Uri uri, string html)
        {
            var e = new WebViewLoadingEventArgs(uri, true);
            DocumentLoading?.Invoke(this, e);
            if (e.Cancel) return;
            _url = uri;
            Html = html;
            DocumentLoaded?.Invoke(this, new WebViewLoadedEventArgs(uri));
        }
    }
}
