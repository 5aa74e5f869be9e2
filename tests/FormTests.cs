/*
 * Drives the configuration form as a user would and checks both what it shows and what the
 * adapters then hold. Each test sets up devices with use_devices and clicks Read through
 * read_through_form. For writes, it also selects a node and clicks Write through
 * write_through_form. Results are checked in the tree and log, and again by reading the network
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BELVIREN.Tests.Test_support;

// Later tests set process-wide environment variables, and the forms share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELVIREN.Tests
{
    public class FormTests
    {
        [Fact]
        public void Load_lists_the_interfaces_that_nics_prints()
        {
            // nics prints one line per interface, with the index first; empty lines are dropped so
            // the count can match the combo.
            string[] nics_lines = run_tool("nics", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            using (Belviren_Config_Application form = new Belviren_Config_Application())
            {
                form.Show();
                Application.DoEvents();

                ComboBox combo = find<ComboBox>(form, "combo_network_interface");

                Assert.Equal(nics_lines.Length, combo.Items.Count);
                // The first printed interface must be the selected one, matched on the index that
                // starts its line.
                Assert.Equal(int.Parse(nics_lines[0].Trim().Split(' ')[0]), ((Network_interface_info)combo.SelectedItem).idx);
            }
        }

        [Fact]
        public void Read_shows_the_reached_adapters_as_a_tree()
        {
            use_devices(
                "68:8D:B6:00:00:01 local 1.4.0.20 HomePlugAV",
                "68:8D:B6:00:00:02 remote 1.4.0.20 HomePlugAV",
                "68:8D:B6:00:00:03 remote 1.3.2.11 HomePlugAV",
                "00:B0:52:00:00:04 remote 3.3.5.12 HomePlugAV",
                "68:8D:B6:00:00:05 remote 1.4.0.20 Garage Net");

            using (Belviren_Config_Application form = read_through_form())
            {
                TreeView tree = find<TreeView>(form, "tree_network");
                TreeNode local_node = tree.Nodes["68:8D:B6:00:00:01"];

                // Only the local adapter is a root node; 03 is listed despite its firmware, while
                // 04 and 05 are not.
                Assert.Single(tree.Nodes);
                Assert.Equal(new[] { "68:8D:B6:00:00:02", "68:8D:B6:00:00:03" }, local_node.Nodes.Cast<TreeNode>().Select(node => node.Name));
                Assert.Contains("NMK: HomePlugAV", local_node.Text);
                // 04 is reported in the log rather than added to the tree.
                Assert.Contains("Found 00:B0:52:00:00:04, not CALTETO Device.", find<TextBox>(form, "text_log").Text);
            }
        }

        /// <summary>
        /// Indexes into the Command and CCo Role lists; they hold only while the form fills those
        /// combos in this order.
        /// </summary>
        const int COMMAND_SINGLE = 0, COMMAND_1_1 = 1, COMMAND_1_N = 2, CCO_ROLE_MASTER = 1;

        static readonly string[] three_adapters =
        {
            "68:8D:B6:00:00:01 local 1.4.0.20 HomePlugAV",
            "68:8D:B6:00:00:02 remote 1.4.0.20 HomePlugAV",
            "68:8D:B6:00:00:03 remote 1.4.0.20 HomePlugAV",
        };

        [Fact]
        public void Write_gives_the_local_adapter_and_its_remotes_the_new_key_and_roles()
        {
            // Remote 05 has another phrase, so the write must leave it out.
            use_devices(three_adapters.Concat(new[] { "68:8D:B6:00:00:05 remote 1.4.0.20 Garage Net" }).ToArray());

            using (Belviren_Config_Application form = read_through_form())
            {
                write_through_form(form, "68:8D:B6:00:00:01", "Office Net 42", COMMAND_1_N, CCO_ROLE_MASTER);
            }

            string nmk = nmk_of("Office Net 42");
            // Read back directly rather than from the form, so the check sees what the adapters
            // now hold.
            BelvirenDeviceInfoFormat local = read_network()["68:8D:B6:00:00:01"];

            // Master on the local adapter gives it CCo Always and MDU Master, and gives each
            // remote Never and Slave, all with the new key.
            Assert.Equal(new[] { "Always", "Master", nmk }, new[] { local.CCO_role, local.MDU_role, local.NMK_HEX });
            Assert.Equal(new[] { "68:8D:B6:00:00:02", "68:8D:B6:00:00:03" }, local.remote.Keys);
            Assert.All(local.remote.Values, remote => Assert.Equal(new[] { "Never", "Slave", nmk }, new[] { remote.CCO_role, remote.MDU_role, remote.NMK_HEX }));

            string program_folder = Path.GetDirectoryName(new Uri(typeof(Belviren_Config_Application).Assembly.CodeBase).LocalPath);
            // No PIB file may remain anywhere under the parent of the program's folder after the
            // write.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(program_folder), "*.pib", SearchOption.AllDirectories));
        }

        [Fact]
        public void Write_command_picks_the_adapters_written()
        {
            // Single: the local adapter alone.
            use_devices(three_adapters);
            using (Belviren_Config_Application form = read_through_form())
            {
                write_through_form(form, "68:8D:B6:00:00:01", "HomePlugAV", COMMAND_SINGLE, CCO_ROLE_MASTER);
            }
            // Single writes the local adapter alone; both remotes keep Auto.
            Assert.Equal(new[] { "Always", "Auto", "Auto" }, cco_roles(read_network()));

            // 1-1: the local adapter and the selected remote.
            use_devices(three_adapters);
            using (Belviren_Config_Application form = read_through_form())
            {
                write_through_form(form, "68:8D:B6:00:00:03", "HomePlugAV", COMMAND_1_1, CCO_ROLE_MASTER);
            }
            // 1-1 writes the local adapter and remote 03; the unselected 02 keeps Auto.
            Assert.Equal(new[] { "Always", "Auto", "Never" }, cco_roles(read_network()));

            // 1-1 with the local adapter selected: nothing is written.
            use_devices(three_adapters);
            using (Belviren_Config_Application form = read_through_form())
            {
                // The refusal is only logged; the buttons come back enabled, so the helper
                // returns.
                Assert.Contains("select a remote adapter", write_through_form(form, "68:8D:B6:00:00:01", "HomePlugAV", COMMAND_1_1, CCO_ROLE_MASTER));
            }
            Assert.Equal(new[] { "Auto", "Auto", "Auto" }, cco_roles(read_network()));
        }

        /// <summary>
        /// The CCo roles of 68:8D:B6:00:00:01 and of its remotes 02 and 03.
        /// </summary>
        static string[] cco_roles(Dictionary<string, BelvirenDeviceInfoFormat> network)
        {
            BelvirenDeviceInfoFormat local = network["68:8D:B6:00:00:01"];
            return new[] { local.CCO_role, local.remote["68:8D:B6:00:00:02"].CCO_role, local.remote["68:8D:B6:00:00:03"].CCO_role };
        }
    }
}
