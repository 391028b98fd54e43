using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetFloorTool.Com;
using NetFloorTool.Device;
using NetFloorTool.Network;
using Xunit;

namespace NetFloorTool.Tests
{
    // A UdpClient on the device port plays the device; every frame stays on 127.0.0.1.
    public class ComEventTests : IDisposable
    {
        readonly UdpClient Device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 25567));

        public ComEventTests()
        {
            Commucation.SelectIP = "127.0.0.1";
            Commucation.BroadcastIP = "127.0.0.1";
            Commucation.Start();
            Device.Client.ReceiveTimeout = 5000;
        }

        public void Dispose()
        {
            Commucation.RegisterComMsgHandle = null;
            Device.Close();
        }

        (FloorComOrder Order, string Data) Receive()
        {
            IPEndPoint Remote = new IPEndPoint(IPAddress.Any, 0);
            byte[] Frame = Device.Receive(ref Remote);
            Assert.Equal(25568, Remote.Port);
            return ((FloorComOrder)BinaryPrimitives.ReadInt32LittleEndian(Frame), Encoding.ASCII.GetString(Frame, 4, Frame.Length - 4));
        }

        void SendToTool(FloorComOrder Order, string Data)
        {
            byte[] Frame = new byte[4 + Data.Length];
            BinaryPrimitives.WriteInt32LittleEndian(Frame, (int)Order);
            Encoding.ASCII.GetBytes(Data).CopyTo(Frame, 4);
            Device.Send(Frame, Frame.Length, new IPEndPoint(IPAddress.Loopback, 25568));
        }

        static void WaitFor(Func<bool> Condition)
        {
            for (int i = 0; i < 100 && !Condition(); i++)
                Thread.Sleep(50);
            Assert.True(Condition());
        }

        [Fact]
        public void SearchIsBroadcastWithOneZeroByte()
        {
            ComEvent.SendSerachEvent();
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_SERACH, "\0"), Receive());
        }

        [Fact]
        public void SetRoomNoSendsTheAddressAsJson()
        {
            ComEvent.SendSetRoomNoEvent("127.0.0.1", 1, 2, 301);
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_SET_ROOMNO, "{\"AreaNo\":1,\"UnitNo\":2,\"RoomNo\":301}\0"), Receive());
        }

        [Fact]
        public void UpgradeSendsFilesAndChecksums()
        {
            ComEvent.SendDeviceUpgradeEvent("127.0.0.1", "Monitor", new List<string> { "app.bin" }, new List<string> { "00ff" });
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE, "{\"DeviceName\":\"Monitor\",\"FileName\":[\"app.bin\"],\"MD5\":[\"00ff\"]}\0"), Receive());
        }

        [Fact]
        public void PlainRequestsSendOneZeroByte()
        {
            ComEvent.SendLedFlickerEvent("127.0.0.1");
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_LED_FLICKER, "\0"), Receive());
            ComEvent.SendClearRoomNoEvent("127.0.0.1");
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_CLEAR_ROOMNO, "\0"), Receive());
            ComEvent.GetCardInfoDatabase("127.0.0.1");
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_GET_CARD_DB, "\0"), Receive());
            ComEvent.GetContactDatabase("127.0.0.1");
            Assert.Equal((FloorComOrder.FLOORTOOL_COM_GET_CONTACT_DB, "\0"), Receive());
        }

        [Fact]
        public void UpgradeProgressReachesTheDeviceList()
        {
            DeviceInfo Monitor = new DeviceInfo { IP = "127.0.0.1" };
            DeviceInfoCollection.DeviceList.Add(Monitor);
            List<FloorComOrder> Handled = new List<FloorComOrder>();
            Commucation.RegisterComMsgHandle = (Order, Data, SrcIP) => { lock (Handled) Handled.Add(Order); };
            try
            {
                SendToTool(FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK, "{\"Type\":\"Download\",\"Error\":\"Start\"}");
                WaitFor(() => Monitor.Message == "Downloading");
                SendToTool(FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK, "{\"Type\":\"Burn\",\"Error\":\"OK\"}");
                WaitFor(() => Monitor.Message == "Upgrade OK");

                // A reply that is not JSON throws in its handler; the next one is still read.
                SendToTool(FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK, "not json");
                SendToTool(FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK, "{\"Type\":\"Download\",\"Error\":\"Timeout\"}");
                WaitFor(() => Monitor.Message == "Fail Timeout");
                lock (Handled)
                    Assert.Contains(FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK, Handled);
            }
            finally
            {
                DeviceInfoCollection.DeviceList.Remove(Monitor);
            }
        }
    }
}
