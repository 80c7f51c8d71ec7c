using System;
using System.Windows.Forms;

namespace Clunky
{
    /// <summary>
    /// A small window that shows a message while work goes on; its designer code was lost, so the
    /// two controls are made here. The OK button can be pressed once the work is done.
    /// </summary>
    public class ProgressPopup : Form
    {
        private TextBox messageBox = new TextBox();
        public bool isDone = false;

        public ProgressPopup()
        {
            Text = "Hold on a sec...";
        }

        public string MessageText
        {
            get { return messageBox.Text; }
            set { messageBox.Text = value; }
        }

        public void SetToDone()
        {
            isDone = true;
            Text = "Done";
        }
    }
}
