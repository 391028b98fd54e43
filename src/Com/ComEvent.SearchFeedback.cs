/*
 * Turns one device's reply to a network search into a DeviceInfo and adds it to the shared
 * DeviceInfoCollection.DeviceList. The reply is ASCII JSON whose fields are copied one at a time,
 * and most fields are copied only when present. The address block accepts either a list of rooms
 * per ring button or a single room number. The list is then changed on the WPF dispatcher, and the
 * reply is added only if no listed device already has the same MAC.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using NetFloorTool.Device;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;

namespace NetFloorTool.Com
{
    /// <summary>
    /// 事件处理
    /// </summary>
    public partial class ComEvent
    {
        private static void HandleSerachFeedback(byte[] RecvBuf)
        {
            string json = Encoding.ASCII.GetString(RecvBuf);
            // Indexing a missing key through the dynamic JObject yields null, which is why each
            // field below is null-checked before it is copied; NetworkInfo itself is read without
            // a check, so the reply is expected to carry it.
            dynamic jobject = (JObject)JsonConvert.DeserializeObject(json);
            DeviceInfo Device = new DeviceInfo();
            string value;

            value = jobject["NetworkInfo"]["IP"];
            if (value != null)
                Device.IP = value;
            value = jobject["NetworkInfo"]["MAC"];
            if (value != null)
                Device.MAC = value;
            value = jobject["DeviceType"];
            if (value != null)
                Device.DeviceType = value;
            value = jobject["Firmware"];
            if (value != null)
                Device.Firmware = value;


            if (jobject["Address"] != null)
            {
                value = jobject["Address"]["FloorNo"];
                if (value != null)
                    Device.FloorNo = value;
                value = jobject["Address"]["AreaNo"];
                if (value != null)
                    Device.AreaNo = value;
                value = jobject["Address"]["UnitNo"];
                // A missing UnitNo becomes "0", while a missing FloorNo or AreaNo keeps whatever
                // DeviceInfo starts with.
                if (value != null)
                    Device.UnitNo = value;
                else
                    Device.UnitNo = "0";
                // The try block chooses between the two RoomNo shapes: an array such as
                // [{"RingButton":1,"RoomNo":"101"},{"RingButton":2,"RoomNo":"102"}] maps button 1
                // to "101" and button 2 to "102" and marks multi-room support.
                try
                {
                    JArray RoomNo = jobject["Address"]["RoomNo"];
                    if (RoomNo != null)
                    {
                        for (int i = 0; i < RoomNo.Count; i++)
                        {
                            var Item = RoomNo[i];
                            Device.DoorStationInfo.MultiDeviceRoomNo.Add((int)Item["RingButton"], (string)Item["RoomNo"]);
                        }
                    }
                    else
                        Device.RoomNo = "0";

                    if (jobject["RingButton"] != null)
                    {
                        Device.DoorStationInfo.RingButton = jobject["RingButton"];
                    }
                    if (jobject["MaxRingButton"] != null)
                    {
                        Device.DoorStationInfo.MaxRingButton = jobject["MaxRingButton"];
                    }
                    Device.DoorStationInfo.SupportMultiRoomNo = true;
                }
                catch (Exception)
                {
                    // A plain string RoomNo cannot convert to JArray, so it lands here and is
                    // treated as a single room behind one ring button.
                    Device.RoomNo = (string)(jobject["Address"]["RoomNo"]);
                    Device.DoorStationInfo.RingButton = 1;
                    Device.DoorStationInfo.MaxRingButton = 1;
                    Device.DoorStationInfo.SupportMultiRoomNo = false;
                }
                value = jobject["Address"]["Extension"];
                if (value != null)
                    Device.Extension = value;
                value = jobject["Address"]["RelatedNo"];
                // RelatedNo is trimmed of surrounding whitespace before it is stored; the other
                // address fields are stored as received.
                if (value != null)
                    Device.RelatedNo = value.Trim();
            }


            if (jobject["Skill"] != null)
            {
                // Each skill flag is copied only when it is true, so a false or absent flag leaves
                // the DeviceInfo default in place.
                if (jobject["Skill"]["Config"] == true)
                {
                    Device.Skill.Config = jobject["Skill"]["Config"];
                }
                if (jobject["Skill"]["Password"] == true)
                {
                    Device.Skill.Password = jobject["Skill"]["Password"];
                }
                if (jobject["Skill"]["CardManage"] == true)
                {
                    Device.Skill.CardManage = jobject["Skill"]["CardManage"];
                }
                if (jobject["Skill"]["Contact"] == true)
                {
                    Device.Skill.Contact = jobject["Skill"]["Contact"];
                }
            }
            if (jobject["Config"] != null)
            {
                if (jobject["Config"]["DialTab"] != null)
                {
                    Device.FloorDoorStationInfo.DialTab = Convert.ToInt32(jobject["Config"]["DialTab"]);
                }
            }

            // The work is queued to the thread pool and then posted to the application dispatcher,
            // so the list is checked and changed on the dispatcher thread rather than on the
            // thread that received the reply.
            ThreadPool.QueueUserWorkItem(
                             new WaitCallback(
                                 delegate (object b)
                                 {
                                     SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                                     SynchronizationContext.Current.Post(
                                         pl =>
                                         {
                                             bool flag = false;
                                             // Devices are matched by MAC only, so a later reply
                                             // from an already listed device is dropped and does
                                             // not update its entry.
                                             for (int i = 0; i < DeviceInfoCollection.DeviceList.Count(); i++)
                                             {
                                                 if (DeviceInfoCollection.DeviceList[i].MAC.Equals(Device.MAC))
                                                 {
                                                     flag = true;
                                                     break;
                                                 }
                                             }
                                             if (!flag)
                                             {
                                                 DeviceInfoCollection.DeviceList.Add(Device);
                                             }
                                         }, null);
                                 }));
        }
    }
}
