using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetFloorTool.Com;

namespace NetFloorTool.Network
{
    /// <summary>
    /// UDP link to the devices. A frame is the command code as a 4-byte little-endian Int32, then
    /// the data bytes; replies use the same frame.
    /// </summary>
    public class Commucation
    {
        const int DevicePort = 25567;
        const int ToolPort = 25568;

        public static string SelectIP;
        public static string BroadcastIP = "255.255.255.255";

        //当前打开窗口的处理函数
        public delegate void ComTaskDelegate(FloorComOrder Order, byte[] DataBuf, string SrcIP);
        public static ComTaskDelegate RegisterComMsgHandle;

        static UdpClient gClient;

        public static void Start()
        {
            gClient?.Close();
            UdpClient Client = new UdpClient(new IPEndPoint(IPAddress.Parse(SelectIP), ToolPort));
            Client.EnableBroadcast = true;
            gClient = Client;

            Thread RecvThread = new Thread(() => Receive(Client));
            RecvThread.IsBackground = true;
            RecvThread.Start();
        }

        public static void SendByBroadcast(FloorComOrder Order, byte[] DataBytes)
        {
            SendByUnicast(Order, DataBytes, BroadcastIP);
        }

        public static void SendByUnicast(FloorComOrder Order, byte[] DataBytes, string DstIP)
        {
            byte[] Frame = new byte[DataBytes.Length + 4];
            BinaryPrimitives.WriteInt32LittleEndian(Frame, (int)Order);
            DataBytes.CopyTo(Frame, 4);
            gClient.Send(Frame, Frame.Length, new IPEndPoint(IPAddress.Parse(DstIP), DevicePort));
        }

        static void Receive(UdpClient Client)
        {
            IPEndPoint Remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] Frame;
                try
                {
                    Frame = Client.Receive(ref Remote);
                }
                catch (Exception)
                {
                    // A closed socket ends the thread; a reset from an unreachable device does not.
                    if (Client != gClient || Client.Client == null)
                        return;
                    continue;
                }

                // A malformed reply makes its handler throw; the next datagram is still read.
                try
                {
                    FloorComOrder Order = (FloorComOrder)BinaryPrimitives.ReadInt32LittleEndian(Frame);
                    byte[] Data = Frame.AsSpan(4).ToArray();
                    string SrcIP = Remote.Address.ToString();

                    ComEvent.ComEventHandle(Order, SrcIP, Data);
                    RegisterComMsgHandle?.Invoke(Order, Data, SrcIP);
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }
        }
    }
}
