using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BELVIREN
{
    public class ComboBox_key_value
    {
        public string Key { get; set; }
        public int Value { get; set; }
        public ComboBox_key_value(string key, int value)
        {
            this.Key = key;
            this.Value = value;
        }
    }

    public class Network_interface_info
    {
        public int idx;
        public string mac_address;
        public string description;
        public Network_interface_info(
            int _idx,
            string _mac_address,
            string _description)
        {
            this.idx = _idx;
            this.mac_address = _mac_address;
            this.description = _description;
        }
    }

    public enum EnumCommandItem
    {
        COMMAND_ITEM_SINGLE = 1,
        COMMAND_ITEM_1_1,
        COMMAND_ITEM_1_N,
        COMMAND_ITEM_END,
    };

    /// <summary>
    /// Numbering starts at 4, continuing after EnumCommandItem's END, so values from the two enums
    /// never overlap.
    /// </summary>
    public enum EnumCcoRoleItem
    {
        CCO_ROLE_ITEM_DISABLE = 4,
        CCO_ROLE_ITEM_MASTER,
        CCO_ROLE_ITEM_SLAVE,
        CCO_ROLE_ITEM_END,
    };

    public enum EnumWaitTimeItem
    {
        /// <summary>
        /// Starts at 7, following EnumCcoRoleItem's END, keeping all item values distinct.
        /// </summary>
        WAITTIME_ITEM_20 = 7,
        WAITTIME_ITEM_30,
        WAITTIME_ITEM_60,
        WAITTIME_ITEM_END,
    };

    public class BelvirenDeviceInfoFormat
    {
        public string CCO_role;
        public string MDU_role;
        public string NMK_HEX;
        public string NMK_STR;
        public string DAK_HEX;
        public string version;
        public string SNID;
        public Dictionary<string, BelvirenDeviceInfoFormat> remote;

        /// <summary>
        /// Starts with an empty remote map, so callers can add entries without a null check.
        /// </summary>
        public BelvirenDeviceInfoFormat()
        {
            remote = new Dictionary<string, BelvirenDeviceInfoFormat>();
        }

        /// <summary>
        /// Throws if source is null; a null source.remote also throws here.
        /// </summary>
        public BelvirenDeviceInfoFormat(BelvirenDeviceInfoFormat source)
        {
            this.CCO_role = source.CCO_role;
            this.MDU_role = source.MDU_role;
            this.NMK_HEX = source.NMK_HEX;
            this.NMK_STR = source.NMK_STR;
            this.DAK_HEX = source.DAK_HEX;
            this.version = source.version;
            this.SNID = source.SNID;

            // Shallow copy: the new dictionary has its own key set, but its values are the same
            // BelvirenDeviceInfoFormat objects as in source, so editing a remote entry shows
            // through both copies.
            this.remote = new Dictionary<string, BelvirenDeviceInfoFormat>(source.remote);
        }
    }

    public partial class Belviren_Config_Application : Form
    {
        #region definition
        Statemachine_ReadNetworkMember statemachine_read = new Statemachine_ReadNetworkMember();

        /* RESULT of the last read, keyed by local MAC */
        Dictionary<string, BelvirenDeviceInfoFormat> network_info = null;
        #endregion

        #region Init
        public Belviren_Config_Application()
        {
            InitializeComponent();

            statemachine_read.onStatemachineBegin += statemachine_begin;
            statemachine_read.onStatemachineFindDev += statemachine_log_status;
            statemachine_read.onStatemachineLogStatus += statemachine_log_status;
            statemachine_read.onStatemachineEnd += statemachine_read_end;
        }

        private void Belviren_Config_Application_Load(object sender, EventArgs e)
        {
            list_network_interfaces();
        }

        /// <summary>
        /// nics prints one interface a line: index MAC IP name description...; the index is what
        /// plctool's -i takes.
        /// </summary>
        void list_network_interfaces()
        {
            string exec_result = statemachine_read.ExecuteCommand("nics", "");

            foreach (string line in exec_result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                combo_network_interface.Items.Add(new Network_interface_info(int.Parse(fields[0]), fields[1], string.Join(" ", fields.Skip(4))));
            }

            if (combo_network_interface.Items.Count > 0)
                combo_network_interface.SelectedIndex = 0;
        }

        private void combo_network_interface_Format(object sender, ListControlConvertEventArgs e)
        {
            Network_interface_info info = (Network_interface_info)e.ListItem;
            e.Value = info.idx + ": " + info.description + " (" + info.mac_address + ")";
        }
        #endregion

        #region Read
        private void button_read_Click(object sender, EventArgs e)
        {
            Network_interface_info network_interface = (Network_interface_info)combo_network_interface.SelectedItem;

            if (network_interface == null)
            {
                log_append("No network interface to read from.");
                return;
            }

            Task.Run(() => statemachine_read.statemachine_ReadNetworkMember_run(network_interface.idx));
        }

        /// <summary>
        /// The sender is the read tree: a top-level node per local adapter, a child per remote, each
        /// node keyed by its MAC.
        /// </summary>
        void statemachine_read_end(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                network_info = (Dictionary<string, BelvirenDeviceInfoFormat>)sender;

                tree_network.BeginUpdate();
                tree_network.Nodes.Clear();

                foreach (KeyValuePair<string, BelvirenDeviceInfoFormat> local in network_info)
                {
                    TreeNode local_node = tree_network.Nodes.Add(local.Key, device_text(local.Key, local.Value));

                    foreach (KeyValuePair<string, BelvirenDeviceInfoFormat> remote in local.Value.remote)
                    {
                        local_node.Nodes.Add(remote.Key, device_text(remote.Key, remote.Value));
                    }
                }

                tree_network.ExpandAll();
                tree_network.EndUpdate();

                set_buttons_enabled(true);
            }));
        }

        static string device_text(string mac, BelvirenDeviceInfoFormat info)
        {
            return mac
                + "  NMK: " + (string.IsNullOrEmpty(info.NMK_STR) ? info.NMK_HEX : info.NMK_STR)
                + "  DAK: " + info.DAK_HEX
                + "  CCo: " + info.CCO_role
                + "  MDU: " + info.MDU_role
                + "  FW: " + info.version
                + "  SNID: " + info.SNID;
        }
        #endregion

        #region Statemachine events
        void statemachine_begin(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() => set_buttons_enabled(false)));
        }

        void statemachine_log_status(object sender, EventArgs e)
        {
            log_append((string)sender);
        }

        void set_buttons_enabled(bool enabled)
        {
            button_read.Enabled = enabled;
        }
        #endregion

        #region Log
        /// <summary>
        /// Appends a line to the log; callable from any thread.
        /// </summary>
        void log_append(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(log_append), text);
                return;
            }

            text_log.AppendText(text + Environment.NewLine);
        }
        #endregion
    }
}
