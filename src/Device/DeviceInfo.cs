/*
 * Device-side data for the tool: per-device settings, capability flags, a shared observable device
 * list and filter predicates for the main device list view. DeviceInfoFilter keeps one static
 * filter text that its predicates compare against. SetFilterType picks the predicate, stores the
 * text and refreshes the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace NetFloorTool.Device
{
    public class SubDoorStationInfo
    {
        public int RingButton = 0;
        public int MaxRingButton;
        public bool SupportMultiRoomNo = false;
        public Dictionary<int, string> MultiDeviceRoomNo = new Dictionary<int, string>();
    }
    public class FloorDoorStationInfo
    {
        /// <summary>
        /// The contact window reads this; a value of 0 together with UnitNo "99" switches room
        /// entry to the unit-room form.
        /// </summary>
        public int DialTab = 0;
    }
    public class DeviceInfoFilter
    {
        /// <summary>
        /// Shared by every predicate below; while it is empty every item passes.
        /// </summary>
        static string FilterString = "";
        public static void SetFilterText(string text)
        {
            FilterString = text;
        }
        /// <summary>
        /// Matches when the item's DeviceType equals the filter text exactly, using ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public static bool FilterByDeviceType(object o)
        {
            DeviceInfo p = o as DeviceInfo;
            if (FilterString == "")
                return true;
            else
                return (bool)p?.DeviceType.Equals(FilterString);
        }
        public static bool FilterByAreaNo(object o)
        {
            DeviceInfo p = o as DeviceInfo;
            if (FilterString == "")
                return true;
            else
                return (bool)p?.AreaNo.Equals(FilterString);
        }
        public static bool FilterByUnitNo(object o)
        {
            DeviceInfo p = o as DeviceInfo;
            if (FilterString == "")
                return true;
            else
                return (bool)p?.UnitNo.Equals(FilterString);
        }

        public static bool FilterByRoomNo(object o)
        {
            DeviceInfo p = o as DeviceInfo;
            if (FilterString == "")
                return true;
            else
                return (bool)p?.RoomNo.Equals(FilterString);
        }
        /// <summary>
        /// The localized "All" entry removes the filter, and the five device-type entries install
        /// FilterByDeviceType; any other text leaves the current predicate in place. The text is
        /// stored before Refresh, so the predicate runs again against the new value.
        /// </summary>
        public static void SetFilterType(string FilterContent)
        {
            if (FilterContent == Application.Current.Resources["All"] as string)
            {
                MainWindow.gDeviceListView.Filter = null;
            }
            else if (FilterContent == Application.Current.Resources["DoorStation"] as string
                || FilterContent == Application.Current.Resources["Floor DoorStation"] as string
                || FilterContent == Application.Current.Resources["Monitor"] as string
                || FilterContent == Application.Current.Resources["Elevator control"] as string
                || FilterContent == Application.Current.Resources["Access control"] as string)
            {
                //按具体设备类型进行筛选
                MainWindow.gDeviceListView.Filter = null;
                MainWindow.gDeviceListView.Filter = new System.Predicate<object>(FilterByDeviceType);
            }
            DeviceInfoFilter.SetFilterText(FilterContent);
            MainWindow.gDeviceListView.Refresh();
        }
    }

    public class DeviceInfoCollection
    {
        /// <summary>
        /// One static list for the whole application; the field and the property read and write the
        /// same instance.
        /// </summary>
        public static ObservableCollection<DeviceInfo> _DeviceList = new ObservableCollection<DeviceInfo>();
        public static ObservableCollection<DeviceInfo> DeviceList
        {
            get { return _DeviceList; }
            set { _DeviceList = value; }
        }
    }

    public class DeviceSkill
    {
        public bool Config;
        public bool Password;
        public bool CardManage;
        public bool Contact;
    }
}
