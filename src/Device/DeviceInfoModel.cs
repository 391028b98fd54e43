/*
 * DeviceInfo holds the fields of one floor device as properties that raise PropertyChanged, so a
 * WPF view bound to it refreshes when a value is assigned. The DeviceType setter turns a numeric
 * code string into a resource key and an enum value, and its getter looks that key up in the
 * application's resources to get the display text. Several setters notify derived display strings
 * (RoomInfoString, UnitInfoString, FloorInfoString) instead of their own property name.
 * RoomInfoString reads the DoorStationInfo object, so that object should be filled in before the
 * string is shown.
 */
using System.ComponentModel;

namespace NetFloorTool.Device
{
    public class DeviceInfo : INotifyPropertyChanged
    {
        public enum FloorDeviceType
        {
            DEVICE_TYPE_MONITOR = 0,
            DEVICE_TYPE_DOORSTATION = 1,
            DEVICE_TYPE_SUB_DOORSTATION = 2,
            DEVICE_TYPE_ELEVATOR_CONTROL = 3,
            DEVICE_TYPE_ACCESS_CONTROL = 4,
        }
        /// <summary>
        /// Only the DeviceType setter assigns this field, so it keeps its default
        /// DEVICE_TYPE_MONITOR (0) until a known code is set.
        /// </summary>
        public FloorDeviceType eDeviceType;
        public event PropertyChangedEventHandler PropertyChanged;

        private string _DeviceType = "";
        public string DeviceType
        {
            get
            {
                // The stored value is a resource key, not display text; if the application
                // resources have no string under that key, the `as string` cast yields null.
                return System.Windows.Application.Current.Resources[_DeviceType] as string;
            }
            set
            {
                // Codes outside "0" to "4" match no case and leave both _DeviceType and
                // eDeviceType unchanged, but the notification below is still raised.
                switch (value)
                {
                    case "0":
                        _DeviceType = "Monitor";
                        eDeviceType = FloorDeviceType.DEVICE_TYPE_MONITOR;
                        break;
                    case "1":
                        _DeviceType = "Floor DoorStation";
                        eDeviceType = FloorDeviceType.DEVICE_TYPE_DOORSTATION;
                        break;
                    case "2":
                        _DeviceType = "DoorStation";
                        eDeviceType = FloorDeviceType.DEVICE_TYPE_SUB_DOORSTATION;
                        break;
                    case "3":
                        _DeviceType = "Elevator control";
                        eDeviceType = FloorDeviceType.DEVICE_TYPE_ELEVATOR_CONTROL;
                        break;
                    case "4":
                        _DeviceType = "Access control";
                        eDeviceType = FloorDeviceType.DEVICE_TYPE_ACCESS_CONTROL;
                        break;
                }

                // Raised for every assignment, including unknown codes.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceType"));
            }
        }

        private string _IP = "";
        public string IP
        {
            get
            {
                return _IP;
            }
            set
            {
                _IP = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IP"));
            }
        }

        private string _MAC = "";
        public string MAC
        {
            get
            {
                return _MAC;
            }
            set
            {
                _MAC = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MAC"));
            }

        }

