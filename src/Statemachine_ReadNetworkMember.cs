/*
 * Discovers powerline devices reachable through one network interface by running the plctool
 * command and scraping its text output into a tree of BelvirenDeviceInfoFormat entries keyed by
 * MAC. statemachine_ReadNetworkMember_run drives a three-state loop: the local state lists the
 * devices seen directly, then the remote state asks each of them for the devices on its network
 * and stores those in that entry's remote dictionary. analysis_key_value finds each key in the
 * output and hands the rest of the line to a callback. analysis_dev_callback in turn runs more
 * plctool queries per device and fills the entry chosen through the shared fields selected_dic and
 * selected_devInfo. Everything runs synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;


namespace BELVIREN
{
    class Statemachine_ReadNetworkMember
    {
        #region definition
        /// <summary>
        /// Interface number passed to every plctool call as -i; set at the start of each run.
        /// </summary>
        int network_interface_idx = 0;
        /// <summary>
        /// Current state name; statemachine_run dispatches on it and each state method assigns the
        /// next one.
        /// </summary>
        string state = null;

        private const string STATE_NETWORKINTERFACE_READ_LOCAL = "STATE_NETWORKINTERFACE_READ_LOCAL";
        private const string STATE_NETWORKINTERFACE_READ_REMOTE = "STATE_NETWORKINTERFACE_READ_REMOTE";
        private const string STATE_NETWORKINTERFACE_END = "STATE_NETWORKINTERFACE_END";

        /// <summary>
        /// An NMK read from a device equal to this string is labelled HomePlugAV, and its length
        /// sets how many characters of NMK and DAK values are kept.
        /// </summary>
        private const string DEFAULT_NMK = "50:D3:E4:93:3F:85:5B:70:40:78:4D:F8:15:AA:8D:B7";
        /// <summary>
        /// Only MACs beginning with this prefix get an entry and further queries.
        /// </summary>
        private const string CALTETO_MAC_PREFIX = "68:8D:B6";
        private const string KEY_NIC = "nic";
        /* METHOD USE */

        public EventHandler onStatemachineBegin = null;
        /// <summary>
        /// Raised with the finished networkInfo dictionary as sender.
        /// </summary>
        public EventHandler onStatemachineEnd = null;
        /// <summary>
        /// onStatemachineFindDev and onStatemachineLogStatus pass a message string as sender.
        /// </summary>
        public EventHandler onStatemachineFindDev = null;
        public EventHandler onStatemachineLogStatus = null;

        /* RESULT */
        Dictionary<string, BelvirenDeviceInfoFormat> networkInfo;

        /* Analysis need */
        public delegate void KEY_VALUE_CALLBACK(string key, string value);
        /// <summary>
        /// Dictionary that analysis_dev_callback adds devices to; each state method points it at
        /// networkInfo or at one device's remote dictionary before parsing.
        /// </summary>
        Dictionary<string, BelvirenDeviceInfoFormat> selected_dic = null;
        /// <summary>
        /// Entry that analysis_device_info_callback and the version lambda write into: the device
        /// most recently added by analysis_dev_callback.
        /// </summary>
        BelvirenDeviceInfoFormat selected_devInfo = null;
        #endregion

        #region 解析
        /// <summary>
        /// Passes the rest of the line after every occurrence of key, even inside longer words, to
        /// _callback, skipping idx_after_key characters and dropping the last character before the
        /// newline. Example: in "NMK AB\r\n" with idx_after_key 1, value_start_idx is 4, the
        /// newline is at 7, length is 7-4-1 = 2, so "AB". A key with no newline after it gives a
        /// negative length and Substring throws.
        /// </summary>
        private void analysis_key_value(string source, string key, int idx_after_key, KEY_VALUE_CALLBACK _callback)
        {
            int start_new_line_idx = -1;

            // Each search restarts one past the previous hit, so repeated keys are all reported in
            // order.
            while ((start_new_line_idx = source.IndexOf(key, start_new_line_idx + 1)) != -1)
            {
                int end_new_line_idx = source.IndexOf('\n', start_new_line_idx);

                int value_start_idx = start_new_line_idx + key.Length + idx_after_key;
                int value_length = end_new_line_idx - value_start_idx - /* Remove */1;

                String value = source.Substring(value_start_idx,  value_length);

                _callback(key, value);

            }
        }

        /// <summary>
        /// Stores one parsed field into selected_devInfo by key; unknown keys are ignored.
        /// </summary>
        private void analysis_device_info_callback(string key, string value)
        {
            switch (key) {
                case "NMK":
                    // Trailing text past DEFAULT_NMK.Length is dropped; a shorter value makes
                    // Substring throw.
                    selected_devInfo.NMK_HEX = value.Substring(0, DEFAULT_NMK.Length);

                    if (selected_devInfo.NMK_HEX == DEFAULT_NMK)
                    {
                        selected_devInfo.NMK_STR = "HomePlugAV";
                    }
                    else
                    {
                        selected_devInfo.NMK_STR = "";
                    }
                    break;
                case "DAK":
                    selected_devInfo.DAK_HEX = value.Substring(0, DEFAULT_NMK.Length);
                    break;
                case "CCo":
                    selected_devInfo.CCO_role = value;
                    break;
                case "MDU":
                    selected_devInfo.MDU_role = value;
                    break;
                case "SNID":
                    selected_devInfo.SNID = value;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Non-matching MACs are only logged; a matching one gets a fresh entry in selected_dic,
        /// replacing any earlier entry for that MAC, which three plctool queries then fill.
        /// </summary>
        private void analysis_dev_callback(string key, string value) {

            // Only the value's start is checked for the 68:8D:B6 prefix; a shorter value throws.
            if (value.Substring(0, CALTETO_MAC_PREFIX.Length).IndexOf(CALTETO_MAC_PREFIX) == -1)
            {
                // Found But not CALTETO Device
                onStatemachineLogStatus?.Invoke("Found " + value + ", not CALTETO Device.", null);
                return;
            }

            selected_dic[value] = new BelvirenDeviceInfoFormat();

            // Must be set before the parses below, because their callbacks write through
            // selected_devInfo.
            selected_devInfo = selected_dic[value];

            {
                String exec_main = "plctool";
                String exec_options = String.Format("-i {0} -I {1}", network_interface_idx, value);

                String exec_result = ExecuteCommand(exec_main, exec_options);


                // Each key is parsed separately; every matching line overwrites the field, so the
                // last match wins.
                analysis_key_value(exec_result, "NMK", 1, analysis_device_info_callback);
                analysis_key_value(exec_result, "CCo", 1, analysis_device_info_callback);
                analysis_key_value(exec_result, "MDU", 1, analysis_device_info_callback);
                analysis_key_value(exec_result, "DAK", 1, analysis_device_info_callback);


                // Firmware Version
                exec_options = String.Format("-i {0} -r {1}", network_interface_idx, value);
                exec_result = ExecuteCommand(exec_main, exec_options);

                // The MAC itself is the key here: the text after it on its line becomes the
                // version.
                analysis_key_value(exec_result, value, 1, (string _key, string _value) => {
                    selected_devInfo.version = _value;
                });


                // SNID
                exec_options = String.Format("-i {0} -m {1}", network_interface_idx, value); 
                exec_result = ExecuteCommand(exec_main, exec_options);

                // SNID is read three characters past the key instead of one.
                analysis_key_value(exec_result, "SNID", 3, analysis_device_info_callback);
            }
        }
        #endregion
        #region STATE
        /// <summary>
        /// Lists devices directly reachable on the interface (plctool -I without a MAC) into
        /// networkInfo, logs each one and always moves to next_state_ok.
        /// </summary>
        private void read_network_local(string next_state_ok, string next_state_failed) {

            /* Net work */
            String exec_main = "plctool";
            String exec_options = String.Format("-i {0} -I", network_interface_idx);
            selected_dic = networkInfo;

            String exec_result = ExecuteCommand(exec_main, exec_options);

            // analysis_dev_callback runs during this parse and re-targets selected_devInfo for
            // each MAC.
            analysis_key_value(exec_result, "MAC", 1, analysis_dev_callback);

            foreach(String dev_mac in selected_dic.Keys.ToList()) {
                onStatemachineFindDev?.Invoke("Find Local Device: " + dev_mac, null);
            }

            state = next_state_ok;
        }

        /// <summary>
        /// For each local device, plctool -m lists the members of its network, and they are stored
        /// in that device's remote dictionary.
        /// </summary>
        private void read_network_remote(string next_state_ok, string next_state_failed) {

            foreach (string net_mac in networkInfo.Keys.ToList()) {
                Console.WriteLine("FIND NETWORK: " + net_mac );

                selected_dic = networkInfo[net_mac].remote;

                String exec_main = "plctool";
                String exec_options = String.Format("-i {0} -m {1}", network_interface_idx, net_mac);

                String exec_result = ExecuteCommand(exec_main, exec_options);

                // Here the address starts three characters after "MAC", not one as in the local
                // listing.
                analysis_key_value(exec_result, "MAC", 3, analysis_dev_callback);

                foreach (String dev_mac in selected_dic.Keys.ToList()) {
                    onStatemachineFindDev?.Invoke("Find remote Device: " + dev_mac , null);
                }
            }

            state = next_state_ok;
        }
        #endregion
        #region Statemachine
        /// <summary>
        /// networkInfo starts empty, so results of an earlier run are not merged; the call blocks
        /// until END.
        /// </summary>
        public void statemachine_ReadNetworkMember_run(int _network_interface) {
            networkInfo = new Dictionary<string, BelvirenDeviceInfoFormat>();

            network_interface_idx = _network_interface;
            state = STATE_NETWORKINTERFACE_READ_LOCAL;

            // start event
            onStatemachineBegin?.Invoke(null, null);

            // state machine
            while (true) {

                if (statemachine_run())
                    break;
            }

            // fihish event
            onStatemachineEnd?.Invoke(networkInfo, null);
        }
        /// <summary>
        /// Runs one step and returns true only once the state is END.
        /// </summary>
        bool statemachine_run() {
            bool ret = false;

            switch (state) {
                case STATE_NETWORKINTERFACE_READ_LOCAL:
                        read_network_local(STATE_NETWORKINTERFACE_READ_REMOTE, STATE_NETWORKINTERFACE_END);
                    break;
                case STATE_NETWORKINTERFACE_READ_REMOTE:
                        read_network_remote(STATE_NETWORKINTERFACE_END, STATE_NETWORKINTERFACE_END);
                    break;
                case STATE_NETWORKINTERFACE_END:
                    ret = true;
                    break;
            }

            return ret;
        }
        #endregion
        #region others
        /// <summary>
        /// Prints each key, then recurses into its remote dictionary, so a device prints before its
        /// remote members.
        /// </summary>
        void DFS_log(Dictionary<string, BelvirenDeviceInfoFormat> dic) {
            foreach(String key in dic.Keys.ToList()){
                Console.WriteLine("+++++++ " + key);
                DFS_log(dic[key].remote);
            }
        }
        #endregion
        #region Execution File
        /// <summary>
        /// Starts the tool without a shell and returns its whole standard output; ReadToEnd blocks
        /// until the tool closes the stream, and the exit code is not read.
        /// </summary>
        public string ExecuteCommand(string command, string arguments)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = command,
                Arguments = arguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var process = new Process
            {
                StartInfo = processStartInfo
            };

            using (process)
            {
                process.Start();
                using (StreamReader reader = process.StandardOutput)
                {
                    return reader.ReadToEnd();
                }
            }
        }
        #endregion
    }
}
