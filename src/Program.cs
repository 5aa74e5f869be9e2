/*
 * Starts the application: enables visual styles, then runs the configuration form until it closes.
 */
using System;
using System.Windows.Forms;

namespace BELVIREN
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Belviren_Config_Application());
        }
    }
}
