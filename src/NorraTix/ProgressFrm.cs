using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorraTix
{
    /// <summary>
    /// Form that lists the installer's progress messages.
    /// </summary>
    public partial class Progress : System.Windows.Forms.Form
    {
        public Progress()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public void SetStatus(string str)
        {
            // Items are only appended, never removed, so the list holds every message from all
            // three environment versions in the order they were sent.
            lsb.Items.Add(str);
        }
    }
}
