using System;
using System.Windows.Forms;

namespace BulkADManager
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form must be created after the two calls above, because visual styles and text
            // rendering settings apply only to windows created afterwards.
            Application.Run(new ADToolForm());
        }
    }
}