        private string _Message = "";
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }

        }

        private bool _IsChecked = false;
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        private string _AreaNo = "";
        public string AreaNo
        {
            get
            {
                return _AreaNo;
            }
            set
            {
                _AreaNo = value;
                // This setter notifies RoomInfoString and not AreaNo, so only bindings to
                // RoomInfoString are told of the change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomInfoString"));
            }

        }

        private string _UnitNo = "";
        public string UnitNo
        {
            get
            {
                return _UnitNo;
            }
            set
            {
                _UnitNo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitInfoString"));
            }
        }

        private string _RoomNo = "";
        public string RoomNo
        {
            get
            {
                return _RoomNo;
            }
            set
            {
                _RoomNo = value;
                // RoomNo is used by both derived strings, so both are notified.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomInfoString"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitInfoString"));
            }
        }

        private string _Extension = "";
        public string Extension
        {
            get
            {
                return _Extension;
            }
            set
            {
                _Extension = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomInfoString"));
            }
        }

        private string _RelatedNo = "";
        public string RelatedNo
        {
            get
            {
                return _RelatedNo;
            }
            set
            {
                _RelatedNo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomInfoString"));
            }
        }

        /// <summary>
        /// Read-only in practice: the value is computed from the device type, the room fields and
        /// DoorStationInfo each time it is read.
        /// </summary>
        public string RoomInfoString
        {
            get
            {
                // This compares the stored resource key, not the localized text the DeviceType
                // getter returns.
                if (_DeviceType == "Floor DoorStation")
                    return "";
                else if (_DeviceType == "Monitor" && RoomNo != "0" && _Extension != "")
                    return RoomNo + "-" + _Extension;
                else
                {
                    // With no multi-device room numbers, RoomNo is shown as is.
                    if (DoorStationInfo.MultiDeviceRoomNo.Count == 0)
                        return RoomNo;
                    else if (DoorStationInfo.RingButton == 1)
                    {
                        string s = "";
                        // s is overwritten by TryGetValue. With MaxRingButton 4 the lookup uses
                        // key 3, and a missing key shows "0".
                        if (DoorStationInfo.MultiDeviceRoomNo.TryGetValue(DoorStationInfo.MaxRingButton - 1, out s))
                            return s;
                        else
                            return "0";
                    }
                    else
                    {
                        // Any RingButton other than 1 is shown with an "F1-" prefix, for example
                        // RingButton 2 gives "F1-2".
                        return "F1-" + DoorStationInfo.RingButton;
                    }
                }

            }
            set
            {
                // The assigned value is ignored; assigning anything only raises the notification
                // so bindings re-read the computed getter.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomInfoString"));
            }

        }

        public string UnitInfoString
        {
            get
            {
                // A Floor DoorStation with UnitNo "2" and RoomNo "5" shows "2-5". For other types
                // a unit of "0" is shown as blank.
                if (_DeviceType == "Floor DoorStation")
                    return _UnitNo +"-"+_RoomNo;
                else if (_UnitNo == "0")
                    return "";
                else
                    return _UnitNo;
            }
            set
            {
                // As with RoomInfoString, the value is discarded and only a refresh is signalled.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitInfoString"));
            }

        }

        private string _FloorNo = "";
        public string FloorNo
        {
            get
            {
                return _FloorNo;
            }
            set
            {
                _FloorNo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FloorInfoString"));
            }
        }

        public string FloorInfoString
        {
            get
            {
                // A floor of "0" is shown as blank; any other value is shown as is.
                if (_FloorNo == "0")
                    return "";
                else
                    return _FloorNo;
            }
            set
            {
                // The value is discarded; assigning only forces bindings to re-read the getter.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FloorInfoString"));
            }
        }

        private string _Firmware = "";
        public string Firmware
        {
            get
            {
                return _Firmware;
            }
            set
            {
                _Firmware = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Firmware"));
            }
        }

        /// <summary>
        /// SupportConfig is derived from this object's Config flag.
        /// </summary>
        public DeviceSkill Skill = new DeviceSkill();

        /// <summary>
        /// Hidden keeps the element's layout space, unlike Collapsed. This class raises no change
        /// notification for this property.
        /// </summary>
        public System.Windows.Visibility SupportConfig
        {
            get
            {
                if (Skill.Config)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// RoomInfoString reads RingButton, MaxRingButton and MultiDeviceRoomNo from this object;
        /// FloorDoorStationInfo is not read anywhere in this class.
        /// </summary>
        public SubDoorStationInfo DoorStationInfo = new SubDoorStationInfo();
        public FloorDoorStationInfo FloorDoorStationInfo = new FloorDoorStationInfo();
    }
}
