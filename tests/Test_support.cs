using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BELVIREN.Tests
{
    /// <summary>
    /// A fresh network for the plctool stand-in, the tools run, and the form driven as a user does.
    /// </summary>
    static class Test_support
    {
        /// <summary>
        /// Each line: "mac local|remote firmware-version pass-phrase", as in stubs/devices.txt.
        /// </summary>
        public static void use_devices(params string[] lines)
        {
            string dir = Path.Combine(Path.GetTempPath(), "plc-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "devices.txt"), lines);
            Environment.SetEnvironmentVariable("PLC_DEVICES", dir);
        }

        public static string run_tool(string command, string arguments)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(command, arguments)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            using (Process process = Process.Start(processStartInfo))
            {
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result;
            }
        }

        public static T find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void pump_until(Func<bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(60);

            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// Shows a new form, clicks Read and pumps until the tree is filled.
        /// </summary>
        public static Belviren_Config_Application read_through_form()
        {
            Belviren_Config_Application form = new Belviren_Config_Application();
            form.Show();

            TreeView tree = find<TreeView>(form, "tree_network");
            find<Button>(form, "button_read").PerformClick();
            pump_until(() => tree.Nodes.Count > 0);

            return form;
        }
    }
}
