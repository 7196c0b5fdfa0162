/*
 * Event data pairing a remote control button with the input device that produced it; both values
 * stay writable after construction.
 */
namespace MediaControl
{
    public class RemoteControlEventArgs : System.EventArgs
    {
        private RemoteControlButton _rcb;
        private InputDevice _device;

        /// <summary>
        /// Constructor with button and input device
        /// </summary>
        public RemoteControlEventArgs(RemoteControlButton rcb, InputDevice device)
        {
            // Stores the given values as they are, with no checks.
            _rcb = rcb;
            _device = device;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public RemoteControlEventArgs()
        {
            // Without arguments the button defaults to Unknown and the device to Key.
            _rcb = RemoteControlButton.Unknown;
            _device = InputDevice.Key;
        }

        /// <summary>
        /// Read/write attribute
        /// <p>Remote Control Button clicked</p>
        /// </summary>
        public RemoteControlButton Button
        {
            get
            {
                return _rcb;
            }
            set
            {
                _rcb = value;
            }
        }

        /// <summary>
        /// Read/write input device; setting it replaces the value given at construction.
        /// </summary>
        public InputDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
            }
        }
    }
}
