/*
 * Window that builds a contact from its text boxes, serializes it to JSON and sends it by unicast
 * to one device, either as a new contact or as a change to an existing one. The constructor
 * chooses add or edit mode from whether a contact is passed, and in edit mode it fills the boxes.
 * RegisterContact runs from the button or from Enter in the name box; it validates the input,
 * packs it and sends the matching command. The device's reply comes back through ComMsgHandle,
 * which shows the result text and clears the form after a successful add. When the device's UnitNo
 * is "99" and its DialTab is 0, the room field takes a unit-room form instead of a plain number.
 */
using NetFloorTool.Com;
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

namespace NetFloorTool.Device
{
    /// <summary>
    /// ContactRegister.xaml 的交互逻辑
    /// </summary>
    public partial class ContactRegister : Window
    {
        /// <summary>
        /// Device the contact is sent to: its IP addresses each message, and its UnitNo and DialTab
        /// decide how the room field is read.
        /// </summary>
        private DeviceInfo gDeviceInfo;
        /// <summary>
        /// Contact being edited; set only in edit mode, where its UUID is copied into the outgoing
        /// record.
        /// </summary>
        private ContactInfo gContact;
        enum Operation
        {
            Contact_Add = 0,
            Contact_Edit = 1
        };
        /// <summary>
        /// Fixed in the constructor; decides the button label and whether RegisterContact sends the
        /// register or the modify command.
        /// </summary>
        private Operation gOperation;
        public ContactRegister(DeviceInfo Info,ContactInfo Contact)
        {
            InitializeComponent();
            gDeviceInfo = Info;
            if (Contact != null)
            {
                gOperation = Operation.Contact_Edit;
                gContact = Contact;
                RoomNo_TextBox.Text = Contact.RoomNoInfoString;
                Name_TextBox.Text = Contact.Name;
                RelatedNo_TextBox.Text = Contact.RelateNo;
                // Splitting on the single characters \r and \n with empty entries removed turns a
                // stored "a\r\nb" into {"a","b"}, which fill the SIP boxes in order starting with
                // the first.
                String[] SIPAccount = Contact.SIPAccount.Split("\r\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < SIPAccount.Count(); i++)
                {
                    TextBox[] SIPEditBoxes = new TextBox[] { SIPEditBox1,SIPEditBox2,SIPEditBox3,SIPEditBox4};
                    SIPEditBoxes[i].Text = SIPAccount[i];
                }
                Register_Button.Content = Application.Current.Resources["Edit"] as string;
            }
            else
            {
                gOperation = Operation.Contact_Add;
            }
            // In this mode a room is typed as unit-room, such as "22-1001", which is seven
            // characters, the length allowed here.
            if(gDeviceInfo.UnitNo == "99" && gDeviceInfo.FloorDoorStationInfo.DialTab==0)
            {
                //扩展模式
                RoomNo_TextBox.MaxLength = 7;
            }
        }
        private void RegisterContact()
        {
            if (RoomNo_TextBox.Text.Length == 0)
            {
                //没有输入房间号
                Result_Label.Text = Application.Current.Resources["The room no or name is empty"] as string;
                return;
            }
            if (gDeviceInfo.UnitNo == "99" && gDeviceInfo.FloorDoorStationInfo.DialTab == 0)
            {
                //当前二次直播优先，则需要22-1001格式
                String RoomString = RoomNo_TextBox.Text;
                // Accepts a unit of one or two digits not starting with 0, a dash, then one to
                // four digits that are not all zeros and not exactly 1000: "22-1001" passes, while
                // "0-5", "22-000" and "22-1000" fail.
                Regex regex = new Regex(@"^(?!0)\d{1,2}-(?!0+$)(?!1000$)\d{1,4}$");
                if (!regex.IsMatch(RoomString))
                {
                    Result_Label.Text = Application.Current.Resources["The number is not valid"] as string;
                    return;
                }
            }
            Result_Label.Text = "";

            Contact Contact = new Contact();
            if(gDeviceInfo.UnitNo == "99" && gDeviceInfo.FloorDoorStationInfo.DialTab == 0)
            {
                // The regex above ensures exactly one dash with short digit runs on both sides, so
                // both conversions succeed; "22-1001" gives UnitNo 22 and RoomNo 1001. Outside
                // this mode UnitNo keeps its default of 0.
                String[] UnitRoomString = RoomNo_TextBox.Text.Split(new char[] { '-' });
                Contact.UnitNo = Convert.ToUInt32(UnitRoomString[0]);
                Contact.RoomNo = Convert.ToUInt32(UnitRoomString[1]);
            }
            else
            {
                // Key filtering allows only digits that keep the value within UInt32, but pasted
                // text is not filtered the same way, so it is checked here.
                if (!uint.TryParse(RoomNo_TextBox.Text, out Contact.RoomNo))
                {
                    Result_Label.Text = Application.Current.Resources["The number is not valid"] as string;
                    return;
                }
            }
            
            Contact.Name = Name_TextBox.Text;
            
            
            Contact.SIPAccount = "";
            Contact.RelatedNo = RelatedNo_TextBox.Text;
            String SIPAccount = "";
            // Each non-empty box is appended with a trailing "\r\n" and the last pair is then cut
            // off, so boxes "a", "", "b", "" give "a\r\nb"; gaps collapse, so on the next edit "b"
            // appears in the second box.
            if (SIPEditBox1.Text.Length>0)
                SIPAccount = SIPAccount + SIPEditBox1.Text + "\r\n";
            if (SIPEditBox2.Text.Length > 0)
                SIPAccount = SIPAccount + SIPEditBox2.Text + "\r\n";
            if (SIPEditBox3.Text.Length > 0)
                SIPAccount = SIPAccount + SIPEditBox3.Text + "\r\n";
            if (SIPEditBox4.Text.Length > 0)
                SIPAccount = SIPAccount + SIPEditBox4.Text + "\r\n";
            if(SIPAccount.Length>0)
                Contact.SIPAccount = SIPAccount.Remove(SIPAccount.Length - 2, 2);
            // On add UUID stays null and is serialized as null; on edit it carries the original
            // contact's UUID.
            if(gOperation == Operation.Contact_Edit)
            {
                Contact.UUID = gContact.UUID;
            }
            // Json.NET writes Contact's public fields under their own names, so the keys are
            // UnitNo, RoomNo, Name, SIPAccount, UUID and RelatedNo.
            String JsonData = JsonConvert.SerializeObject(Contact);
            // The buffer is the UTF-8 byte count plus one, so a trailing zero byte follows them.
            Byte[] sendBuff = new byte[System.Text.Encoding.UTF8.GetByteCount(JsonData) + 1];
            System.Text.Encoding.UTF8.GetBytes(JsonData).CopyTo(sendBuff, 0);
            if(gOperation == Operation.Contact_Add)
            {
                //注册联系人                                          
                Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_REGISTER_CONTACT, sendBuff, gDeviceInfo.IP);
            }
            else if (gOperation == Operation.Contact_Edit)
            {
                Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_MODIFY_CONTACT, sendBuff, gDeviceInfo.IP);
            }
            
        }

