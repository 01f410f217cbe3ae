using System;
using System.Linq;
using System.Windows.Forms;

namespace BelroNor
{
    static class Program
    {
        // Runs the window that serves the three pipes; -verbose turns on the pipes' verbose logging.
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(args.Contains("-verbose")));
        }
    }
}
