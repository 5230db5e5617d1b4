/*
 * Entry point that enables visual styles and runs MainForm on the STA thread until the form
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Transmitter {
    static class Program {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