        /// <summary>
        /// The callback may arrive on any thread; the work item installs a dispatcher context for
        /// the application's dispatcher and posts to it, so the switch below runs on the UI thread,
        /// where the window's controls can be touched.
        /// </summary>
        public void ComMsgHandle(FloorComOrder Order, Byte[] DataBuf, string SrcIP)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
                    System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    switch (Order)
                    {
                        case FloorComOrder.FLOORTOOL_COM_REGISTER_CONTACT_FEEDBACK:
                            {
                                // The reply is UTF-8 JSON whose "Result" string is both tested and
                                // used as the resource key for the message that is shown.
                                string str = System.Text.Encoding.UTF8.GetString(DataBuf);
                                dynamic json_result = (JObject)JsonConvert.DeserializeObject(str);
                                str = json_result["Result"];
                                // After a successful add the form is cleared and focus returns to
                                // the room box, ready for the next contact; any other result
                                // leaves the entries in place to be corrected.
                                if (str == "Success")
                                {
                                    Name_TextBox.Text = "";
                                    RoomNo_TextBox.Text = "";
                                    RelatedNo_TextBox.Text = "";
                                    SIPEditBox1.Text = "";
                                    SIPEditBox2.Text = "";
                                    SIPEditBox3.Text = "";
                                    SIPEditBox4.Text = "";
                                    RoomNo_TextBox.Focus();
                                }
                                str = json_result["Result"];
                                if(str != null)
                                    Result_Label.Dispatcher.Invoke(() => Result_Label.Text = Application.Current.Resources[str] as string);
                                
                                break;
                            }
                        // Edit replies only show their result; the fields are kept.
                        case FloorComOrder.FLOORTOOL_COM_MODIFY_CONTACT_FEEDBACK:
                            {
                                string str = System.Text.Encoding.UTF8.GetString(DataBuf);
                                dynamic json_result = (JObject)JsonConvert.DeserializeObject(str);
                                str = json_result["Result"];
                                if (str != null)
                                    Result_Label.Dispatcher.Invoke(() => Result_Label.Text = Application.Current.Resources[str] as string);
                                break;
                            }
                    }
                }, null);
            });

        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender == RoomNo_TextBox)
            {
                if(gDeviceInfo.UnitNo == "99" && gDeviceInfo.FloorDoorStationInfo.DialTab == 0)
                {
                    //扩展模式允许输入"-"
                    if (e.Text == "-")
                        e.Handled = false;
                    else
                        e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
                }
                else
                {
                    // Non-digits are rejected; a digit is also rejected when the current text with
                    // it appended no longer converts to UInt32. For example, "429496729" plus "6"
                    // gives 4294967296, one above UInt32.MaxValue.
                    e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
                    if (!e.Handled)
                    {
                        TextBox t = sender as TextBox;
                        try
                        {
                            UInt32 temp = Convert.ToUInt32(t.Text + e.Text);
                        }
                        catch
                        {
                            e.Handled = true;
                        }
                    }
                }
                
            }
            // Enter in the name box arrives as "\r" and submits the form the same way the button
            // does.
            if(Name_TextBox.IsSelectionActive)
            {
                if (e.Text.Equals("\r"))
                    RegisterContact();
            }
            if (sender == RelatedNo_TextBox)
            {
                // The related number accepts only digits and the uppercase letters A to Z.
                e.Handled = new Regex("[^0-9A-Z]+").IsMatch(e.Text);
            }
        }

        private void Register_Button_Click(object sender, RoutedEventArgs e)
        {
            RegisterContact();
        }

        /// <summary>
        /// Space is blocked at key-down in the four SIP boxes, so spaces typed from the keyboard
        /// never reach a SIP account.
        /// </summary>
        private void SIPEditBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == SIPEditBox1 || sender == SIPEditBox2 || sender == SIPEditBox3 || sender == SIPEditBox4)
            {
                if (e.Key == Key.Space)
                    e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Shape of the contact request sent to the device; its field names become the JSON keys.
    /// </summary>
    class Contact
    {
        public UInt32 UnitNo;
        public UInt32 RoomNo;
        public String Name;
        public String SIPAccount;
        public String UUID;
        public String RelatedNo;
    }

}
