/*
 * Collects unit, room and card numbers for registering an access card on one device, sends them to
 * that device as JSON over unicast, and shows the device's reply. The constructor chooses which
 * fields are shown, and the layout routine then stacks only the visible rows. Registration runs
 * from the button or from Enter in the card box. Replies reach ComMsgHandle on any thread and are
 * posted to the UI dispatcher before the result label is touched.
 */
using NetFloorTool.Com;
using NetFloorTool.Device;
using NetFloorTool.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace DorbeZo.DeviceConfig
{
    /// <summary>
    /// 卡片注册界面
    /// </summary>
    public partial class CardRegister : Window
    {
        /// <summary>
        /// Target device: its IP receives the request, UnitNo "99" keeps the unit field visible,
        /// and RoomNo "1" allows room number 0.
        /// </summary>
        DeviceInfo gDeviceInfo;
        public CardRegister(DeviceInfo Info)
        {
            InitializeComponent();
            gDeviceInfo = Info;
            if (Info.UnitNo != "99")
            {
                UnitNo_Label.Visibility = Visibility.Hidden;
                UnitNo_TextBox.Visibility = Visibility.Hidden;
            }
            SetItemPos();
        }

        /// <summary>
        /// Visible rows start at top 20 and are 40 apart, so with the unit row hidden the room row
        /// sits at 20 and the card row at 60.
        /// </summary>
        private void SetItemPos()
        {
            double top = 20;
            double interval = 40;
            Control[] boxes = new Control[] { UnitNo_TextBox, RoomNo_TextBox, CardNo_TextBox };
            Control[] labels = new Control[] { UnitNo_Label, RoomNo_Label, CardNo_Label};
            for (int i = 0; i < labels.Count(); i++)
            {
                if (boxes[i].Visibility == Visibility.Visible)
                {
                    Canvas.SetTop(labels[i], top);
                    Canvas.SetLeft(labels[i], 20);
                    Canvas.SetTop(boxes[i], top);
                    Canvas.SetLeft(boxes[i], 180);
                    top += interval;
                }
            }
        }

        private void RegisterCard()
        {
            // Key filtering lets only digits in, but pasted text or a number past UInt32 gets here.
            if (RoomNo_TextBox.Text.Length > 0 && !uint.TryParse(RoomNo_TextBox.Text, out _) ||
                CardNo_TextBox.Text.Length > 0 && !uint.TryParse(CardNo_TextBox.Text, out _) ||
                UnitNo_TextBox.Text.Length > 0 && !uint.TryParse(UnitNo_TextBox.Text, out _))
            {
                Result_Label.Text = Application.Current.Resources["The number is not valid"] as string;
                return;
            }
            // Room and card numbers are required; an empty unit number is accepted when the room
            // number is 0.
            if (RoomNo_TextBox.Text.Length == 0 || CardNo_TextBox.Text.Length == 0 ||
                   UnitNo_TextBox.Visibility == Visibility && UnitNo_TextBox.Text.Length ==0 && Convert.ToUInt32(RoomNo_TextBox.Text) != 0)
            {
                Result_Label.Text = Application.Current.Resources["The unit number or apartment number or card number is empty"] as string ;
            }
            else
            {
                Result_Label.Text = " ";
                uint type = 0;
                uint room_no = Convert.ToUInt32(RoomNo_TextBox.Text);
                uint unit_no = 0;
                // Room 0 is only allowed on a device whose RoomNo is "1", and it is sent as Type
                // 1.
                if (room_no == 0)
                {
                    if (gDeviceInfo.RoomNo == "1")
                        type = 1;
                    else
                    {
                        Result_Label.Text = Application.Current.Resources["Please input room no"] as string;
                        return;
                    }
                }
                if (UnitNo_TextBox.Visibility == Visibility.Visible &&  UnitNo_TextBox.Text.Length > 0)
                    unit_no = Convert.ToUInt32(UnitNo_TextBox.Text);
                // A unit number above 98 ends the method and sends nothing, leaving the label
                // blank.
                if (unit_no > 98) return;
                // Serializes to an object such as
                // {"UnitNo":0,"RoomNo":101,"CardNo":12345,"Type":0}.
                var json = new Dictionary<string, uint>();
                json.Add("UnitNo", unit_no);
                json.Add("RoomNo", Convert.ToUInt32(RoomNo_TextBox.Text));
                json.Add("CardNo", Convert.ToUInt32(CardNo_TextBox.Text));
                json.Add("Type", type);
                string jsonString = JsonConvert.SerializeObject(json);
                Console.WriteLine(jsonString);
                // The extra byte stays zero and ends the text after the JSON; ASCII is enough
                // because the string holds only keys and digits.
                byte[] buf = new byte[jsonString.Length+1];
                System.Text.Encoding.ASCII.GetBytes(jsonString).CopyTo(buf, 0);
                Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_REGISTER_CARD, buf, gDeviceInfo.IP);

                // Clearing and refocusing the card box lets the next card be entered at once for
                // the same room.
                CardNo_TextBox.Text = "";
                CardNo_TextBox.Focus();
            }
        }

        public void ComMsgHandle(FloorComOrder Order, byte[] DataBuf, string SrcIP)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                // The work item gets a dispatcher context so Post runs the switch on the UI
                // thread.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    switch (Order)
                    {
                        case FloorComOrder.FLOORTOOL_COM_REGISTER_CARD_FEEDBACK:
                            {
                                // The Result string from the device is used as a resource key for
                                // localized label text.
                                string str = System.Text.Encoding.Default.GetString(DataBuf);
                                dynamic reply = (JObject)JsonConvert.DeserializeObject(str);
                                str = reply["Result"];
                                if (str != null)
                                    Result_Label.Dispatcher.Invoke(() => Result_Label.Text = Application.Current.Resources[str] as string);
                            }
                            break;
                        default:
                            break;
                    }
                }, null);
            });
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit input is blocked, including Enter, so Enter only triggers registration
            // here and never reaches the box.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
            if (CardNo_TextBox.IsSelectionActive && e.Text.Equals("\r"))
                RegisterCard();
        }

        private void Register_Button_Click(object sender, RoutedEventArgs e)
        {
            RegisterCard();
        }

        private void Floor_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetItemPos();
        }
    }
}
