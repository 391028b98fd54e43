using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Threading;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using System.Data.SQLite;

using NetFloorTool.Network;
using NetFloorTool.Com;
using NetFloorTool.Device;

namespace NetFloorTool.Page
{
    class MultiRingButton
    {
        public uint AreaNo;
        public uint UnitNo;
        public List<uint> RoomNo = new List<uint>();
        public MultiRingButton() { }
    }


    public partial class SubDoorStation : Window
    {
        public delegate void ComTaskDelegate(FloorComOrder Order, byte[] DataBuf, string SrcIP);
        public static ComTaskDelegate RegisterComMsgHandle = null;

        List<TextBox> RoomNoTextBoxList = new List<TextBox>();
        List<Label> RoomNoLabelList = new List<Label>();

        DeviceInfo gDeviceInfo;

        public SubDoorStation(DeviceInfo Info)
        {
            InitializeComponent();
            gDeviceInfo = Info;

            UnitNo_TextBox.Text = Info.UnitNo;
            

            double Top = 60;
            double Step = 40;
            for (int i = 0; i < Info.DoorStationInfo.RingButton;i++ )
            {
                Label FamilyLabel = new Label();

                MainCanvas.Children.Add(FamilyLabel);
                FamilyLabel.SetValue(Canvas.TopProperty, Top);
                FamilyLabel.SetValue(Canvas.LeftProperty, (double)20);
                FamilyLabel.Content = Application.Current.Resources["Family"] as string + " " + (i + 1).ToString() + ": " + Application.Current.Resources["RoomNo"];
                

                TextBox RoomNo_TextBox = new TextBox();
                RoomNo_TextBox.Width = 100;
                RoomNo_TextBox.Height = 35;
                RoomNo_TextBox.FontSize = 18;
                RoomNo_TextBox.MaxLength = 4;
                RoomNo_TextBox.PreviewTextInput += TextBox_PreviewTextInput;
                if (0 == Info.DoorStationInfo.MultiDeviceRoomNo.Count)
                    RoomNo_TextBox.Text = Info.RoomNo;
                else
                {
                    string RoomNoStr = "";
                    if (true == Info.DoorStationInfo.MultiDeviceRoomNo.TryGetValue(Info.DoorStationInfo.MaxRingButton - Info.DoorStationInfo.RingButton + i, out RoomNoStr))
                        RoomNo_TextBox.Text = RoomNoStr;
                    else
                        RoomNo_TextBox.Text = "0";
                }

                if (Info.UnitNo == "0")
                    UnitNo_TextBox.Text = "1";
                else
                    UnitNo_TextBox.Text = Info.UnitNo;

                RoomNoTextBoxList.Add(RoomNo_TextBox);
                MainCanvas.Children.Add(RoomNo_TextBox);
                RoomNo_TextBox.SetValue(Canvas.TopProperty, Top);
                RoomNo_TextBox.SetValue(Canvas.LeftProperty, (double)430);
                Top = Top + Step;
            }

            if (((Info.DoorStationInfo.RingButton * Step) + Step) > 480)
                MainCanvas.Height = (Info.DoorStationInfo.RingButton * Step) + Step;
        }

        //Only Int
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        public void ComMsgHandle(FloorComOrder Order, byte[] DataBuf, string SrcIP)
        {
            ThreadPool.QueueUserWorkItem(delegate (object state)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    switch (Order)
                    {
                        case FloorComOrder.FLOORTOOL_COM_SET_ROOMNO_FEEDBACK:
                            this.Close();
                            break;
                        default:
                            break;
                    }
                }, null);
            });
            
        }


        private void Config_Button_Click(object sender, RoutedEventArgs e)
        {
            int RoomNoNum = RoomNoTextBoxList.Count();
            uint UnitNo = Convert.ToUInt32(gDeviceInfo.UnitNo);
            try
            {
                UnitNo = Convert.ToUInt32(UnitNo_TextBox.Text);
                if (UnitNo == 0)
                    UnitNo = 1;
            }catch
            {
                UnitNo_TextBox.Text = gDeviceInfo.UnitNo;
                return;
            }
            if(UnitNo<1 || UnitNo>98)
            {
                return;
            }

            if(false == gDeviceInfo.DoorStationInfo.SupportMultiRoomNo)
            {
                uint RoomNo = Convert.ToUInt32(gDeviceInfo.RoomNo);
                try
                {
                    RoomNo = Convert.ToUInt32(RoomNoTextBoxList[0].Text);
                }catch
                {
                    RoomNoTextBoxList[0].Text = gDeviceInfo.RoomNo;
                    return;
                }

                Dictionary<string, uint> DataDict = new Dictionary<string, uint>();
                DataDict.Add("AreaNo", 0);
                DataDict.Add("UnitNo", UnitNo);
                DataDict.Add("RoomNo", RoomNo);

                string DataDictString = JsonConvert.SerializeObject(DataDict);
                byte[] Data = new byte[DataDictString.Length + 1];
                Encoding.ASCII.GetBytes(DataDictString).CopyTo(Data, 0);
                Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_SET_ROOMNO, Data, gDeviceInfo.IP);
            }
            else
            {
                MultiRingButton multiRingButton = new MultiRingButton();
                multiRingButton.AreaNo = 0;
                multiRingButton.UnitNo = UnitNo;
                for (int i = 0; i < RoomNoNum; i++)
                {
                    uint RoomNo = 0;
                    try
                    {
                        RoomNo = Convert.ToUInt32(RoomNoTextBoxList[i].Text);
                    }
                    catch
                    {

                    }
                    multiRingButton.RoomNo.Add(RoomNo);
                }

                string DataDictString = JsonConvert.SerializeObject(multiRingButton);
               
                byte[] Data = new byte[DataDictString.Length + 1];
                Encoding.ASCII.GetBytes(DataDictString).CopyTo(Data, 0);
                Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_SET_ROOMNO, Data, gDeviceInfo.IP);
            }
                                    
        }
    }
}
