/*
 * Holds the ids and description of one port device. They are given once to the constructor and can
 * only be read afterwards, since the setters are private.
 */
namespace PrireTia.CHDU
{
    public class PortDeviceInfo
    {
        /// <summary>
        /// Values are stored exactly as passed, null included, and the private setters are the only
        /// way they change.
        /// </summary>
        public PortDeviceInfo(string deviceID, string pnpDeviceID, string description)
        {
            SetDeviceID(deviceID);
            SetPnpDeviceID(pnpDeviceID);
            SetDescription(description);
        }

        private string _deviceID;
        /// <summary>
        /// Gets the DeviceID
        /// </summary>
        public string DeviceID
        {
            get { return _deviceID; }
        }

        void SetDeviceID(string deviceID)
        {
            _deviceID = deviceID;
        }

        private string _pnpDeviceID;
        /// <summary>
        /// Gets the Plug and Play Device ID
        /// </summary>
        public string PnpDeviceID
        {
            get { return _pnpDeviceID; }
        }

        void SetPnpDeviceID(string pnpDeviceID)
        {
            _pnpDeviceID = pnpDeviceID;
        }

        private string _description;
        /// <summary>
        /// Gets the description of the Device
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        void SetDescription(string description)
        {
            _description = description;
        }
    }
}
