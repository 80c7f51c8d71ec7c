// STAND-IN: a plain replacement for the Windows Forms members that Clunky calls (Popup.cs, Game.cs,
// GameOSHandle.cs). Windows Forms does not exist on Linux under .NET 10, where the game runs.
// A message box writes its caption and text to standard error and answers the plain
// acknowledgement; a question it cannot put to anyone, and every file or folder dialog, answers
// Cancel. Control.FromHandle finds no control, as Windows Forms itself does for an SDL window.
using System;

namespace System.Windows.Forms
{
    public enum DialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }

    public enum MessageBoxButtons { OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel }

    public enum MouseButtons { None = 0, Left = 0x100000, Right = 0x200000, Middle = 0x400000 }

    public class MouseEventArgs : EventArgs
    {
        public MouseButtons Button { get; private set; }

        public MouseEventArgs(MouseButtons button)
        {
            Button = button;
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            Console.Error.WriteLine("[" + caption + "] " + text);
            return (buttons == MessageBoxButtons.OK) ? DialogResult.OK : DialogResult.Cancel;
        }
    }

    public class Control
    {
        public string Text { get; set; }
        public System.Drawing.Point Location { get; set; }
        public event MouseEventHandler MouseDown;

        public static Control FromHandle(IntPtr handle)
        {
            return null;
        }

        protected void OnMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
            {
                MouseDown(this, e);
            }
        }
    }

    public class TextBox : Control
    {
    }

    public class Form : Control
    {
        public bool Visible { get; private set; }

        public void Show()
        {
            Visible = true;
            Console.Error.WriteLine("[" + Text + "]");
        }

        public void Close()
        {
            Visible = false;
        }

        public DialogResult ShowDialog()
        {
            Console.Error.WriteLine("[" + Text + "]");
            return DialogResult.Cancel;
        }
    }

    public abstract class CommonDialog
    {
        public DialogResult ShowDialog()
        {
            return DialogResult.Cancel;
        }
    }

    public class OpenFileDialog : CommonDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool Multiselect { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public bool ShowReadOnly { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }
    }

    public class FolderBrowserDialog : CommonDialog
    {
        public string SelectedPath { get; set; }
    }
}
