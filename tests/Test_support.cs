using System;
using System.Collections.Generic;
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
        /// Each line: "mac local|remote firmware-version pass-phrase", as in stubs/devices.txt. The
        /// stand-in makes the adapters' PIBs at once; flashes take no time unless a test says so.
        /// </summary>
        public static string use_devices(params string[] lines)
        {
            string dir = Path.Combine(Path.GetTempPath(), "plc-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "devices.txt"), lines);
            Environment.SetEnvironmentVariable("PLC_DEVICES", dir);
            Environment.SetEnvironmentVariable("PLC_FLASH_SECONDS", "0");
            run_tool("plctool", "-i 0 -I");
            return dir;
        }

        /// <summary>
        /// The adapters' PIB files, to tell whether any changed.
        /// </summary>
        public static string[] adapters(string dir)
        {
            return Directory.GetFiles(dir, "*.pib").OrderBy(file => file).Select(file => file + " " + Convert.ToBase64String(File.ReadAllBytes(file))).ToArray();
        }

        public static Dictionary<string, BelvirenDeviceInfoFormat> read_network()
        {
            Dictionary<string, BelvirenDeviceInfoFormat> result = null;
            Statemachine_ReadNetworkMember reader = new Statemachine_ReadNetworkMember();
            reader.onStatemachineEnd += (sender, e) => result = (Dictionary<string, BelvirenDeviceInfoFormat>)sender;
            reader.statemachine_ReadNetworkMember_run(0);
            return result;
        }

        /// <summary>
        /// hpavkey's key for a phrase, in the colon form that the reader keeps.
        /// </summary>
        public static string nmk_of(string phrase)
        {
            string hex = run_tool("hpavkey", "-M \"" + phrase + "\"").Trim();
            return string.Join(":", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));
        }

        /// <summary>
        /// Runs a tool the way the program does, through the reader's ExecuteCommand.
        /// </summary>
        public static string run_tool(string command, string arguments)
        {
            return new Statemachine_ReadNetworkMember().ExecuteCommand(command, arguments);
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

        /// <summary>
        /// Selects the adapter's node, sets the write controls, clicks Write and pumps until the
        /// buttons are enabled again; returns the log.
        /// </summary>
        public static string write_through_form(Belviren_Config_Application form, string mac, string phrase, int command_index, int cco_role_index)
        {
            TreeView tree = find<TreeView>(form, "tree_network");
            Button button_write = find<Button>(form, "button_write");

            tree.SelectedNode = tree.Nodes.Find(mac, true).Single();
            find<TextBox>(form, "text_pass_phrase").Text = phrase;
            find<ComboBox>(form, "combo_command").SelectedIndex = command_index;
            find<ComboBox>(form, "combo_cco_role").SelectedIndex = cco_role_index;

            button_write.PerformClick();
            Application.DoEvents();
            pump_until(() => button_write.Enabled);

            return find<TextBox>(form, "text_log").Text;
        }
    }
}
