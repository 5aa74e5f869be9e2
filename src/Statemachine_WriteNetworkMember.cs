/*
 * Writes a configuration to one local powerline device and its remote members by editing each
 * device's parameter file (PIB) with command-line tools. statemachine_WriteNetworkMember_run loops
 * over statemachine_run. That method first saves a PIB per device into the program's folder, then
 * edits and writes back each remote device, then the local one, and finally deletes every .pib
 * file in that folder. The remote and local writes run as background async work that sets the
 * shared state field when done; meanwhile the loop sits in a waiting state that sleeps a second
 * per pass. The cancellation token is checked by the loop and while the final write tool runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Threading;


namespace BELVIREN
{
    class Statemachine_WriteNetworkMember
    {
        #region definition
        private const string STATE_WRITE_NETWORKMEMBER_DOWNLOAD_PIB = "STATE_WRITE_NETWORKMEMBER_DOWNLOAD_PIB";
        private const string STATE_WRITE_NETWORKMEMBER_REMOTE = "STATE_WRITE_NETWORKMEMBER_REMOTE";
        private const string STATE_WRITE_NETWORKMEMBER_REMOTE_WAITING = "STATE_WRITE_NETWORKMEMBER_REMOTE_WAITING";
        private const string STATE_WRITE_NETWORKMEMBER_LOCAL = "STATE_WRITE_NETWORKMEMBER_LOCAL";
        private const string STATE_WRITE_NETWORKMEMBER_LOCAL_WAITING = "STATE_WRITE_NETWORKMEMBER_LOCAL_WAITING";
        private const string STATE_WRITE_NETWORKMEMBER_END = "STATE_WRITE_NETWORKMEMBER_END";


        /// <summary>
        /// Interface number passed to plctool as -i.
        /// </summary>
        private int network_interface_idx = 0;

        /// <summary>
        /// Read by the loop and written both by it and by the background write methods; a waiting
        /// state ends only when one of those methods assigns a new state.
        /// </summary>
        private string state = null;

        /// <summary>
        /// Exit code of the last tool run by ExecuteCommand; the edit tools report errors only
        /// through it and standard error.
        /// </summary>
        private int exit_code = 0;

        /// <summary>
        /// Folder of the running assembly; each device's file is PIB_&lt;mac with '_' for
        /// ':'&gt;.pib inside it.
        /// </summary>
        private string pib_dir = null;
        private string local_mac = null;
        /// <summary>
        /// Configuration for the local device; its remote dictionary holds the remote
        /// configurations keyed by MAC and decides which remote devices are processed.
        /// </summary>
        private BelvirenDeviceInfoFormat devConfig = null;

        /* EVENTHANDLER */

        public EventHandler onStatemachineBegin = null;
        public EventHandler onStatemachineLogStatus = null;

        /// <summary>
        /// onStatemachineWriteBegin and onStatemachineWriteFinished pass the device MAC as sender.
        /// </summary>
        public EventHandler onStatemachineWriteBegin = null;
        public EventHandler onStatemachineWriteFinished = null;

        public EventHandler onStatemachineEnd = null;

        /* EVENTHANDLER */

        /* Conf */
        CancellationToken cancelLoopingToken;


        /* Conf */

        Dictionary<string, int> mapping_CCO = null;
        /// <summary>
        /// Maps role names from the configuration to tool arguments; a role missing from either map
        /// throws KeyNotFoundException in write_device_config.
        /// </summary>
        Dictionary<string, string> mapping_MDU = null;
        #endregion
        #region Init
        /// <summary>
        /// The PIB folder and role maps are set up once per instance.
        /// </summary>
        public Statemachine_WriteNetworkMember() {
            initializePIBPath();
            initialize();
        }

        void initialize()
        {
            mapping_CCO = new Dictionary<string, int>();
            // CCo role name to the number passed to modpib -C.
            mapping_CCO["Auto"] = 0;
            mapping_CCO["Never"] = 1;
            mapping_CCO["Always"] = 2;

            mapping_MDU = new Dictionary<string, string>();
            // MDU role to the text placed after the file name and 100 in the setpib command.
            mapping_MDU["Master"] = "byte 1 byte 1";
            mapping_MDU["Slave"] = "byte 1 byte 0";
            mapping_MDU["N/A"] = "byte 0 byte 0";
        }

        void initializePIBPath()
        {
            // CodeBase is a file URI; UriBuilder.Path keeps it percent-encoded, so it is unescaped
            // before taking the directory, e.g. %20 becomes a space.
            string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(path);
            string exec_path = Uri.UnescapeDataString(uri.Path);
            pib_dir = Path.GetDirectoryName(exec_path);
        }
        #endregion


        #region STATE
        /// <summary>
        /// Runs plctool -p to download the device's PIB into its file; success means only that
        /// "error" does not appear in standard output.
        /// </summary>
        private bool download_PIB(string mac) {
            bool ret = false;

            // Example: AA:BB:CC:00:11:22 gives PIB_AA_BB_CC_00_11_22.pib.
            string mac_name = mac.Replace(":","_");

            string pib_file_name = Path.Combine(pib_dir, "PIB_" + mac_name + ".pib");
            String exec_main = "plctool";
            String exec_options = String.Format("-e -i {0} -p {1} {2}", network_interface_idx, QuoteArgument(pib_file_name), mac);

            onStatemachineLogStatus?.Invoke("Download Config File: " + mac + " ...", null);
            string exec_result = ExecuteCommand(exec_main, exec_options);

            if (exec_result.IndexOf("error") != -1)
            {
                onStatemachineLogStatus?.Invoke("Download Config File: " + mac + " Error", null);
            }
            else
            {
                onStatemachineLogStatus?.Invoke("Download Config File: " + mac + " Success", null);
                ret = true;
            }

            return ret;
        }
        /// <summary>
        /// Local PIB first, then each remote's in key order; remotes are skipped if the local
        /// download fails, and the first failed remote stops the rest. Failure leads to END, which
        /// deletes files already saved.
        /// </summary>
        private void state_download_device_PIB(string next_state_ok, string next_state_failed) {
            bool ret = false;
            bool all_devices_successed = true;

            if (download_PIB(local_mac))
            {
                List<string> remote_macs = devConfig.remote.Keys.ToList();

                foreach (string remote_mac in remote_macs)
                {
                    if (!download_PIB(remote_mac))
                    {
                        all_devices_successed = false;
                        break;
                    }
                }

                if (all_devices_successed)
                    ret = true;
            }

            state = ret ? next_state_ok : next_state_failed;
        }

        /// <summary>
        /// Edits the PIB with modpib (CCo), hpavkey plus modpib (NMK) and setpib (MDU), and writes
        /// it back with plctool -P only if every edit exits with code 0. The write is judged by its
        /// output: "error" or "timeout" fail, then a cancelled token fails, otherwise the device
        /// counts as written and a one-second pause follows. The "Cancel" text from
        /// ExecuteCommand_cancel holds neither word, so a cancel reaches the third branch.
        /// </summary>
        private async Task<bool> write_device_config(string mac, BelvirenDeviceInfoFormat config)
        {
            bool ret = false;

            
            onStatemachineLogStatus?.Invoke("Config Device MAC: " + mac + ", waiting...", null);

            onStatemachineWriteBegin?.Invoke(mac, null);


            String pib_filename_mac = mac.Replace(":", "_");
            // Quoted once here, so a program folder with spaces stays one argument in every tool.
            String pib_file_name = QuoteArgument(Path.Combine(pib_dir, "PIB_" + pib_filename_mac + ".pib"));
            String exec_main = "modpib";
            String exec_options = String.Format("-C {0} {1}", mapping_CCO[config.CCO_role], pib_file_name);
            ExecuteCommand(exec_main, exec_options);
            // Read right after each call, because the next ExecuteCommand overwrites exit_code.
            bool edits_ok = exit_code == 0;
            exec_main = "hpavkey";
            // hpavkey turns NMK_STR into the hex key text; an empty NMK_STR is still passed as one
            // quoted argument.
            exec_options = "-M " + QuoteArgument(config.NMK_STR);
            // The key is trimmed of the newline that hpavkey prints after it.
            String NMK_HEX = ExecuteCommand(exec_main, exec_options).Trim();
            edits_ok &= exit_code == 0;
            exec_main = "modpib";
            exec_options = "-N " + NMK_HEX + " " + pib_file_name;
            ExecuteCommand(exec_main, exec_options);
            edits_ok &= exit_code == 0;
            exec_main = "setpib";
            exec_options = "-v " + pib_file_name + " 100 " + mapping_MDU[config.MDU_role];
            ExecuteCommand(exec_main, exec_options);
            edits_ok &= exit_code == 0;

            // A failed edit leaves the file unchanged or half changed, so it is not written.
            if (!edits_ok)
            {
                onStatemachineLogStatus?.Invoke("Config Device Error, MAC: " + mac, null);
                return false;
            }


            /* Write PIB */
            exec_main = "plctool";
            exec_options = String.Format("-e -i {0} -P {1} {2}", network_interface_idx, pib_file_name, mac);
            // Only this write uses the cancellable runner; the edits above always run to
            // completion.
            String exec_result = await ExecuteCommand_cancel(exec_main, exec_options, cancelLoopingToken);
            
            Console.WriteLine("WRITE PIB: " + exec_result);
            
            if (exec_result.IndexOf("error") != -1)
            {
                onStatemachineLogStatus?.Invoke("Config Device Error, MAC: " + mac, null);
            }
            else if (exec_result.IndexOf("timeout") != -1 )
            {
                onStatemachineLogStatus?.Invoke("Config Device Timeout, MAC: " + mac, null);
            }
            else if ( cancelLoopingToken.IsCancellationRequested )
            {
                onStatemachineLogStatus?.Invoke("Config Device Canceled, Maybe Timeout, check 'Wait Time' Settting and try again, MAC: " + mac, null);
            }
            else
            {
                onStatemachineWriteFinished?.Invoke(mac, null);

                onStatemachineLogStatus?.Invoke("Config Device MAC: " + mac + ", Success", null);

                await Task.Delay(1000);

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// A missing tool or an unmapped role counts as a failed write; escaping the async void
        /// states would end the process and leave the loop waiting.
        /// </summary>
        private async Task<bool> try_write_device_config(string mac, BelvirenDeviceInfoFormat config)
        {
            try
            {
                return await write_device_config(mac, config);
            }
            catch (Exception ex)
            {
                onStatemachineLogStatus?.Invoke("Config Device Error: " + ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Writes each remote in key order and stops at the first failure, going to
        /// next_state_failed without touching the local device. Being async void, nothing awaits
        /// it; its outcome reaches the loop only through state.
        /// </summary>
        private async void state_write_network_remote(string next_state_ok, string next_state_failed) {
            
            List<string> remote_macs = devConfig.remote.Keys.ToList();

            foreach(string remote_mac in remote_macs) {
                if (!await try_write_device_config(remote_mac, devConfig.remote[remote_mac])) {
                    state = next_state_failed;
                    return;
                }
            }

            state = next_state_ok;
        }
        /// <summary>
        /// Both outcomes lead to END, so a failed local write shows only in the log events.
        /// </summary>
        private async void state_write_network_local(string next_state_ok, string next_state_failed) {
            if(!await try_write_device_config(local_mac, devConfig))
            {
                state = next_state_failed;
                return;
            }

            state = next_state_ok;
        }
        /// <summary>
        /// One idle second per loop pass while a background write runs.
        /// </summary>
        private async Task state_write_network_wait() {
            await Task.Delay(1000);
        }
        #endregion

        /// <summary>
        /// Deletes every .pib file in pib_dir, not only those this run created.
        /// </summary>
        private void remove_all_device_PIB() {

            if (Directory.Exists(pib_dir))
            {
                string[] files = Directory.GetFiles(pib_dir, "*.pib");

                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }
        }


        #region Statemachine
        /// <summary>
        /// Runs one step; returns true only at END, after the PIB files are deleted.
        /// </summary>
        private async Task<bool> statemachine_run() {
            /* 不用Task 部分太密集會阻像主執行緒 */
            bool ret = false;

            switch (state) {
                case STATE_WRITE_NETWORKMEMBER_DOWNLOAD_PIB:
                        // Awaited, so the loop does not advance until the downloads finish and
                        // state is set.
                        await Task.Run(() => state_download_device_PIB(STATE_WRITE_NETWORKMEMBER_REMOTE, STATE_WRITE_NETWORKMEMBER_END));
                    break;
                case STATE_WRITE_NETWORKMEMBER_REMOTE:
                        // Switching to waiting before starting the write keeps the next loop pass
                        // from starting it again.
                        state = STATE_WRITE_NETWORKMEMBER_REMOTE_WAITING;

                        // Task.Run receives an async void method, so its task ends at the first
                        // await; completion is seen only as state changing to LOCAL or END.
                        _ = Task.Run(() => state_write_network_remote(STATE_WRITE_NETWORKMEMBER_LOCAL, STATE_WRITE_NETWORKMEMBER_END));
                    break;
                case STATE_WRITE_NETWORKMEMBER_REMOTE_WAITING:
                    await state_write_network_wait();
                    break;
                case STATE_WRITE_NETWORKMEMBER_LOCAL:
                        // The local write also waits in REMOTE_WAITING, so both writes share that
                        // waiting state.
                        state = STATE_WRITE_NETWORKMEMBER_REMOTE_WAITING; // 保護 狀態控制

                        _ = Task.Run(() => state_write_network_local(STATE_WRITE_NETWORKMEMBER_END, STATE_WRITE_NETWORKMEMBER_END));
                    break;
                case STATE_WRITE_NETWORKMEMBER_LOCAL_WAITING:
                    await state_write_network_wait();
                    break;
                case STATE_WRITE_NETWORKMEMBER_END:
                    ret = true;
                    remove_all_device_PIB();
                    break;
            }

            return ret;
        }
        /// <summary>
        /// async void: it returns to the caller at its first await, and completion is reported only
        /// through onStatemachineEnd.
        /// </summary>
        public async void statemachine_WriteNetworkMember_run(int _network_interface, CancellationToken _cancelLoopingToken, string _local_mac, BelvirenDeviceInfoFormat _devConfig) {
            
            network_interface_idx = _network_interface;

            devConfig = _devConfig;
            local_mac = _local_mac;

            cancelLoopingToken = _cancelLoopingToken;

            state = STATE_WRITE_NETWORKMEMBER_DOWNLOAD_PIB;

            onStatemachineBegin?.Invoke(null, null);

            while (true) {

                // Cancelling exits here without reaching END, so remove_all_device_PIB does not
                // run.
                if (cancelLoopingToken.IsCancellationRequested )
                    break;

                if ( await statemachine_run() )
                    break;
            }

            onStatemachineEnd?.Invoke(null, null);
        }
        #endregion

        #region Execution File
        /// <summary>
        /// Wraps a value as one command-line argument: quotes are escaped, and backslashes are
        /// doubled only before a quote or the closing quote. Example: C:\dir\ becomes "C:\dir\\",
        /// a"b becomes "a\"b", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                value = "";

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // Example: a backslash followed by a quote gives three backslashes and the
                    // quote.
                    quoted.Append('\\', backslashes * 2 + 1);
                    quoted.Append('"');
                }
                else
                {
                    quoted.Append('\\', backslashes);
                    quoted.Append(c);
                }

                backslashes = 0;
            }

            // Trailing backslashes are doubled so they do not escape the closing quote.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');

            return quoted.ToString();
        }

        /// <summary>
        /// Blocks until the tool exits; only standard output is captured, so text the tool prints
        /// only to standard error is not seen by the "error" checks. The exit code goes to exit_code.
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
                Console.WriteLine("START");
                using (StreamReader reader = process.StandardOutput)
                {
                    string result = reader.ReadToEnd();
                    // Output is read before WaitForExit, so a full output pipe cannot stall the
                    // tool; waiting makes ExitCode available.
                    process.WaitForExit();
                    exit_code = process.ExitCode;
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the tool's standard output on a pool thread and polls once a second, logging a
        /// waiting message each time. On cancellation it kills the tool if still running and
        /// returns "Cancel" instead of output; exit_code is not updated here.
        /// </summary>
        public async Task<String> ExecuteCommand_cancel(string command, string arguments, CancellationToken token)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = command,
                Arguments = arguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = processStartInfo })
            {
                process.Start();

                var getTask = Task.Run(() =>
                {
                    using (StreamReader reader = process.StandardOutput)
                    {
                        return reader.ReadToEnd();
                    }
                });

                // do-while: at least one one-second wait happens even if the tool finishes at
                // once.
                do
                { 
                    if (token.IsCancellationRequested)
                    {
                        // The tool may have exited on its own while its output was still being read.
                        if (!process.HasExited)
                            process.Kill();
                        return "Cancel";
                    }

                    onStatemachineLogStatus?.Invoke("Write Config File Waiting...", null);
                    await Task.Delay(1000);

                } while (!getTask.IsCompleted);

                // The read has completed, so this returns the full output without blocking.
                return await getTask;
            }
        }
        #endregion
    }
}
