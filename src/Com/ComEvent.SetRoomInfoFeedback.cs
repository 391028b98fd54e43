/*
 * Parses a device's room-info feedback packet as JSON, decoded with the system default encoding,
 * into a fresh DeviceInfo. It then copies selected fields onto the matching entry in
 * DeviceInfoCollection.DeviceList. Parsing runs on the caller's thread. The list update is queued
 * to a thread-pool thread, which posts it to the WPF application dispatcher, so the entry changes
 * on the dispatcher thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetFloorTool.Device;

namespace NetFloorTool.Com
{
	public partial class ComEvent
	{
		private static void HandleSetRoomInfoFeedback(string SrcIP, byte[] RecvBuf)
		{
			var text = System.Text.Encoding.Default.GetString(RecvBuf);
			dynamic json = (JObject)JsonConvert.DeserializeObject(text);
			var Device = new DeviceInfo();
			text = json["NetworkInfo"]["IP"];
			if (text != null)
				Device.IP = text;
			text = json["NetworkInfo"]["MAC"];
			if (text != null)
				Device.MAC = text;
			text = json["DeviceType"];
			if (text != null)
				Device.DeviceType = text;
			text = json["Address"]["AreaNo"];
			if (text != null)
				Device.AreaNo = text;
			text = json["Address"]["UnitNo"];
			if (text != null)
				Device.UnitNo = text;
			text = json["Address"]["FloorNo"];
			if (text != null)
				Device.FloorNo = text;
			try
			{
				// RoomNo can be either an array of objects pairing a RingButton with a RoomNo, or
				// a single value. Assigning a non-array to JArray throws, so the catch handles the
				// single-room case with one ring button and multi-room support off.
				JArray array = json["Address"]["RoomNo"];
				if (array != null)
				{
					for (int i = 0; i < array.Count; i++)
					{
						dynamic item = array[i];
						Device.DoorStationInfo.MultiDeviceRoomNo.Add((int)item["RingButton"], (string)item["RoomNo"]);
					}
				}
				else
				{
					// A missing RoomNo key gives room number "0", while multi-room support stays
					// on.
					Device.RoomNo = "0";
				}
				if (json["RingButton"] != null)
				{
					Device.DoorStationInfo.RingButton = json["RingButton"];
				}
				if (json["MaxRingButton"] != null)
				{
					Device.DoorStationInfo.MaxRingButton = json["MaxRingButton"];
				}
				Device.DoorStationInfo.SupportMultiRoomNo = true;
			}
			catch (Exception)
			{
				Device.RoomNo = (string)json["Address"]["RoomNo"];
				Device.DoorStationInfo.RingButton = 1;
				Device.DoorStationInfo.MaxRingButton = 1;
				Device.DoorStationInfo.SupportMultiRoomNo = false;
			}
			text = json["Address"]["Extension"];
			if (text != null)
				Device.Extension = text;
			text = json["Address"]["RelatedNo"];
			if (text != null)
				Device.RelatedNo = text.Trim();
			if (json["Config"] != null)
			{
				if (json["Config"]["DialTab"] != null)
				{
					Device.FloorDoorStationInfo.DialTab = Convert.ToInt32(json["Config"]["DialTab"]);
				}
			}
			ThreadPool.QueueUserWorkItem(_ =>
			{
				SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
				SynchronizationContext.Current.Post(__ =>
				{
					// Only the first entry whose MAC equals the parsed MAC is updated, and a
					// packet with no matching entry changes nothing. IP and DeviceType are parsed
					// but not copied to the entry.
					for (var i = 0; i < DeviceInfoCollection.DeviceList.Count; i++)
					{
						if (DeviceInfoCollection.DeviceList[i].MAC.Equals(Device.MAC))
						{
							DeviceInfoCollection.DeviceList[i].AreaNo = Device.AreaNo;
							DeviceInfoCollection.DeviceList[i].UnitNo = Device.UnitNo;
							DeviceInfoCollection.DeviceList[i].RoomNo = Device.RoomNo;
							DeviceInfoCollection.DeviceList[i].Extension = Device.Extension;
							DeviceInfoCollection.DeviceList[i].RelatedNo = Device.RelatedNo;
							DeviceInfoCollection.DeviceList[i].DoorStationInfo = Device.DoorStationInfo;
							DeviceInfoCollection.DeviceList[i].RoomInfoString = "";
							DeviceInfoCollection.DeviceList[i].FloorNo = Device.FloorNo;
							DeviceInfoCollection.DeviceList[i].FloorDoorStationInfo = Device.FloorDoorStationInfo;
							break;
						}
					}
				}, null);
			});
		}
	}
}
