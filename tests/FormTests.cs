using System;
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
            string[] nics_lines = run_tool("nics", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            using (Belviren_Config_Application form = new Belviren_Config_Application())
            {
                form.Show();
                Application.DoEvents();

                ComboBox combo = find<ComboBox>(form, "combo_network_interface");

                Assert.Equal(nics_lines.Length, combo.Items.Count);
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

                Assert.Single(tree.Nodes);
                Assert.Equal(new[] { "68:8D:B6:00:00:02", "68:8D:B6:00:00:03" }, local_node.Nodes.Cast<TreeNode>().Select(node => node.Name));
                Assert.Contains("NMK: HomePlugAV", local_node.Text);
                Assert.Contains("Found 00:B0:52:00:00:04, not CALTETO Device.", find<TextBox>(form, "text_log").Text);
            }
        }
    }
}
