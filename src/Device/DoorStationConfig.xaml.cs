/*
 * Edits one door station's cards, contacts and room settings from a WPF window, mirroring the
 * device's card and contact databases in two bound lists. Most device operations follow a request
 * and reply cycle. A button handler writes a file into the working directory, which the window's
 * TFTP server exposes for reading, and sends a unicast command to the device. The matching
 * FLOORTOOL_COM_*_FEEDBACK order later reaches ComMsgHandle, which moves to the UI dispatcher and
 * reloads or edits the lists. State that links a click to its later reply is kept in the pending
 * save names and the static RegisterComMsgHandle delegate. Closing stops the TFTP server and
 * removes the temporary files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using CodePlex.JPMikkers.TFTP;
using System.Windows.Threading;
using System.Threading;

namespace NetFloorTool.Device
{
    public partial class DoorStationConfig : Window
    {
        /// <summary>
        /// Device targeted by every unicast command and database request. Its UnitNo, RoomNo, Skill
        /// and FloorDoorStationInfo decide which tabs, rows and columns the constructor shows.
        /// </summary>
        private DeviceInfo gDeviceInfo = null;

        /// <summary>
        /// Created with the window, started in the constructor and stopped in OnClosed. It serves
        /// the working directory, where the temporary files exchanged with the device are kept.
        /// </summary>
        public TFTPServer gTFTPServer = new TFTPServer();

        /// <summary>
        /// Pending save target for the card database. It is non-empty only between
        /// Save_Button_Click and the next card database reply, which copies Card.db here and clears
        /// it again.
        /// </summary>
        string SaveCardFileName = "";
        /// <summary>
        /// Same role for the contact database, consumed by HandleGetContactDBFeedback.
        /// </summary>
        string SaveContactFileName = "";

        //卡管理
        BindingList<CardInfo> gCardList = new BindingList<CardInfo>();

        //联系人管理
        BindingList<ContactInfo> gContactList = new BindingList<ContactInfo>();

        //业务函数委托
        public static ComTaskDelegate RegisterComMsgHandle;
        /// <summary>
        /// Signature shared by ComMsgHandle here and in the register dialogs. The static
        /// RegisterComMsgHandle holds the handler of the dialog opened last, so register and modify
        /// replies can be forwarded to it. It stays assigned after that dialog closes.
        /// </summary>
        public delegate void ComTaskDelegate(NetFloorTool.Com.FloorComOrder Order, byte[] DataBuf, string SrcIP);

        /// <summary>
        /// Both database requests go out before the lists are bound. Their replies arrive through
        /// the GET_*_DB_FEEDBACK cases of ComMsgHandle, which fill gCardList and gContactList.
        /// </summary>
        public DoorStationConfig(DeviceInfo Info)
        {
            InitializeComponent();

            //保存设备信息
            gDeviceInfo = Info;

            //获取数据库
            NetFloorTool.Com.ComEvent.GetCardInfoDatabase(gDeviceInfo.IP);
            NetFloorTool.Com.ComEvent.GetContactDatabase(gDeviceInfo.IP);

            // The feedback handlers replace these list instances when they sort, so each of them
            // binds ItemsSource again after every load.
            CardListView.ItemsSource = gCardList;
            ContactListView.ItemsSource = gContactList;

            //TFTP
            gTFTPServer.RootPath = Directory.GetCurrentDirectory();
            // Only reads are enabled, so the device can fetch files from the root; no write
            // permission is set here.
            gTFTPServer.AllowRead = true;

            // Listens on port 25569 of the address held in Commucation.SelectIP. IPAddress.Parse
            // throws if that string is not a valid address, which aborts construction of the
            // window.
            gTFTPServer.EndPoint = new IPEndPoint(IPAddress.Parse(NetFloorTool.Network.Commucation.SelectIP), 25569);

            //启动TFTP服务端
            gTFTPServer.Start();

            //功能屏蔽
            if (!Info.Skill.CardManage)
            {
                // Hidden keeps the layout space of the tab. SetItemPos also lays out only controls
                // that are Visible.
                CardManageTabItem.Visibility = System.Windows.Visibility.Hidden;
                CardManageTabItemFrame.Visibility = System.Windows.Visibility.Hidden;
            }

            if (!Info.Skill.Contact)
            {
                ContactTabItem.Visibility = System.Windows.Visibility.Hidden;
                ContactTabItemFrame.Visibility = System.Windows.Visibility.Hidden;
            }

            //配置页面
            if (Info.UnitNo == "99")
            {
                // UnitNo "99" marks the device type shown as index 1 of Type_ComboBox, which uses
                // a dial tab instead of a unit number. Any other unit number shows the unit field
                // and hides the dial tab.
                UnitNo_Label.Visibility = System.Windows.Visibility.Hidden;
                UnitNo_TextBox.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                DialTab_Label.Visibility = System.Windows.Visibility.Hidden;
                DialTab_ComboBox.Visibility = System.Windows.Visibility.Hidden;
            }

            // Set whatever the type is, so switching the type to index 1 later shows the device's
            // stored dial tab.
            DialTab_ComboBox.SelectedIndex = Info.FloorDoorStationInfo.DialTab;
            
            if(Info.UnitNo == "99")
                Type_ComboBox.SelectedIndex = 1;
            else
            {
                // Index 0 is the unit mode, matching every UnitNo other than "99".
                Type_ComboBox.SelectedIndex = 0;

                //隐藏关联号
                GridView gv = (GridView)CardListView.View;
                // GridViewColumn has no Visibility property, so a width of 0 hides the column. For
                // type index 1 the column keeps the width it was given in the view.
                GridViewColumn gvc = gv.Columns[1];
                gvc.Width = 0;
            }

            // Config_Button_Click restores these boxes to the gDeviceInfo values when their text
            // fails to parse.
            UnitNo_TextBox.Text = Info.UnitNo;
            RoomNo_TextBox.Text = Info.RoomNo;

            // Runs after every visibility change above, so hidden rows are skipped when the rows
            // are stacked.
            SetItemPos();
        }

        //删除临时数据库文件
        protected override void OnClosed(EventArgs e)
        {
            // Stopped first, so the server is no longer serving the files that are deleted below.
            gTFTPServer.Stop();
            base.OnClosed(e);

            // Cleanup ends at the first exception, leaving any later files in place. File.Delete
            // does not throw for a missing file, but Directory.Delete throws if the ConfigFile
            // directory is absent; being the last step, that only ends cleanup. DelContactList and
            // DelContactListFeed are not listed, because the contact delete reply removes them
            // itself.
            try
            {
                File.Delete("DelCardList");
                File.Delete("DelCardListFeed");
                File.Delete("DownloadCard.db");
                File.Delete("DownloadContact.db");
                File.Delete("ConfigFile.bin");
                Directory.Delete(Directory.GetCurrentDirectory() + "//ConfigFile", true);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Stacks the settings canvas as rows. For each Visible left control i, it places that
        /// control at x 20 and the right control with the same index, if any, at x 330, both at the
        /// current y, and then y grows by 40. Example: in unit mode with the dial tab hidden, Type
        /// lands at 20, UnitNo at 60, RoomNo at 100, Export at 140 and Import at 180. Hidden
        /// controls keep their previous coordinates.
        /// </summary>
        void SetItemPos()
        {
            double y = 20;
            double step = 40;

            Control[] RightControl = new Control[4] 
            { Type_ComboBox, DialTab_ComboBox, UnitNo_TextBox, RoomNo_TextBox };

            // Indexes 0 to 3 pair a label with its input. The two buttons at 4 and 5 have no right
            // partner, so only they are placed.
            Control[] LeftControl = new Control[6] 
            { Type_Label, DialTab_Label, UnitNo_Label, RoomNo_Label, ExportButton, ImportButton };

            for (int i = 0; i < LeftControl.Count(); i++)
            {
                if (LeftControl[i].Visibility == System.Windows.Visibility.Visible)
                {
                    if (i < LeftControl.Count())
                    {
                        Canvas.SetTop(LeftControl[i], y);
                        Canvas.SetLeft(LeftControl[i], 20);
                    }
                    if (i < RightControl.Count())
                    {
                        Canvas.SetTop(RightControl[i], y);
                        Canvas.SetLeft(RightControl[i], 330);
                    }

                    y = y + step;
                }
            }
        }

        //处理获取卡数据库反馈
        public void HandleGetCardDBFeedback()
        {
            // Rebuilds the card list from Card.db, which must be in the working directory when the
            // card database reply arrives. Rows are sorted by room, numbered from 1 and bound
            // again. A pending save copies the file first, and Card.db is deleted at the end so
            // that the next request reads a new copy.
            try
            {
                string DBName = "Card.db";

                // Clears the list that is still bound, so the view empties at once and then
                // refills row by row.
                gCardList.Clear();

                string SQLstr;
                // The table name comes from DeviceOperate.CardDBTableString. The columns room,
                // card and type are read by name, so a database without them throws and ends in
                // the Fail message.
                SQLstr = "select * from " + DeviceOperate.CardDBTableString;
                using (System.Data.SQLite.SQLiteConnection Conn = new System.Data.SQLite.SQLiteConnection("Data Source=\"" + DBName + "\"; Version=3;"))
                {
                    Conn.Open();

                    using (System.Data.SQLite.SQLiteCommand Cmd = new System.Data.SQLite.SQLiteCommand(SQLstr, Conn))
                    {
                        using (System.Data.SQLite.SQLiteDataReader Reader = Cmd.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                CardInfo Item = new CardInfo();
                                // Temporary numbering in read order, replaced after the sort.
                                Item.No = (gCardList.Count + 1).ToString();
                                Item.RoomNo = Reader["room"].ToString();
                                Item.CardNo = Reader["card"].ToString();
                                Item.Type = Reader["type"].ToString();

                                gCardList.Add(Item);
                            }

                            Reader.Close();
                            Conn.Close();
                            Conn.Dispose();
                        }
                    }
                }

                //排序
                gCardList = new BindingList<CardInfo>(gCardList.OrderBy(x => Convert.ToUInt32(x.RoomNo == "Manage" ? "0" : x.RoomNo)).ToList());
                // The sort key above maps "Manage" to 0 and "10003" to 10003. A room that is not a
                // non-negative number throws inside the sort. The bound list then stays in read
                // order with read-order numbers, the Fail message appears and Card.db is not
                // deleted.
                for (int i = 0; i < gCardList.Count(); i++)
                {
                    CardInfo Item = gCardList[i];
                    Item.No = (i + 1).ToString();
                }

                //重新载入数据
                CardListView.ItemsSource = gCardList;
                
                //保存数据库
                if (SaveCardFileName != "")
                {
                    // File.Copy does not overwrite, so Save_Button_Click deletes the target before
                    // requesting the database. A copy failure falls into the catch, where the
                    // pending name is cleared.
                    File.Copy(DBName, SaveCardFileName);
                    SaveCardFileName = "";

                    // Invoke returns only after the message box is closed, so the temporary file
                    // is deleted after the user has seen the result.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show((Application.Current.Resources["Save success"] as string));
                    }));
                }

                // Reached only when everything above succeeded. On any exception Card.db stays in
                // the working directory.
                File.Delete(DBName);
            }
            catch (Exception ex)
            {
                // A pending save is dropped and the failure shown, so it is not taken for done.
                Console.WriteLine(ex.Message);
                SaveCardFileName = "";
                MessageBox.Show(Application.Current.Resources["Fail"] as string);
            }
        }

        //处理获取Contact数据库反馈
        public void HandleGetContactDBFeedback()
        {
            // Contact version of the same cycle, using Contact.db. The numeric RoomNo sort has no
            // "Manage" exception, so any room that does not parse ends the load with the Fail
            // message.
            try
            {
                string DBName = "Contact.db";

                gContactList.Clear();

                string SQLstr;
                SQLstr = "select * from " + DeviceOperate.ContactDBTableString;
                // Unlike the card connection string, the path is not quoted. The fixed name
                // Contact.db contains no spaces or semicolons, so both forms open the file in the
                // working directory.
                using (System.Data.SQLite.SQLiteConnection Conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + DBName + "; Version=3;"))
                {
                    Conn.Open();

                    using (System.Data.SQLite.SQLiteCommand Cmd = new System.Data.SQLite.SQLiteCommand(SQLstr, Conn))
                    {
                        using (System.Data.SQLite.SQLiteDataReader Reader = Cmd.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                ContactInfo Item = new ContactInfo();
                                Item.No = (gContactList.Count + 1).ToString();
                                Item.RoomNo = Reader["room"].ToString();
                                Item.Name = Reader["name"].ToString();
                                Item.UUID = Reader["uuid"].ToString();
                                // sipaccount and mappingroom may be NULL, in which case SIPAccount
                                // and RelateNo keep ContactInfo's default values.
                                if (Reader["sipaccount"] != DBNull.Value)
                                    Item.SIPAccount = Reader["sipaccount"].ToString();
                                if (Reader["mappingroom"] != DBNull.Value)
                                    Item.RelateNo = Reader["mappingroom"].ToString();

                                gContactList.Add(Item);
                            }

                            Reader.Close();
                            Conn.Close();
                            Conn.Dispose();
                        }
                    }
                }

                //排序
                gContactList = new BindingList<ContactInfo>(gContactList.OrderBy(x => Convert.ToUInt32(x.RoomNo)).ToList());
                // Numbers are assigned again after sorting, so No follows room order and not read
                // order.
                for (int i = 0; i < gContactList.Count; i++)
                {
                    ContactInfo Item = gContactList[i];
                    Item.No = (i + 1).ToString();
                }

                //重新载入数据
                ContactListView.ItemsSource = gContactList;

                //保存数据库
                if (SaveContactFileName != "")
                {
                    File.Copy(DBName, SaveContactFileName);
                    SaveContactFileName = "";

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(Application.Current.Resources["Save success"] as string);
                    }));
                }

                File.Delete(DBName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                SaveContactFileName = "";
                MessageBox.Show(Application.Current.Resources["Fail"] as string);
            }
        }

        //添加卡到数据库
        public void AddCardToDatabase(uint RoomNo, uint CardNo, uint Type)
        {
            // Adds or replaces one card, keyed by card number. An entry with the same CardNo
            // string is removed first, so registering a card again moves it to its new room and
            // type instead of adding a second entry. Example: card 123456 held by room 10002,
            // registered again for 10005, leaves one entry for room 10005.
            CardInfo Item = new CardInfo();

            Item.Type = Type.ToString();
            Item.RoomNo = RoomNo.ToString();
            Item.CardNo = CardNo.ToString();

            //已存在卡则先删除
            CardInfo FoundItem = gCardList.FirstOrDefault(p => p.CardNo == CardNo.ToString());
            if (FoundItem != null)
                gCardList.Remove(FoundItem);

            gCardList.Add(Item);

            //排序
            try
            {
                // A management card sorts as room 0, as on load. If any other RoomNo does not parse,
                // the sort and rebind are skipped and the new card simply stays at the end.
                // Renumbering below still runs.
                gCardList = new BindingList<CardInfo>(gCardList.OrderBy(t => Convert.ToUInt32(t.RoomNo == "Manage" ? "0" : t.RoomNo)).ToList());

                //重新载入数据
                CardListView.ItemsSource = gCardList;
            }
            catch { }

            //调整序号
            for (int i = 0; i < gCardList.Count(); i++)
            {
                // Numbering runs on whichever list the view shows: the new sorted one, or the
                // original list with the new card at its end if the sort threw.
                CardInfo Card = gCardList[i];
                Card.No = (i + 1).ToString();
            }
        }

        //从数据库删卡
        public void DelCardForDatabase(List<uint> DelList)
        {
            // Each requested number removes at most one card, the first one whose CardNo converts
            // to it; numbers with no matching card are ignored. The inner loop breaks right after
            // Remove, so the foreach never moves its enumerator over the changed list. A CardNo
            // that is not numeric throws here; the delete reply's catch logs it and any removals
            // still to come are not done.
            foreach (var Item in DelList)
            {
                // 找到要删除的卡片，从列表里面删除
                foreach (var CardItem in gCardList)
                {
                    if (Item.Equals(Convert.ToUInt32(CardItem.CardNo)))
                    {
                        gCardList.Remove(CardItem);
                        break;
                    }
                }
            }

            //调整序号
            int i = 0;
            // Removal keeps the order of the remaining cards, so numbering them 1, 2, 3 in current
            // order is enough and no sort is needed.
            foreach (var Card in gCardList)
            {
                Card.No = (i + 1).ToString();
                i = i + 1;
            }
        }

        //添加联系人到数据库
        public void AddContactToDatabase(uint RoomNo, string Name, string UUID, string SIPAccount, string RelatedNo)
        {
            // Appends without a duplicate check, unlike cards. The temporary No is overwritten by
            // the renumbering below. A RoomNo that is not numeric makes the sort throw out of this
            // method, because there is no catch here.
            ContactInfo Item = new ContactInfo();

            Item.No = (gContactList.Count + 1).ToString();
            Item.RoomNo = RoomNo.ToString();
            Item.Name = Name;
            Item.UUID = UUID;
            Item.RelateNo = RelatedNo;
            // A null SIPAccount leaves the default value. ModifyContactForDatabase, by contrast,
            // assigns the value as given.
            if(SIPAccount != null)
                Item.SIPAccount = SIPAccount;

            gContactList.Add(Item);

            //排序
            gContactList = new BindingList<ContactInfo>(gContactList.OrderBy(t => Convert.ToUInt32(t.RoomNo)).ToList());

            //重新载入数据
            ContactListView.ItemsSource = gContactList;

            //调整序号
            for (int i = 0; i < gContactList.Count(); i++)
            {
                ContactInfo Contact = gContactList[i];
                Contact.No = (i + 1).ToString();
            }
        }

        //从数据库编辑联系人
        public void ModifyContactForDatabase(uint RoomNo, string Name, string UUID, string SIPAccount, string RelatedNo)
        {
            // Finds the contact by UUID, the one key that stays fixed while room, name, SIP
            // account and related number change. A UUID not found changes nothing, but the list is
            // still sorted and renumbered. If RoomNo changed, the sort moves the entry to its new
            // place.
            foreach (var Item in gContactList)
            {
                if (Item.UUID.Equals(UUID))
                {
                    Item.RoomNo = RoomNo.ToString();
                    Item.Name = Name;
                    Item.SIPAccount = SIPAccount;
                    Item.RelateNo = RelatedNo;
                    break;
                }
            }

            //排序
            gContactList = new BindingList<ContactInfo>(gContactList.OrderBy(t => Convert.ToUInt32(t.RoomNo)).ToList());

            //重新载入数据
            ContactListView.ItemsSource = gContactList;

            //调整序号
            for (int i = 0; i < gContactList.Count(); i++)
            {
                ContactInfo Contact = gContactList[i];
                Contact.No = (i + 1).ToString();
            }
        }

        //从数据库删除联系人
        public void DelContactForDatabase(List<string> DelList)
        {
            // Each ID removes at most one contact. String Equals compares ordinally, so the case
            // must match exactly. IDs with no match are skipped.
            foreach (var Item in DelList)
            {
                // 找到要删除的联系人，从列表里面删除
                foreach (var ContactItem in gContactList)
                {
                    // The read-back IDs are up to 12 characters, so a contact matches only if its
                    // stored UUID is exactly that ID.
                    if (Item.Equals(ContactItem.UUID))
                    {
                        gContactList.Remove(ContactItem);
                        break;
                    }
                }
            }

            //调整序号
            int i = 0;
            // Same renumbering as for cards; the remaining contacts keep their sorted order.
            foreach (var Contact in gContactList)
            {
                Contact.No = (i + 1).ToString();
                i = i + 1;
            }
        }

        //通讯包处理
        public void ComMsgHandle(NetFloorTool.Com.FloorComOrder Order, byte[] DataBuf, string SrcIP)
        {
            // Receives each device reply for this window on the caller's thread, hands it to a
            // pool thread and posts the switch to the application dispatcher. All cases below
            // therefore run on the UI thread after ComMsgHandle has returned. Order, DataBuf and
            // SrcIP are captured by the closures, and orders not listed here fall into default and
            // are ignored.
            ThreadPool.QueueUserWorkItem(
                delegate
                {
                    // With a DispatcherSynchronizationContext installed on the pool thread,
                    // SynchronizationContext.Current is not null. Post then queues the callback on
                    // the UI dispatcher without waiting for it to run.
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        switch (Order)
                        {
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_GET_CARD_DB_FEEDBACK:
                                {
                                    HandleGetCardDBFeedback();
                                }
                                break;
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_GET_CONTACT_DB_FEEDBACK:
                                {
                                    HandleGetContactDBFeedback();
                                }
                                break;
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_REGISTER_CARD_FEEDBACK:
                                {
                                    // Register replies are handled only once a register dialog has
                                    // set RegisterComMsgHandle. That dialog sees the reply first,
                                    // and then the list is updated. This reply is JSON decoded
                                    // with the system default encoding.
                                    if (RegisterComMsgHandle != null)
                                    {
                                        RegisterComMsgHandle(Order, DataBuf, SrcIP);

                                        // 接下来主要处理添加卡片反馈
                                        string jsonData = Encoding.Default.GetString(DataBuf);
                                        dynamic dnModel = JsonConvert.DeserializeObject(jsonData);
                                        string Result = dnModel.Result;
                                        // Only a Result of exactly "Success" adds the card; any
                                        // other result leaves the list unchanged.
                                        if (Result.Equals("Success"))
                                        {
                                            // UnitNo is optional and defaults to 0. The list key
                                            // is UnitNo * 10000 + RoomNo: unit 3 and room 2 give
                                            // 30002, while a reply without UnitNo keeps room 2 as
                                            // 2.
                                            UInt32 UnitNo = 0;
                                            if (dnModel.UnitNo != null)
                                                UnitNo = dnModel.UnitNo;

                                            UInt32 RoomNo = dnModel.RoomNo;
                                            UInt32 CardNo = dnModel.CardNo;

                                            UInt32 Type = 0;
                                            // A Type that is missing or cannot be converted to
                                            // UInt32 falls back to 0.
                                            try { Type = dnModel.Type; }
                                            catch { Type = 0; }

                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                AddCardToDatabase(UnitNo * 10000 + RoomNo, CardNo, Type);
                                            }));
                                        }
                                    }
                                }
                                break;
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_REGISTER_CONTACT_FEEDBACK:
                                {
                                    if (RegisterComMsgHandle != null)
                                    {
                                        RegisterComMsgHandle(Order, DataBuf, SrcIP);

                                        // Contact replies are decoded as UTF-8, while the card
                                        // reply above uses Encoding.Default.
                                        string jsonData = Encoding.UTF8.GetString(DataBuf);
                                        dynamic dnModel = JsonConvert.DeserializeObject(jsonData);
                                        string Result = dnModel.Result;
                                        if (Result.Equals("Success"))
                                        {
                                            string RelatedNo = "";

                                            // Same room key as for cards, computed on the dynamic
                                            // JSON values: unit 2 and room 5 give 20005.
                                            UInt32 RoomNo = dnModel.RoomNo + dnModel.UnitNo * 10000;
                                            string Name = dnModel.Name;
                                            string UUID = dnModel.UUID;
                                            string SipAccount = dnModel.SIPAccount;
                                            // RelatedNo stays an empty string when the reply
                                            // leaves it out.
                                            if (dnModel.RelatedNo != null)
                                                RelatedNo = (dnModel.RelatedNo);

                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                AddContactToDatabase(RoomNo, Name, UUID, SipAccount, RelatedNo);
                                            }));
                                        }
                                    }
                                }
                                break;
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DELETE_CARD_FEEDBACK:
                                {
                                    // Reads DelCardListFeed from the working directory as packed
                                    // 4-byte card numbers in BitConverter's machine byte order,
                                    // the layout Delete_Button_Click writes to DelCardList. Length
                                    // / 4 rounds down, so a trailing partial record is ignored.
                                    // Any failure, such as the file being absent, is only logged
                                    // and the list stays as it was.
                                    try
                                    {
                                        //读取删除卡列表
                                        byte[] Record;
                                        int Len;

                                        Record = new byte[4];
                                        FileStream DelFile = File.OpenRead("DelCardListFeed");
                                        Len = (int)DelFile.Length / 4;

                                        List<uint> DelCardList = new List<uint>();

                                        for (int i = 0; i < Len; i++)
                                        {
                                            DelFile.Read(Record, 0, 4);
                                            DelCardList.Add(BitConverter.ToUInt32(Record, 0));
                                        }

                                        // Both card delete files stay in the working directory
                                        // here; OnClosed removes them.
                                        DelFile.Close();

                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            DelCardForDatabase(DelCardList);
                                        }));
                                    }
                                    catch (System.Exception ex) { Console.WriteLine(ex.Message); }
                                }
                                break;
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DELETE_CONTACT_FEEDBACK:
                                {
                                    //读取删除联系人列表
                                    //读取指定ID大小的缓存，目前是十二字节，读出来再放在字符串里面
                                    try
                                    {
                                        // Each deleted contact is a fixed 12-byte ASCII record.
                                        // This matches the 12 bytes written per UUID in
                                        // Delete_Button_Click, whose zero padding is trimmed, and a
                                        // trailing partial record is ignored because Len rounds down.
                                        byte[] Record = new byte[12];
                                        FileStream DelFile = File.OpenRead("DelContactListFeed");
                                        int Len = (int)DelFile.Length / 12;

                                        List<string> DelContactList = new List<string>();

                                        for (int i = 0; i < Len; i++)
                                        {
                                            DelFile.Read(Record, 0, 12);
                                            // 转成字符串
                                            DelContactList.Add(Encoding.ASCII.GetString(Record).TrimEnd('\0'));
                                        }

                                        DelFile.Close();
                                        // Both contact delete files are removed before the list is
                                        // updated, because OnClosed does not remove them.
                                        File.Delete("DelContactList");
                                        File.Delete("DelContactListFeed");

                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            DelContactForDatabase(DelContactList);
                                        }));
                                    }
                                    catch (System.Exception ex) { Console.WriteLine(ex.Message); }
                                }
                                break;
                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DOWNLOAD_CARD_FEEDBACK:
                                {
                                    // When the download reply's Result is not "Success", it is
                                    // used as a resource key, so the message shows the localized
                                    // text for that code. A Result with no matching resource shows
                                    // an empty message. Whatever the result, the card database is
                                    // requested again, and the reply to that request refreshes the
                                    // list.
                                    string AckStr = Encoding.Default.GetString(DataBuf);
                                    dynamic dnModel = JsonConvert.DeserializeObject(AckStr);
                                    AckStr = dnModel.Result;
                                    if (AckStr != null)
                                    {
                                        if (!AckStr.Equals("Success"))
                                        {
                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                MessageBox.Show((Application.Current.Resources[AckStr] as string));
                                            }));
                                        }
                                    }
                                    NetFloorTool.Com.ComEvent.GetCardInfoDatabase(gDeviceInfo.IP);
                                }
                                break;

                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DOWNLOAD_CONTACT_FEEDBACK:
                                {
                                    // Contact version of the download reply: same message rule,
                                    // then the contact database is reloaded.
                                    string AckStr = Encoding.Default.GetString(DataBuf);
                                    dynamic dnModel = JsonConvert.DeserializeObject(AckStr);
                                    AckStr = dnModel.Result;
                                    if (AckStr != null)
                                    {
                                        if (!AckStr.Equals("Success"))
                                        {
                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                MessageBox.Show((Application.Current.Resources[AckStr] as string));
                                            }));
                                        }
                                    }

                                    NetFloorTool.Com.ComEvent.GetContactDatabase(gDeviceInfo.IP);
                                }
                                break;

                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_EXPORT_CONFIG_FEEDBACK:
                                {
                                    // Only a ConfigFile.bin in the working directory that
                                    // DeviceOperate.CheckConfigFile accepts is offered for saving.
                                    // A rejected file produces the Fail message and stays until
                                    // OnClosed deletes it.
                                    bool Check = DeviceOperate.CheckConfigFile("ConfigFile.bin");

                                    if (!Check)
                                    {
                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            MessageBox.Show((Application.Current.Resources["Fail"] as string));
                                        }));
                                    }
                                    else
                                    {
                                        try
                                        {
                                            string FileFullName = "";
                                            string FileName = "";
                                            string TargetFile = "";
                                            string FilePath = "";
                                            // This runs on the UI thread through the dispatcher
                                            // post, which a modal save dialog requires.
                                            SaveFileDialog Sfd = new SaveFileDialog();
                                            Sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                            Sfd.Filter = "bin|*.bin";
                                            Sfd.DefaultExt = "bin";
                                            if (Sfd.ShowDialog() == true)
                                            {
                                                FileFullName = Sfd.FileName;

                                                // Splitting at the last backslash and joining again
                                                // gives the chosen path back. The existing target is
                                                // deleted first because File.Copy does not
                                                // overwrite. If the user cancels, ConfigFile.bin is
                                                // left for OnClosed to remove.
                                                FileName = FileFullName.Substring(FileFullName.LastIndexOf("\\") + 1);
                                                FilePath = FileFullName.Substring(0, FileFullName.LastIndexOf("\\"));
                                                TargetFile = FilePath + "\\" + FileName;
                                                File.Delete(TargetFile);


                                                File.Copy("ConfigFile.bin", TargetFile);
                                                File.Delete("ConfigFile.bin");

                                                MessageBox.Show((Application.Current.Resources["Save success"] as string));
                                            }
                                            else
                                            {
                                                //打开失败
                                            }

                                        }
                                        catch (System.Exception ex) { Console.WriteLine(ex.Message); }
                                    }
                                }
                                break;

                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_IMPORT_CONFIG_FEEDBACK:
                                {
                                    // A successful import closes the whole window, and OnClosed
                                    // then stops the TFTP server and removes the temporary files.
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        MessageBox.Show((Application.Current.Resources["Success"] as string));
                                        Close();
                                    }));
                                }
                                break;

                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_MODIFY_CONTACT_FEEDBACK:
                                {
                                    // Mirrors the contact register case, but it updates the entry
                                    // with the same UUID through ModifyContactForDatabase instead
                                    // of adding one.
                                    if (RegisterComMsgHandle != null)
                                    {
                                        RegisterComMsgHandle(Order, DataBuf, SrcIP);

                                        // 主要处理修改联系人反馈
                                        string jsonData = Encoding.UTF8.GetString(DataBuf);
                                        dynamic dnModel = JsonConvert.DeserializeObject(jsonData);
                                        string Result = dnModel.Result;
                                        if (Result.Equals("Success"))
                                        {
                                            string RelatedNo = "";

                                            // Same 10000-based room key: unit 1 and room 3 give
                                            // 10003.
                                            UInt32 RoomNo = dnModel.RoomNo + dnModel.UnitNo * 10000;
                                            string Name = dnModel.Name;
                                            string UUID = dnModel.UUID;
                                            string SipAccount = dnModel.SIPAccount;
                                            if (dnModel.RelatedNo != null)
                                                RelatedNo = (dnModel.RelatedNo);

                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                ModifyContactForDatabase(RoomNo, Name, UUID, SipAccount, RelatedNo);
                                            }));
                                        }
                                    }
                                }
                                break;

                            case NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_SET_ROOMNO_FEEDBACK:
                                {
                                    // The room settings reply closes the window without a message,
                                    // and its content is not read.
                                    Close();
                                }
                                break;

                            default:
                                break;
                        }
                    }, null);
                });
        }

        //文本框输入检测
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text containing any non-digit is rejected for the room and unit boxes.
            // Example: "12" is accepted and "1a" is blocked.
            if (sender == RoomNo_TextBox || sender == UnitNo_TextBox)
            {
                e.Handled = new System.Text.RegularExpressions.Regex("[^0-9]+").IsMatch(e.Text);
            }
        }

        private void Register_Button_Click(object sender, RoutedEventArgs e)
        {
            // Both register buttons share this handler, and sender picks the card or contact
            // dialog. The static delegate is set before the modal dialog opens, so replies that
            // arrive while it is shown reach it.
            if (sender == Register_Button)
            {
                DorbeZo.DeviceConfig.CardRegister CardRegisterWindow = new DorbeZo.DeviceConfig.CardRegister(gDeviceInfo);
                CardRegisterWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                CardRegisterWindow.Owner = this;
                RegisterComMsgHandle = new ComTaskDelegate(CardRegisterWindow.ComMsgHandle);
                CardRegisterWindow.ShowDialog();
            }
            else if (sender == RegisterContact_Button)
            {
                ContactRegister ContactRegisterWindow = new ContactRegister(gDeviceInfo, null);
                ContactRegisterWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ContactRegisterWindow.Owner = this;
                RegisterComMsgHandle = new ComTaskDelegate(ContactRegisterWindow.ComMsgHandle);
                ContactRegisterWindow.ShowDialog();
            }
        }

        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {

            if (sender == Delete_Button)
            {
                // With nothing selected, no file is written and no command is sent.
                if (0 == CardListView.SelectedItems.Count)
                    return;

                MessageBoxResult Result = MessageBox.Show(Application.Current.Resources["This operation will delete the selected card"] as string, "Warn", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (Result == MessageBoxResult.No)
                    return;

                FileStream DelFile;

                // An existing list is truncated, so card numbers from an earlier delete are not
                // sent again. File.OpenWrite on an existing file would overwrite it in place
                // without making it shorter.
                if (File.Exists("DelCardList"))
                    DelFile = File.Open("DelCardList", FileMode.Truncate);
                else
                    DelFile = File.OpenWrite("DelCardList");

                for (int i = 0; i < CardListView.SelectedItems.Count; i++)
                {
                    CardInfo DelTemp = (CardInfo)CardListView.SelectedItems[i];
                    // Each card number becomes 4 bytes in machine byte order; card 258, for
                    // example, is written as 02 01 00 00 on a little-endian machine.
                    DelFile.Write(System.BitConverter.GetBytes(Convert.ToUInt32(DelTemp.CardNo)), 0, 4);
                }

                DelFile.Close();


                byte[] SendBuf = new byte[1];
                // The command carries a single zero byte, while the card numbers sit in
                // DelCardList in the TFTP root.
                NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DELETE_CARD, SendBuf, gDeviceInfo.IP);
                // Only the selection is cleared here; the list itself changes when the delete
                // reply arrives.
                CardListView.SelectedIndex = -1;
            }
            else if (sender == DeleteContact_Button)
            {
                if (0 == ContactListView.SelectedItems.Count)
                    return;

                MessageBoxResult Result = MessageBox.Show(Application.Current.Resources["This operation will delete the selected contact"] as string, "Warn", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (Result == MessageBoxResult.No)
                    return;

                FileStream DelFile;

                if (File.Exists("DelContactList"))
                    DelFile = File.Open("DelContactList", FileMode.Truncate);
                else
                    DelFile = File.OpenWrite("DelContactList");

                for (int i = 0; i < ContactListView.SelectedItems.Count; i++)
                {
                    ContactInfo DelTemp = (ContactInfo)ContactListView.SelectedItems[i];
                    // Exactly 12 bytes of the UUID are written. A UUID shorter than 12 ASCII
                    // characters is padded with zero bytes, and a longer one is cut to its first 12.
                    DelFile.Write(Encoding.ASCII.GetBytes(DelTemp.UUID.PadRight(12, '\0')), 0, 12);
                }

                DelFile.Close();

                byte[] SendBuf = new byte[1];
                // As for cards, the command carries one zero byte and the IDs sit in
                // DelContactList in the TFTP root.
                NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DELETE_CONTACT, SendBuf, gDeviceInfo.IP);
                ContactListView.SelectedIndex = -1;
            }
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            // No file is written here. The chosen path is stored as the pending target and the
            // device database is requested; the feedback handler copies the new Card.db or
            // Contact.db there when it arrives. Any sender other than Save_Button is handled as
            // the contact save.
            try
            {
                string FileFullName = "";
                string FileName = "";
                string TargetFile = "";
                string FilePath = "";
                SaveFileDialog Sfd = new SaveFileDialog();
                Sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                Sfd.Filter = "db|*.db";
                Sfd.DefaultExt = "db";
                if (Sfd.ShowDialog() == true)
                {
                    FileFullName = Sfd.FileName;

                    FileName = FileFullName.Substring(FileFullName.LastIndexOf("\\") + 1);
                    FilePath = FileFullName.Substring(0, FileFullName.LastIndexOf("\\"));
                    TargetFile = FilePath + "\\" + FileName;
                    // Deleted now because the File.Copy in the feedback handler does not
                    // overwrite.
                    File.Delete(TargetFile);

                    if (sender == Save_Button)
                    {
                        SaveCardFileName = TargetFile;

                        NetFloorTool.Com.ComEvent.GetCardInfoDatabase(gDeviceInfo.IP);
                    }
                    else
                    {
                        SaveContactFileName = TargetFile;

                        NetFloorTool.Com.ComEvent.GetContactDatabase(gDeviceInfo.IP);
                    }
                }
                else
                {
                    //打开失败
                }

            }
            catch (System.Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void Download_Button_Click(object sender, RoutedEventArgs e)
        {
            // Sends a user-chosen .db file to the device after the user confirms and DeviceOperate
            // accepts its content. The file is copied under a fixed name into the TFTP root,
            // replacing any earlier copy, before the DOWNLOAD command is sent. The download reply
            // then reloads the list.
            try
            {
                string FileFullName = "";
                string FileName = "";
                string TargetFile = "";
                string FilePath = "";
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                ofd.Filter = "db|*.db";
                ofd.DefaultExt = "db";
                if (ofd.ShowDialog() == true)
                {
                    FileFullName = ofd.FileName;

                    FileName = FileFullName.Substring(FileFullName.LastIndexOf("\\") + 1);
                    FilePath = FileFullName.Substring(0, FileFullName.LastIndexOf("\\"));
                    TargetFile = FilePath + "\\" + FileName;

                    if (sender == Download_Button)
                    {
                        MessageBoxResult Result = MessageBox.Show(Application.Current.Resources["This operation will overwrite the card of the device"] as string, "Warn", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        // Answering No returns before the check, so nothing is copied or sent.
                        if (Result == MessageBoxResult.No)
                            return;

                        // 检查文件有效性
                        bool Check = DeviceOperate.CheckCardDBFile(TargetFile);

                        // 如果有效
                        if (Check)
                        {
                            // File.Copy does not overwrite, so the earlier copy under the fixed
                            // name is removed first.
                            File.Delete("DownloadCard.db");
                            File.Copy(TargetFile, "DownloadCard.db");
                            byte[] SendBuf = new byte[1];
                            NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DOWNLOAD_CARD, SendBuf, gDeviceInfo.IP);
                        }
                        else
                        {
                            MessageBox.Show((Application.Current.Resources["Is not card file"] as string));
                        }
                    }
                    else
                    {
                        MessageBoxResult Result = MessageBox.Show(Application.Current.Resources["This operation will overwrite the contact of the device"] as string, "Warn", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (Result == MessageBoxResult.No)
                            return;

                        // 检查文件有效性
                        bool Check = DeviceOperate.CheckContactDBFile(TargetFile);

                        // 如果有效
                        if (Check)
                        {
                            File.Delete("DownloadContact.db");
                            File.Copy(TargetFile, "DownloadContact.db");
                            byte[] SendBuf = new byte[1];
                            NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_DOWNLOAD_CONTACT, SendBuf, gDeviceInfo.IP);
                        }
                        else
                        {
                            MessageBox.Show((Application.Current.Resources["Is not contact file"] as string));
                        }
                    }
                }
                else
                {
                    //打开失败
                }

            }
            catch (System.Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void EditContact_Button_Click(object sender, RoutedEventArgs e)
        {
            // The selected index addresses gContactList directly; this matches because that list
            // is the view's current ItemsSource. The dialog receives the existing contact, and its
            // replies come back through RegisterComMsgHandle and the modify reply.
            if (ContactListView.SelectedIndex != -1)
            {
                ContactRegister ContactRegisterWindow = new ContactRegister(gDeviceInfo, gContactList[ContactListView.SelectedIndex]);
                ContactRegisterWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ContactRegisterWindow.Owner = this;
                RegisterComMsgHandle = new ComTaskDelegate(ContactRegisterWindow.ComMsgHandle);
                ContactRegisterWindow.ShowDialog();
            }
        }

        private void ContactListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click with no row selected does nothing.
            EditContact_Button_Click(sender, e);
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as Download, for the configuration: confirm, CheckConfigFile, copy to
            // ConfigFile.bin in the TFTP root, then send IMPORT_CONFIG. The import reply then
            // closes the window.
            try
            {
                string FileFullName = "";
                string FileName = "";
                string TargetFile = "";
                string FilePath = "";
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                ofd.Filter = "bin|*.bin";
                ofd.DefaultExt = "bin";
                if (ofd.ShowDialog() == true)
                {
                    FileFullName = ofd.FileName;

                    FileName = FileFullName.Substring(FileFullName.LastIndexOf("\\") + 1);
                    FilePath = FileFullName.Substring(0, FileFullName.LastIndexOf("\\"));
                    TargetFile = FilePath + "\\" + FileName;

                    MessageBoxResult Result = MessageBox.Show(Application.Current.Resources["This operation will overwrite the config of the device"] as string, "Warn", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (Result == MessageBoxResult.No)
                        return;

                    // 检查文件有效性
                    bool Check = DeviceOperate.CheckConfigFile(TargetFile);

                    // 如果有效
                    if (Check)
                    {
                        File.Delete("ConfigFile.bin");
                        File.Copy(TargetFile, "ConfigFile.bin");
                        byte[] SendBuf = new byte[1];
                        NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_IMPORT_CONFIG, SendBuf, gDeviceInfo.IP);
                    }
                    else
                    {
                        MessageBox.Show((Application.Current.Resources["Is not config file"] as string));
                    }
                }
                else
                {
                    //打开失败
                }

            }
            catch (System.Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the request is sent here; the EXPORT_CONFIG reply checks and saves
            // ConfigFile.bin.
            byte[] SendBuf = new byte[1];
            NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_EXPORT_CONFIG, SendBuf, gDeviceInfo.IP);
        }

        private void Type_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the unit mode: the unit number is shown and the dial tab hidden, and a
            // leftover "99" becomes "1" because 99 marks the other type. Any other index hides the
            // unit field and forces its text to "99". The layout is recomputed because the set of
            // visible rows changed.
            if (Type_ComboBox.SelectedIndex == 0)
            {
                UnitNo_Label.Visibility = System.Windows.Visibility.Visible;
                UnitNo_TextBox.Visibility = System.Windows.Visibility.Visible;
                DialTab_Label.Visibility = System.Windows.Visibility.Hidden;
                DialTab_ComboBox.Visibility = System.Windows.Visibility.Hidden;
                if (UnitNo_TextBox.Text == "99")
                    UnitNo_TextBox.Text = "1";

            }
            else
            {
                UnitNo_Label.Visibility = System.Windows.Visibility.Hidden;
                UnitNo_TextBox.Visibility = System.Windows.Visibility.Hidden;
                DialTab_Label.Visibility = System.Windows.Visibility.Visible;
                DialTab_ComboBox.Visibility = System.Windows.Visibility.Visible;
                UnitNo_TextBox.Text = "99";
            }

            SetItemPos();
        }

        private void Config_Button_Click(object sender, RoutedEventArgs e)
        {
            // Validates and sends the room settings. Text that fails to parse is replaced by the
            // device's value and nothing is sent; numbers out of range stop the method with no
            // message. Room must be 1 to 8. In unit mode the unit must be 1 to 98, with 0 turned
            // into 1, while the other type always sends unit 99.
            UInt32 TempRoomNo = Convert.ToUInt32(gDeviceInfo.RoomNo);
            UInt32 TempUnitNo = Convert.ToUInt32(gDeviceInfo.UnitNo);
            UInt32 TempDialTab = (UInt32)DialTab_ComboBox.SelectedIndex;

            try
            {
                TempRoomNo = Convert.ToUInt32(RoomNo_TextBox.Text);
            }
            catch
            {
                RoomNo_TextBox.Text = gDeviceInfo.RoomNo;
                return;
            }

            if (Type_ComboBox.SelectedIndex == 0)
            {
                try
                {
                    TempUnitNo = Convert.ToUInt32(UnitNo_TextBox.Text);
                    if(TempUnitNo == 0)
                        TempUnitNo = 1;
                }
                catch
                {
                    UnitNo_TextBox.Text = gDeviceInfo.UnitNo;
                    return;
                }
            }
            else
            {
                TempUnitNo = 99;
            }

            // Example: a room of "9" or "0" parses but stops here without a message.
            if (TempRoomNo < 1 || TempRoomNo > 8)
                return;

            if (Type_ComboBox.SelectedIndex == 0 && (TempUnitNo < 1 || TempUnitNo > 98))
                return;

            SetRoomInfo Info = new SetRoomInfo();
            // AreaNo is sent as 0.
            Info.AreaNo = 0;
            Info.UnitNo = TempUnitNo;
            Info.RoomNo = TempRoomNo;
            Info.DialTab = TempDialTab;
            string jsonData= JsonConvert.SerializeObject(Info);

            // One byte longer than the JSON, leaving a trailing zero byte after the ASCII text.
            // Counting characters gives the byte count because the serialized property names and
            // numbers are all ASCII.
            byte[] SendBuf = new byte[jsonData.Length + 1];
            Encoding.ASCII.GetBytes(jsonData).CopyTo(SendBuf, 0);

            // The SET_ROOMNO reply closes this window.
            NetFloorTool.Network.Commucation.SendByUnicast(NetFloorTool.Com.FloorComOrder.FLOORTOOL_COM_SET_ROOMNO, SendBuf, gDeviceInfo.IP);
        }
    }
}
