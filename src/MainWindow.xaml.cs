using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using CodePlex.JPMikkers.TFTP;
using NetFloorTool.Com;
using NetFloorTool.Device;
using NetFloorTool.Network;
using NetFloorTool.Page;

namespace NetFloorTool
{
    /// <summary>
    /// 设备列表主界面
    /// </summary>
    public partial class MainWindow : Window
    {
        public static ICollectionView gDeviceListView;

        //升级用TFTP服务端
        TFTPServer gUpgradeServer = null;

        public MainWindow()
        {
            gDeviceListView = CollectionViewSource.GetDefaultView(DeviceInfoCollection.DeviceList);
            InitializeComponent();

            DeviceListView.ItemsSource = gDeviceListView;
            IP_ComboBox.ItemsSource = Dns.GetHostAddresses(Dns.GetHostName())
                .Where(Address => Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(Address => Address.ToString()).ToList();
            IP_ComboBox.SelectedIndex = 0;
            Filter_ComboBox.SelectedIndex = 0;
        }

        protected override void OnClosed(EventArgs e)
        {
            gUpgradeServer?.Stop();
            base.OnClosed(e);
        }

        private void IP_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Commucation.SelectIP = IP_ComboBox.SelectedItem as string;
            Commucation.Start();
        }

        private void Search_Button_Click(object sender, RoutedEventArgs e)
        {
            DeviceInfoCollection.DeviceList.Clear();
            ComEvent.SendSerachEvent();
        }

        private void Filter_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeviceInfoFilter.SetFilterType((Filter_ComboBox.SelectedItem as ComboBoxItem).Content as string);
        }

        private void Led_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceListView.SelectedItem is DeviceInfo Device)
                ComEvent.SendLedFlickerEvent(Device.IP);
        }

        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceListView.SelectedItem is DeviceInfo Device)
                ComEvent.SendClearRoomNoEvent(Device.IP);
        }

        private void Set_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceListView.SelectedItem is DeviceInfo Device
                && int.TryParse(AreaNo_TextBox.Text, out int AreaNo)
                && int.TryParse(UnitNo_TextBox.Text, out int UnitNo)
                && int.TryParse(RoomNo_TextBox.Text, out int RoomNo))
                ComEvent.SendSetRoomNoEvent(Device.IP, AreaNo, UnitNo, RoomNo);
        }

        //只允许输入数字
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        private void Upgrade_Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog Ofd = new OpenFileDialog();
            Ofd.Multiselect = true;
            if (Ofd.ShowDialog() != true)
                return;

            List<string> FileName = new List<string>();
            List<string> MD5List = new List<string>();
            foreach (string FullName in Ofd.FileNames)
            {
                FileName.Add(Path.GetFileName(FullName));
                using (FileStream Source = File.OpenRead(FullName))
                    MD5List.Add(Convert.ToHexString(MD5.HashData(Source)).ToLowerInvariant());
            }

            // The devices fetch the files from their folder by TFTP.
            gUpgradeServer?.Stop();
            gUpgradeServer = new TFTPServer();
            gUpgradeServer.RootPath = Path.GetDirectoryName(Ofd.FileNames[0]);
            gUpgradeServer.AllowRead = true;
            gUpgradeServer.EndPoint = new IPEndPoint(IPAddress.Parse(Commucation.SelectIP), 25569);
            gUpgradeServer.Start();

            foreach (DeviceInfo Device in DeviceInfoCollection.DeviceList.Where(Item => Item.IsChecked))
                ComEvent.SendDeviceUpgradeEvent(Device.IP, Device.DeviceType, FileName, MD5List);
        }

        private void Config_Button_Click(object sender, RoutedEventArgs e)
        {
            DeviceInfo Device = (DeviceInfo)((Button)sender).DataContext;

            if (Device.Skill.Password)
            {
                PasswordInput PasswordWindow = new PasswordInput(Device);
                PasswordWindow.Owner = this;
                ShowRegistered(PasswordWindow, PasswordWindow.ComMsgHandle);
                if (PasswordWindow.Result != 0)
                {
                    MessageBox.Show(Application.Current.Resources["Fail"] as string);
                    return;
                }
            }

            if (Device.eDeviceType == DeviceInfo.FloorDeviceType.DEVICE_TYPE_DOORSTATION)
            {
                // The config window's TFTP server binds the same port.
                gUpgradeServer?.Stop();
                gUpgradeServer = null;
                DoorStationConfig ConfigWindow = new DoorStationConfig(Device);
                ConfigWindow.Owner = this;
                ShowRegistered(ConfigWindow, ConfigWindow.ComMsgHandle);
            }
            else if (Device.eDeviceType == DeviceInfo.FloorDeviceType.DEVICE_TYPE_SUB_DOORSTATION)
            {
                SubDoorStation ConfigWindow = new SubDoorStation(Device);
                ConfigWindow.Owner = this;
                ShowRegistered(ConfigWindow, ConfigWindow.ComMsgHandle);
            }
        }

        //窗口打开期间接收设备消息
        private void ShowRegistered(Window Dialog, Commucation.ComTaskDelegate Handle)
        {
            Commucation.RegisterComMsgHandle = Handle;
            Dialog.ShowDialog();
            Commucation.RegisterComMsgHandle = null;
        }
    }
}
