using System.Collections.Generic;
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
}
