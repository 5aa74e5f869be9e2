/*
 * Lets the user read a powerline network's adapters and write a shared pass phrase and CCo/MDU
 * roles back to them, through a read and a write state machine. On load the interface combo is
 * filled from the "nics" command output. Read runs the read machine on a pool thread; its end
 * event hands back a dictionary keyed by local MAC that becomes network_info and the two-level
 * tree. Write copies one local adapter's entry, narrows its remotes by the command choice, sets
 * roles, and starts the write machine with a timed cancellation token. State machine events are
 * marshalled to the UI thread; begin disables both buttons and end re-enables them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BELVIREN
{
    /// <summary>
    /// Combo item pair: fill_combo shows Key through DisplayMember, and selected_value reads Value
    /// back as the enum's int.
    /// </summary>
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

    /// <summary>
    /// One parsed line of the nics output; idx is what both state machines take, and the combo text
    /// is built in combo_network_interface_Format.
    /// </summary>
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

    /// <summary>
    /// Values run on across the three enums (1–3, 4–6, 7–9), and no _END member is added to any
    /// combo.
    /// </summary>
    public enum EnumCommandItem
    {
        COMMAND_ITEM_SINGLE = 1,
        COMMAND_ITEM_1_1,
        COMMAND_ITEM_1_N,
        COMMAND_ITEM_END,
    };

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
        /// These values are not seconds; button_write_Click maps them to 20, 30 or 60.
        /// </summary>
        WAITTIME_ITEM_20 = 7,
        WAITTIME_ITEM_30,
        WAITTIME_ITEM_60,
        WAITTIME_ITEM_END,
    };

    /// <summary>
    /// One adapter's settings held as text; in the read tree only top-level entries use remote,
    /// since the tree is built two levels deep.
    /// </summary>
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

        public BelvirenDeviceInfoFormat()
        {
            remote = new Dictionary<string, BelvirenDeviceInfoFormat>();
        }

        /// <summary>
        /// Used on the write path so the config can be edited without changing the entries held in
        /// network_info.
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
        /// <summary>
        /// Both machines share statemachine_begin and statemachine_log_status, so a run of either
        /// one disables both buttons.
        /// </summary>
        Statemachine_ReadNetworkMember statemachine_read = new Statemachine_ReadNetworkMember();
        Statemachine_WriteNetworkMember statemachine_write = new Statemachine_WriteNetworkMember();

        /* Each adapter's write gets the chosen wait time before it is cancelled */
        CancellationTokenSource write_cancel = null;
        /// <summary>
        /// Set in button_write_Click before the run starts, then read in statemachine_write_begin,
        /// so the timeout counts from when the write begins, not from the click.
        /// </summary>
        int write_wait_seconds = 0;

        /* RESULT of the last read, keyed by local MAC */
        Dictionary<string, BelvirenDeviceInfoFormat> network_info = null;
        #endregion

        #region Init
        public Belviren_Config_Application()
        {
            // Must run first: the combos and tree used below are created here.
            InitializeComponent();

            statemachine_read.onStatemachineBegin += statemachine_begin;
            // FindDev goes to the log handler, so its sender must be a string like every other log
            // event.
            statemachine_read.onStatemachineFindDev += statemachine_log_status;
            statemachine_read.onStatemachineLogStatus += statemachine_log_status;
            statemachine_read.onStatemachineEnd += statemachine_read_end;

            statemachine_write.onStatemachineBegin += statemachine_begin;
            statemachine_write.onStatemachineLogStatus += statemachine_log_status;
            statemachine_write.onStatemachineWriteBegin += statemachine_write_begin;
            statemachine_write.onStatemachineWriteFinished += statemachine_write_finished;
            statemachine_write.onStatemachineEnd += statemachine_write_end;

            fill_combo(combo_command,
                new ComboBox_key_value("Single", (int)EnumCommandItem.COMMAND_ITEM_SINGLE),
                new ComboBox_key_value("1-1", (int)EnumCommandItem.COMMAND_ITEM_1_1),
                new ComboBox_key_value("1-N", (int)EnumCommandItem.COMMAND_ITEM_1_N));
            fill_combo(combo_cco_role,
                new ComboBox_key_value("Disable", (int)EnumCcoRoleItem.CCO_ROLE_ITEM_DISABLE),
                new ComboBox_key_value("Master", (int)EnumCcoRoleItem.CCO_ROLE_ITEM_MASTER),
                new ComboBox_key_value("Slave", (int)EnumCcoRoleItem.CCO_ROLE_ITEM_SLAVE));
            fill_combo(combo_wait_time,
                new ComboBox_key_value("20 s", (int)EnumWaitTimeItem.WAITTIME_ITEM_20),
                new ComboBox_key_value("30 s", (int)EnumWaitTimeItem.WAITTIME_ITEM_30),
                new ComboBox_key_value("60 s", (int)EnumWaitTimeItem.WAITTIME_ITEM_60));
        }

        /// <summary>
        /// Selecting index 0 means selected_value never sees a null SelectedItem for these filled
        /// combos.
        /// </summary>
        static void fill_combo(ComboBox combo, params ComboBox_key_value[] items)
        {
            combo.DisplayMember = "Key";
            combo.ValueMember = "Value";
            combo.Items.AddRange(items);
            combo.SelectedIndex = 0;
        }

        static int selected_value(ComboBox combo)
        {
            // Throws if nothing is selected, since the cast of null SelectedItem to the
            // struct-free class gives null and .Value fails.
            return ((ComboBox_key_value)combo.SelectedItem).Value;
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
            // Runs on the UI thread during Load; the result text is parsed line by line below.
            string exec_result = statemachine_read.ExecuteCommand("nics", "");

            // Splitting on both CR and LF with RemoveEmptyEntries keeps CRLF endings from
            // producing blank lines.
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
            // Gives text such as "3: USB Ethernet Adapter (AA:BB:CC:DD:EE:FF)".
            e.Value = info.idx + ": " + info.description + " (" + info.mac_address + ")";
        }
        #endregion

        #region Read
        private void button_read_Click(object sender, EventArgs e)
        {
            Network_interface_info network_interface = (Network_interface_info)combo_network_interface.SelectedItem;

            // Null when the nics output gave no interfaces.
            if (network_interface == null)
            {
                log_append("No network interface to read from.");
                return;
            }

            // The read runs off the UI thread; its results come back only through the events wired
            // in the constructor.
            Task.Run(() => statemachine_read.statemachine_ReadNetworkMember_run(network_interface.idx));
        }

        /// <summary>
        /// The sender is the read tree: a top-level node per local adapter, a child per remote, each
        /// node keyed by its MAC.
        /// </summary>
        void statemachine_read_end(object sender, EventArgs e)
        {
            // The end event is raised from the read task, so the tree is rebuilt on the UI thread.
            BeginInvoke(new Action(() =>
            {
                network_info = (Dictionary<string, BelvirenDeviceInfoFormat>)sender;

                tree_network.BeginUpdate();
                tree_network.Nodes.Clear();

                foreach (KeyValuePair<string, BelvirenDeviceInfoFormat> local in network_info)
                {
                    // Nodes.Add(key, text) sets each node's Name to the MAC, which
                    // button_write_Click uses as the network_info key and
                    // statemachine_write_finished searches for.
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
            // NMK_STR is shown when it is non-empty, otherwise NMK_HEX.
            return mac
                + "  NMK: " + (string.IsNullOrEmpty(info.NMK_STR) ? info.NMK_HEX : info.NMK_STR)
                + "  DAK: " + info.DAK_HEX
                + "  CCo: " + info.CCO_role
                + "  MDU: " + info.MDU_role
                + "  FW: " + info.version
                + "  SNID: " + info.SNID;
        }
        #endregion

        #region Write
        /// <summary>
        /// The selected node picks the adapters: its local adapter is the node itself or its parent.
        /// The read tree stays as read; the config is a copy.
        /// </summary>
        private void button_write_Click(object sender, EventArgs e)
        {
            TreeNode selected_node = tree_network.SelectedNode;

            if (network_info == null || selected_node == null)
            {
                log_append("Read the network and select an adapter first.");
                return;
            }

            // The tree has two levels, so a remote node's parent is its local adapter and a
            // top-level node has a null parent.
            TreeNode local_node = selected_node.Parent ?? selected_node;
            string local_mac = local_node.Name;
            BelvirenDeviceInfoFormat config = new BelvirenDeviceInfoFormat(network_info[local_mac]);

            switch ((EnumCommandItem)selected_value(combo_command))
            {
                case EnumCommandItem.COMMAND_ITEM_SINGLE:
                    // Single writes only the local adapter.
                    config.remote.Clear();
                    break;
                case EnumCommandItem.COMMAND_ITEM_1_1:
                    // 1-1 needs a remote node; a top-level selection is refused before anything is
                    // written.
                    if (selected_node == local_node)
                    {
                        log_append("1-1: select a remote adapter.");
                        return;
                    }

                    // Keeps only the chosen remote; 1-N has no case, so every remote read under
                    // this adapter stays in the config.
                    BelvirenDeviceInfoFormat selected_remote = config.remote[selected_node.Name];
                    config.remote.Clear();
                    config.remote[selected_node.Name] = selected_remote;
                    break;
            }

            // These defaults stand for Disable, the one role item without a case below.
            string local_cco = "Auto", local_mdu = "N/A", remote_cco = "Auto", remote_mdu = "N/A";

            switch ((EnumCcoRoleItem)selected_value(combo_cco_role))
            {
                case EnumCcoRoleItem.CCO_ROLE_ITEM_MASTER:
                    // Master makes the local adapter always CCo and every remote never; Slave
                    // mirrors it.
                    local_cco = "Always"; local_mdu = "Master"; remote_cco = "Never"; remote_mdu = "Slave";
                    break;
                case EnumCcoRoleItem.CCO_ROLE_ITEM_SLAVE:
                    local_cco = "Never"; local_mdu = "Slave"; remote_cco = "Always"; remote_mdu = "Master";
                    break;
            }

            config.NMK_STR = text_pass_phrase.Text;
            config.CCO_role = local_cco;
            config.MDU_role = local_mdu;

            // The keys are snapshotted so the loop can replace entries in config.remote while
            // iterating.
            foreach (string remote_mac in config.remote.Keys.ToList())
            {
                // A fresh copy per remote is needed because the copy constructor shares remote
                // objects with network_info; editing them in place would change the read data.
                BelvirenDeviceInfoFormat remote = new BelvirenDeviceInfoFormat(config.remote[remote_mac]);
                remote.NMK_STR = text_pass_phrase.Text;
                remote.CCO_role = remote_cco;
                remote.MDU_role = remote_mdu;
                config.remote[remote_mac] = remote;
            }

            switch ((EnumWaitTimeItem)selected_value(combo_wait_time))
            {
                case EnumWaitTimeItem.WAITTIME_ITEM_30:
                    write_wait_seconds = 30;
                    break;
                case EnumWaitTimeItem.WAITTIME_ITEM_60:
                    write_wait_seconds = 60;
                    break;
                default:
                    // Covers the 20 s item as well as any unexpected value.
                    write_wait_seconds = 20;
                    break;
            }

            // A new source per write; nothing cancels it until statemachine_write_begin schedules
            // the timeout.
            write_cancel = new CancellationTokenSource();

            // The interface index is taken from the combo's current selection, and local_mac from
            // the tree node.
            statemachine_write.statemachine_WriteNetworkMember_run(((Network_interface_info)combo_network_interface.SelectedItem).idx, write_cancel.Token, local_mac, config);
        }

        void statemachine_write_begin(object sender, EventArgs e)
        {
            // Starts the countdown once the state machine reports the write has begun; after
            // write_wait_seconds the token passed at start is cancelled.
            write_cancel.CancelAfter(TimeSpan.FromSeconds(write_wait_seconds));
        }

        void statemachine_write_finished(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                // The sender is an adapter MAC; searching all levels finds it as a local or remote
                // node and colours it green as written.
                foreach (TreeNode node in tree_network.Nodes.Find((string)sender, true))
                {
                    node.ForeColor = Color.Green;
                }
            }));
        }

        void statemachine_write_end(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() => set_buttons_enabled(true)));
        }
        #endregion

        #region Statemachine events
        /// <summary>
        /// Disabling both buttons keeps a read and a write from being started while a run is in
        /// progress.
        /// </summary>
        void statemachine_begin(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() => set_buttons_enabled(false)));
        }

        void statemachine_log_status(object sender, EventArgs e)
        {
            // The sender carries the message text; log_append handles the thread switch.
            log_append((string)sender);
        }

        void set_buttons_enabled(bool enabled)
        {
            button_read.Enabled = enabled;
            button_write.Enabled = enabled;
        }
        #endregion

        #region Log
        /// <summary>
        /// Appends a line to the log; callable from any thread.
        /// </summary>
        void log_append(string text)
        {
            // When called off the UI thread, the call re-posts itself to the UI thread and
            // returns, so the append below only runs there.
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
