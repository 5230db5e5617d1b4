using System;
using System.Windows.Forms;

namespace Transmitter {
    static class Program {
        /// <summary>
        /// Starts the Launcher. Files given as arguments are read by Form1 itself.
        /// </summary>
        [STAThread]
        static void Main() {
            // Both calls must come before the first window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
