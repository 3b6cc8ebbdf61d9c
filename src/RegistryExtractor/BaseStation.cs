/*
 * Holds the settings read for one numbered port, using plain get/set properties over private
 * backing fields. LegacyRegistrySettings.ReadBaseSettings creates one instance per port whose Use
 * value reads as -1 and fills it from that port's registry subkey. The instances then go into a
 * dictionary keyed by port number and are written out with the rest of the settings as JSON.
 */
namespace RegistryExtractor
{
    public class BaseStation
    {
        private bool _Active;
        private int _BaseConnectionType;
        private int _BaseGroup;
        private string _BaseIPAddress;
        private string _BaseSettings;
        private int _BaseType;
        private int _Channel;
        private int _COMPort;
        private int _EndKeypad;
        private string _SerialNum;
        private string _SessionName;
        private int _StartKeypad;
        private bool _Use;

        /// <summary>
        /// Filled from the port's Active value. It becomes true when that value is absent or isn't
        /// text that bool.TryParse accepts.
        /// </summary>
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }
        public int BaseConnectionType
        {
            get { return _BaseConnectionType; }
            set { _BaseConnectionType = value; }
        }

        public int BaseGroup
        {
            get { return _BaseGroup; }
            set { _BaseGroup = value; }
        }

        public string BaseIPAddress
        {
            get { return _BaseIPAddress; }
            set { _BaseIPAddress = value; }
        }

        public string BaseSettings
        {
            get { return _BaseSettings; }
            set { _BaseSettings = value; }
        }

        /// <summary>
        /// Filled with 12 when the port's BaseType value is missing or not an integer. Channel
        /// below falls back to 2 in the same way.
        /// </summary>
        public int BaseType
        {
            get { return _BaseType; }
            set { _BaseType = value; }
        }

        public int Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }

        public int COMPort
        {
            get { return _COMPort; }
            set { _COMPort = value; }
        }

        public int EndKeypad
        {
            get { return _EndKeypad; }
            set { _EndKeypad = value; }
        }

        public string SerialNum
        {
            get { return _SerialNum; }
            set { _SerialNum = value; }
        }

        public string SessionName
        {
            get { return _SessionName; }
            set { _SessionName = value; }
        }

        public int StartKeypad
        {
            get { return _StartKeypad; }
            set { _StartKeypad = value; }
        }

        /// <summary>
        /// Only ReadBaseSettings sets this, and only to true. Ports that fail its Use check are
        /// never added, so every stored instance has it true.
        /// </summary>
        public bool Use
        {
            get { return _Use; }
            set { _Use = value; }
        }
    }
}
