// Replacement for the CodePlex.JPMikkers.TFTP library, which no package registry here serves.
// A small TFTP server (RFC 1350, octet mode, options ignored) with only the members the tool calls,
// written from those callers.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CodePlex.JPMikkers.TFTP
{
    public class TFTPServer
    {
        const byte OpRead = 1, OpWrite = 2, OpData = 3, OpAck = 4, OpError = 5;
        const int BlockSize = 512, Timeout = 1000, Tries = 5;

        public string RootPath;
        public bool AllowRead;
        public IPEndPoint EndPoint;

        UdpClient gListener;

        public void Start()
        {
            UdpClient Listener = new UdpClient(EndPoint);
            gListener = Listener;
            Thread ListenThread = new Thread(() => Listen(Listener));
            ListenThread.IsBackground = true;
            ListenThread.Start();
        }

        public void Stop()
        {
            gListener?.Close();
            gListener = null;
        }

        void Listen(UdpClient Listener)
        {
            IPEndPoint Remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] Request;
                try
                {
                    Request = Listener.Receive(ref Remote);
                }
                catch (Exception)
                {
                    if (Listener != gListener)
                        return;
                    continue;
                }

                IPEndPoint Client = Remote;
                Thread TransferThread = new Thread(() => Transfer(Request, Client));
                TransferThread.IsBackground = true;
                TransferThread.Start();
            }
        }

        //每个传输使用自己的端口
        void Transfer(byte[] Request, IPEndPoint Client)
        {
            using (UdpClient Socket = new UdpClient(new IPEndPoint(EndPoint.Address, 0)))
            {
                Socket.Client.ReceiveTimeout = Timeout;
                try
                {
                    int Op = Request[0] << 8 | Request[1];
                    string[] Fields = Encoding.ASCII.GetString(Request, 2, Request.Length - 2).Split('\0');
                    string Root = Path.GetFullPath(RootPath);
                    string FileName = Path.GetFullPath(Path.Combine(Root, Fields[0]));

                    if (!FileName.StartsWith(Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                        SendError(Socket, Client, 2, "Access violation");
                    else if (Op == OpRead && !AllowRead)
                        SendError(Socket, Client, 2, "Read not allowed");
                    else if (Op == OpRead && !File.Exists(FileName))
                        SendError(Socket, Client, 1, "File not found");
                    else if (Op == OpRead)
                        SendFile(Socket, Client, FileName);
                    else if (Op == OpWrite)
                        ReceiveFile(Socket, Client, FileName);
                    else
                        SendError(Socket, Client, 4, "Illegal operation");
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }
        }

        void SendFile(UdpClient Socket, IPEndPoint Client, string FileName)
        {
            using (FileStream Source = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                ushort Block = 0;
                int Length = BlockSize;
                // A file whose size is a multiple of 512 ends with an empty block.
                while (Length == BlockSize)
                {
                    Block++;
                    byte[] Packet = new byte[4 + BlockSize];
                    Length = Source.ReadAtLeast(Packet.AsSpan(4), BlockSize, false);
                    Packet[1] = OpData;
                    Packet[2] = (byte)(Block >> 8);
                    Packet[3] = (byte)Block;
                    Array.Resize(ref Packet, 4 + Length);
                    if (!Exchange(Socket, Client, Packet, OpAck, Block, out _))
                        return;
                }
            }
        }

        void ReceiveFile(UdpClient Socket, IPEndPoint Client, string FileName)
        {
            using (MemoryStream Data = new MemoryStream())
            {
                ushort Block = 0;
                byte[] Ack = new byte[] { 0, OpAck, 0, 0 };
                byte[] Packet;
                do
                {
                    if (!Exchange(Socket, Client, Ack, OpData, (ushort)(Block + 1), out Packet))
                        return;
                    Block++;
                    Data.Write(Packet, 4, Packet.Length - 4);
                    Ack = new byte[] { 0, OpAck, (byte)(Block >> 8), (byte)Block };
                } while (Packet.Length - 4 == BlockSize);

                // The file is complete on disk before the last ACK lets the device report it.
                File.WriteAllBytes(FileName, Data.ToArray());
                Socket.Send(Ack, Ack.Length, Client);
            }
        }

        /// <summary>
        /// Sends Packet until the client answers with the expected opcode and block number, giving
        /// up after a few tries.
        /// </summary>
        bool Exchange(UdpClient Socket, IPEndPoint Client, byte[] Packet, byte Op, ushort Block, out byte[] Answer)
        {
            for (int i = 0; i < Tries; i++)
            {
                Socket.Send(Packet, Packet.Length, Client);
                DateTime Deadline = DateTime.Now.AddMilliseconds(Timeout);
                while (DateTime.Now < Deadline)
                {
                    IPEndPoint Remote = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        Answer = Socket.Receive(ref Remote);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    if (!Remote.Equals(Client) || Answer.Length < 4)
                        continue;
                    if ((Answer[0] << 8 | Answer[1]) == OpError)
                    {
                        Answer = null;
                        return false;
                    }
                    if ((Answer[0] << 8 | Answer[1]) == Op && (ushort)(Answer[2] << 8 | Answer[3]) == Block)
                        return true;
                }
            }
            Answer = null;
            return false;
        }

        void SendError(UdpClient Socket, IPEndPoint Client, byte Code, string Message)
        {
            byte[] Text = Encoding.ASCII.GetBytes(Message);
            byte[] Packet = new byte[5 + Text.Length];
            Packet[1] = OpError;
            Packet[3] = (byte)Code;
            Text.CopyTo(Packet, 4);
            Socket.Send(Packet, Packet.Length, Client);
        }
    }
}
