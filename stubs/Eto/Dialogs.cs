// Stand-in for Eto.Forms message boxes and file dialogs (headless): written from the callers in src/, not Eto's code.
// Tests answer through MessageBox.Hook and FileDialog.Hook; with no hook a message box prints its text and answers
// its default button, and a file dialog answers Cancel.
using System;
using System.Collections.ObjectModel;

namespace Eto.Forms
{
    public enum DialogResult { None, Ok, Cancel, Yes, No }
    public enum MessageBoxButtons { OK, OKCancel, YesNo, YesNoCancel }
    public enum MessageBoxType { Information, Warning, Error, Question }
    public enum MessageBoxDefaultButton { Default, OK, Yes, No, Cancel }

    public static class MessageBox
    {
        // test hook: (text, caption, buttons) -> the user's answer
        public static Func<string, string, MessageBoxButtons, DialogResult> Hook;

        /// <summary>
        /// Every overload ignores the type and parent arguments. In Eto, the type picks the box's
        /// icon and the parent owns the dialog.
        /// </summary>
        public static DialogResult Show(string text, MessageBoxType type = MessageBoxType.Information)
            => Answer(text, null, MessageBoxButtons.OK, MessageBoxDefaultButton.Default);

        public static DialogResult Show(string text, string caption, MessageBoxType type = MessageBoxType.Information)
            => Answer(text, caption, MessageBoxButtons.OK, MessageBoxDefaultButton.Default);

        public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxType type = MessageBoxType.Information, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default)
            => Answer(text, null, buttons, defaultButton);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxType type = MessageBoxType.Information, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default)
            => Answer(text, caption, buttons, defaultButton);

        public static DialogResult Show(Control parent, string text, MessageBoxType type = MessageBoxType.Information)
            => Answer(text, null, MessageBoxButtons.OK, MessageBoxDefaultButton.Default);

        public static DialogResult Show(Control parent, string text, string caption, MessageBoxType type = MessageBoxType.Information)
            => Answer(text, caption, MessageBoxButtons.OK, MessageBoxDefaultButton.Default);

        public static DialogResult Show(Control parent, string text, string caption, MessageBoxButtons buttons, MessageBoxType type = MessageBoxType.Information, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default)
            => Answer(text, caption, buttons, defaultButton);

        static DialogResult Answer(string text, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            var hook = Hook;
            if (hook != null) return hook(text, caption, buttons);
            Console.WriteLine(text);
            switch (defaultButton)
            {
                case MessageBoxDefaultButton.OK:
                    return buttons == MessageBoxButtons.OK || buttons == MessageBoxButtons.OKCancel ? DialogResult.Ok : DialogResult.Yes;
                case MessageBoxDefaultButton.Yes:
                    return buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.Ok;
                case MessageBoxDefaultButton.No:
                    return buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.No : DialogResult.Cancel;
                case MessageBoxDefaultButton.Cancel:
                    return buttons == MessageBoxButtons.OK ? DialogResult.Ok : buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
                default:
                    return buttons == MessageBoxButtons.OK || buttons == MessageBoxButtons.OKCancel ? DialogResult.Ok : DialogResult.Yes;
            }
        }
    }

    public class FileFilter
    {
        public FileFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions ?? Array.Empty<string>();
        }

        public string Name { get; set; }
        public string[] Extensions { get; set; }
    }

    public abstract class FileDialog
    {
        // test hook: plays the user (sets FileName) and answers; null: the dialog answers Cancel
        public static Func<FileDialog, DialogResult> Hook;

        public string Title { get; set; }
        public string FileName { get; set; }
        public Collection<FileFilter> Filters { get; } = new Collection<FileFilter>();

        /// <summary>
        /// The parent, Title and Filters are ignored here. Eto shows a real dialog with that title
        /// and those filters.
        /// </summary>
        public DialogResult ShowDialog(Control parent)
        {
            var hook = Hook;
            return hook != null ? hook(this) : DialogResult.Cancel;
        }
    }

    public class OpenFileDialog : FileDialog
    {
    }

    public class SaveFileDialog : FileDialog
    {
    }
}
