/*
 * Starts the Windows Forms app and opens MainForm, passing 1 only when the first command-line
 * argument is exactly "1", and 0 otherwise, including when there are no arguments.
 */
using System;
using System.Windows.Forms;

namespace BhtTcpCom
{
    static class Program
    {
        /// <summary>
        /// 起動。引数 1 で受信をすぐ開始
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args.Length > 0 && args[0] == "1" ? 1 : 0));
        }
    }
}
