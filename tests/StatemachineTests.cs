using System.Collections.Generic;
using System.Linq;
using Xunit;
using static BELVIREN.Tests.Test_support;

namespace BELVIREN.Tests
{
    public class StatemachineTests
    {
        static Dictionary<string, BelvirenDeviceInfoFormat> read_network()
        {
            Dictionary<string, BelvirenDeviceInfoFormat> result = null;
            Statemachine_ReadNetworkMember reader = new Statemachine_ReadNetworkMember();
            reader.onStatemachineEnd += (sender, e) => result = (Dictionary<string, BelvirenDeviceInfoFormat>)sender;
            reader.statemachine_ReadNetworkMember_run(0);
            return result;
        }

        [Fact]
        public void Reader_keeps_each_local_adapters_own_remotes_and_fields()
        {
            use_devices(
                "68:8D:B6:00:00:11 local 1.4.0.20 HomePlugAV",
                "68:8D:B6:00:00:12 remote 1.4.0.21 HomePlugAV",
                "68:8D:B6:00:00:21 local 1.4.0.22 Garage Net",
                "68:8D:B6:00:00:22 remote 1.4.0.23 Garage Net");

            Dictionary<string, BelvirenDeviceInfoFormat> network = read_network();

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
            Assert.Equal("", garage_remote.NMK_STR);
            Assert.Equal("E4:0A:8B:5E:34:43:5C:14:6E:B4:84:3F:12:69:EF:23", garage_remote.NMK_HEX);
            Assert.Equal("1.4.0.23", garage_remote.version);
            Assert.Equal("4", garage_remote.SNID);
        }
    }
}
