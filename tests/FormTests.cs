using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Later tests set process-wide environment variables, and the forms share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELVIREN.Tests
{
    public class FormTests
    {
        static string run_tool(string command, string arguments)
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

        [Fact]
        public void Load_lists_the_interfaces_that_nics_prints()
        {
            string[] nics_lines = run_tool("nics", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            using (Belviren_Config_Application form = new Belviren_Config_Application())
            {
                form.Show();
                Application.DoEvents();

                ComboBox combo = (ComboBox)form.Controls.Find("combo_network_interface", true).Single();

                Assert.Equal(nics_lines.Length, combo.Items.Count);
                Assert.Equal(int.Parse(nics_lines[0].Trim().Split(' ')[0]), ((Network_interface_info)combo.SelectedItem).idx);
            }
        }
    }
}
