/*
 * Builds request payloads for floor devices and hands them to Commucation along with an order
 * code. A device search is broadcast, while upgrade, room-number and database requests are unicast
 * to DstIP. Payloads are either a single zero byte or zero-terminated JSON.
 */
using NetFloorTool.Com;
using NetFloorTool.Network;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace NetFloorTool.Com
{
    public partial class ComEvent
    {
        /// <summary>
        /// The search is broadcast because no device address is known yet; its payload is one zero
        /// byte.
        /// </summary>
        public static void SendSerachEvent()
        {
            byte[] DataBytes = new byte[1];
            DataBytes[0] = 0;

            Commucation.SendByBroadcast(FloorComOrder.FLOORTOOL_COM_SERACH, DataBytes);

        }

        public static void SendDeviceUpgradeEvent(string DstIP, string DeviceName, List<string> FileName, List<string> MD5)
        {
            UpgradeInfoObject UpgradeObject = new UpgradeInfoObject();

            UpgradeObject.DeviceName = DeviceName;
            UpgradeObject.FileName = FileName;
            UpgradeObject.MD5 = MD5;

            var json = JsonConvert.SerializeObject(UpgradeObject);

            // Array is one byte longer than the UTF-8 JSON, so the last byte stays zero and ends
            // the string; names outside ASCII travel as UTF-8, as contacts do.
            byte[] DataBytes = new byte[System.Text.Encoding.UTF8.GetByteCount(json) + 1];

            System.Text.Encoding.UTF8.GetBytes(json).CopyTo(DataBytes, 0);

            Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE, DataBytes, DstIP);
        }

        public static void SendSetRoomNoEvent(string DstIP, int AreaNo, int UnitNo, int RoomNo)
        {
            Dictionary<string, int> RoomNo_Dictionary = new Dictionary<string, int>
            {
                { "AreaNo", AreaNo },
                { "UnitNo", UnitNo },
                { "RoomNo", RoomNo }
            };

            var json = JsonConvert.SerializeObject(RoomNo_Dictionary);
            Console.WriteLine(json);

            // The JSON holds only ASCII keys and digits, so its character count equals its byte
            // count. For example, AreaNo 1, UnitNo 2 and RoomNo 3 give the 34-character
            // {"AreaNo":1,"UnitNo":2,"RoomNo":3} in a 35-byte array whose last byte stays zero.
            byte[] DataBytes = new byte[json.Length + 1];
            System.Text.Encoding.ASCII.GetBytes(json).CopyTo(DataBytes, 0);

            Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_SET_ROOMNO, DataBytes, DstIP);
        }

        public static void GetCardInfoDatabase(string DstIP)
        {
            // A new array is zero-filled, so this sends the same single zero byte as the search.
            // Only the order code separates it from the contact request.
            byte[] DataBytes = new byte[1];

            Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_GET_CARD_DB, DataBytes, DstIP);
        }

        public static void GetContactDatabase(string DstIP)
        {
            byte[] DataBytes = new byte[1];

            Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_GET_CONTACT_DB, DataBytes, DstIP);
        }
    }
}
