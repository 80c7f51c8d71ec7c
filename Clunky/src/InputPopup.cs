using System;
using System.Windows.Forms;

namespace Clunky
{
    /// <summary>
    /// A window that asks for one line of text; its designer code was lost, so the text box is
    /// made here. The window title carries the question.
    /// </summary>
    public class InputPopup : Form
    {
        public TextBox textBox1 = new TextBox();
    }
}
