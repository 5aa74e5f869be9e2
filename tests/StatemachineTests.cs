/*
 * Tests the reader and writer state machines without the form. read_network runs the reader
 * synchronously and takes its result from the end event. run_write starts the writer on a pool
 * thread, collects status lines from its log event and waits for its end event. Writer tests
 * snapshot every PIB file first and require a failed or cancelled write to leave all of them
 * byte-for-byte unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static BELVIREN.Tests.Test_support;

namespace BELVIREN.Tests
{
    public class StatemachineTests
    {
        /// <summary>
        /// Runs a write on a worker thread, as the form's click does on its own, and waits for the
        /// end event; returns the log.
        /// </summary>
        static List<string> run_write(string local_mac, BelvirenDeviceInfoFormat config, Action<CancellationTokenSource> on_write_begin = null)
        {
            List<string> log = new List<string>();
            ManualResetEventSlim ended = new ManualResetEventSlim();
            CancellationTokenSource cancel = new CancellationTokenSource();
            Statemachine_WriteNetworkMember writer = new Statemachine_WriteNetworkMember();

            // The log event may fire on the writer's thread while the test reads, so additions
            // take a lock; each line is the event's sender.
            writer.onStatemachineLogStatus += (sender, e) => { lock (log) log.Add((string)sender); };
            // Passes the cancel source to the test when writing begins, so it can cancel during
            // the flash.
            writer.onStatemachineWriteBegin += (sender, e) => on_write_begin?.Invoke(cancel);
            writer.onStatemachineEnd += (sender, e) => ended.Set();

            Task.Run(() => writer.statemachine_WriteNetworkMember_run(0, cancel.Token, local_mac, config));

            // After 60 seconds the test fails instead of hanging on a stalled writer.
            Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "no end event");
            return log;
        }

        static BelvirenDeviceInfoFormat device_config(string cco_role, string mdu_role)
        {
            return new BelvirenDeviceInfoFormat { CCO_role = cco_role, MDU_role = mdu_role, NMK_STR = "Office Net 42" };
        }

        [Fact]
        public void Reader_keeps_each_local_adapters_own_remotes_and_fields()
        {
            // Two networks, each a local adapter with one remote, with four distinct versions so a
            // field taken from the wrong adapter shows.
            use_devices(
                "68:8D:B6:00:00:11 local 1.4.0.20 HomePlugAV",
                "68:8D:B6:00:00:12 remote 1.4.0.21 HomePlugAV",
                "68:8D:B6:00:00:21 local 1.4.0.22 Garage Net",
                "68:8D:B6:00:00:22 remote 1.4.0.23 Garage Net");

            Dictionary<string, BelvirenDeviceInfoFormat> network = read_network();

            // Only local adapters are top-level keys; each keeps just the remotes on its own
            // phrase.
            Assert.Equal(new[] { "68:8D:B6:00:00:11", "68:8D:B6:00:00:21" }, network.Keys);
            Assert.Equal(new[] { "68:8D:B6:00:00:12" }, network["68:8D:B6:00:00:11"].remote.Keys);
            Assert.Equal(new[] { "68:8D:B6:00:00:22" }, network["68:8D:B6:00:00:21"].remote.Keys);

            BelvirenDeviceInfoFormat home = network["68:8D:B6:00:00:11"];
            Assert.Equal("HomePlugAV", home.NMK_STR);
            Assert.Equal("50:D3:E4:93:3F:85:5B:70:40:78:4D:F8:15:AA:8D:B7", home.NMK_HEX);
            Assert.Equal("Auto", home.CCO_role);
            Assert.Equal("N/A", home.MDU_role);
            Assert.Equal("1.4.0.20", home.version);
            Assert.Equal("3", home.SNID);

            BelvirenDeviceInfoFormat garage_remote = network["68:8D:B6:00:00:21"].remote["68:8D:B6:00:00:22"];
            // A remote reports no phrase, only its key.
            Assert.Equal("", garage_remote.NMK_STR);
            Assert.Equal("E4:0A:8B:5E:34:43:5C:14:6E:B4:84:3F:12:69:EF:23", garage_remote.NMK_HEX);
            Assert.Equal("1.4.0.23", garage_remote.version);
            Assert.Equal("4", garage_remote.SNID);
        }

        [Fact]
        public void Writer_changes_no_adapter_when_a_remote_is_not_reached()
        {
            string dir = use_devices(
                "68:8D:B6:00:00:01 local 1.4.0.20 HomePlugAV",
                "68:8D:B6:00:00:05 remote 1.4.0.20 Garage Net");
            string[] before = adapters(dir);

            BelvirenDeviceInfoFormat config = device_config("Always", "Master");
            config.remote["68:8D:B6:00:00:05"] = device_config("Never", "Slave");

            List<string> log = run_write("68:8D:B6:00:00:01", config);

            // Downloading the unreachable remote's PIB fails, and the writer stops before writing
            // anything, even to the reachable local adapter.
            Assert.Contains("Download Config File: 68:8D:B6:00:00:05 Error", log);
            Assert.Equal(before, adapters(dir));
        }

        [Fact]
        public void Writer_writes_no_adapter_when_an_edit_tool_fails()
        {
            string dir = use_devices("68:8D:B6:00:00:01 local 1.4.0.20 HomePlugAV");
            string[] before = adapters(dir);

            // hpavkey takes a phrase that starts with a dash for options, and fails.
            BelvirenDeviceInfoFormat config = device_config("Always", "Master");
            // The edit fails before any flash, so the PIB stays as it was.
            config.NMK_STR = "-Office Net 42";

            Assert.Contains("Config Device Error, MAC: 68:8D:B6:00:00:01", run_write("68:8D:B6:00:00:01", config));
            Assert.Equal(before, adapters(dir));

            // modpib missing: the path's system folder is swapped for one with all its tools but modpib.
            string bin = Path.Combine(dir, "bin");
            // Symlinks every tool in /usr/bin into the new folder, then removes modpib from it.
            run_tool("sh", "-c \"mkdir " + bin + " && ln -s /usr/bin/* " + bin + " && rm " + bin + "/modpib\"");
            string path = Environment.GetEnvironmentVariable("PATH");
            List<string> log;

            try
            {
                Environment.SetEnvironmentVariable("PATH", string.Join(":", path.Split(':').Select(folder => folder == "/usr/bin" || folder == "/bin" ? bin : folder)));
                log = run_write("68:8D:B6:00:00:01", device_config("Always", "Master"));
            }
            finally
            {
                // Restored even if the write throws, since PATH is process-wide and later tests
                // need it.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The failure detail follows the colon, so only the prefix is matched.
            Assert.Contains(log, line => line.StartsWith("Config Device Error: "));
            Assert.Equal(before, adapters(dir));
        }

        [Fact]
        public void Writer_cancelled_during_the_flash_leaves_the_adapter_unchanged()
        {
            string dir = use_devices("68:8D:B6:00:00:01 local 1.4.0.20 HomePlugAV");
            // Set after use_devices, which resets it to 0; each flash now lasts 4 seconds.
            Environment.SetEnvironmentVariable("PLC_FLASH_SECONDS", "4");
            string[] before = adapters(dir);

            // Cancels 1 second after writing begins, inside the 4-second flash.
            List<string> log = run_write("68:8D:B6:00:00:01", device_config("Always", "Master"), cancel => cancel.CancelAfter(1000));

            // Past the end of the flash that the cancel cut off; the write logs its cancel on its
            // own task, maybe after the end event.
            Thread.Sleep(4000);
            lock (log) Assert.Contains(log, line => line.StartsWith("Config Device Canceled"));
            // The cut-off flash must leave the PIB as it was.
            Assert.Equal(before, adapters(dir));
        }
    }
}
