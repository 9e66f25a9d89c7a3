// Stand-in for Eto.Forms windows and dialogs (headless): written from the callers in src/, not Eto's code.
// Show() raises LoadComplete (first time) and Shown; Close() runs OnClosing (cancellable) and then OnClosed.
// ShowModal does not block: it shows the dialog, calls Dialog.ModalHook (the test plays the user there)
// and returns the dialog's current Result.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Drawing;

namespace Eto.Forms
{
    public abstract class Window : Panel
    {
        bool _shown;
        bool _loaded;
        bool _closed;

        public string Title { get; set; }
        public Window Owner { get; set; }
        public Icon Icon { get; set; }
        public Size ClientSize { get; set; }
        public bool Resizable { get; set; } = true;
        public bool Maximizable { get; set; } = true;
        public bool Minimizable { get; set; } = true;

        public event EventHandler<EventArgs> LoadComplete;
        public event EventHandler<EventArgs> Shown;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler<EventArgs> Closed;

        // a window is visible once shown (Show, ShowModal or Visible = true); child controls are visible by default
        public override bool Visible
        {
            get => _shown;
            set
            {
                if (value) ShowWindow();
                else _shown = false;
            }
        }

        internal void ShowWindow()
        {
            if (_shown) return;
            _closed = false;
            _shown = true;
            if (!_loaded)
            {
                _loaded = true;
                OnLoadComplete(EventArgs.Empty);
            }
            OnShown(EventArgs.Empty);
        }

        public void BringToFront() { }

        public void Close()
        {
            if (_closed) return;
            var e = new CancelEventArgs();
            OnClosing(e);
            if (e.Cancel) return;
            _closed = true;
            _shown = false;
            OnClosed(EventArgs.Empty);
            RaiseUnLoad();
        }

        protected virtual void OnLoadComplete(EventArgs e) => LoadComplete?.Invoke(this, e);
        protected virtual void OnShown(EventArgs e) => Shown?.Invoke(this, e);
        protected virtual void OnClosing(CancelEventArgs e) => Closing?.Invoke(this, e);
        protected virtual void OnClosed(EventArgs e) => Closed?.Invoke(this, e);
    }

    public class Form : Window
    {
        public bool ShowInTaskbar { get; set; } = true;

        public void Show() => ShowWindow();
    }

    public class Dialog : Window
    {
        // test hook: called by every ShowModal (after LoadComplete/Shown) with the dialog; it plays the user
        // (sets fields, clicks buttons that call Close(result)). Null: ShowModal returns at once.
        public static Action<Window> ModalHook;

        public Button DefaultButton { get; set; }
        public Button AbortButton { get; set; }

        public void ShowModal(Control owner = null) => RunModal();

        internal void RunModal()
        {
            ShowWindow();
            ModalHook?.Invoke(this);
        }

        internal override IEnumerable<Control> LogicalChildren()
        {
            yield return Content;
            yield return DefaultButton;
            yield return AbortButton;
        }
    }

    public class Dialog<T> : Dialog
    {
        public T Result { get; set; }

        public new T ShowModal(Control owner = null)
        {
            RunModal();
            return Result;
        }

        public void Close(T result)
        {
            Result = result;
            Close();
        }
    }
}
