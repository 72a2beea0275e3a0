// Stands in for the controller, a device these machines lack: a Modbus TCP server on 127.0.0.1
// with the registers, files and discovery reply the program asks the controller for.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DradaRel.Controller
{
    public class Program
    {
        private const string Usage = "options: [--port N] [--xparams FILE] [--lang FILE] [--type ivk|plc] [--password ADDRESS=NUMBER]...";

        private static ushort[] registers = new ushort[65536];

        private static byte[] xparamsFile = null;

        private static ushort xparamsVersion = 0;

        private static byte[] langFile = null;

        private static ushort controllerType = 0;

        private static object consoleLock = new object();

        public static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            int port = 502;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        port = Convert.ToInt32(value);
                        break;
                    case "--xparams":
                        // The controller keeps its files in windows-1251, as the program decodes them.
                        xparamsFile = Encoding.GetEncoding(1251).GetBytes(File.ReadAllText(value));
                        xparamsVersion = Convert.ToUInt16(XDocument.Load(value).Root.Attribute("version").Value);
                        break;
                    case "--lang":
                        langFile = Encoding.GetEncoding(1251).GetBytes(File.ReadAllText(value));
                        break;
                    case "--type":
                        if (value == "ivk") controllerType = 0;
                        else if (value == "plc") controllerType = 1;
                        else
                        {
                            Console.WriteLine(Usage);
                            return 1;
                        }
                        break;
                    case "--password":
                        {
                            string[] parts = value.Split('=');
                            int address = Convert.ToInt32(parts[0]);
                            uint hash = Crc32.HashToUInt32(BitConverter.GetBytes(Convert.ToUInt32(parts[1])));
                            registers[address - 1] = (ushort)(hash >> 16);
                            registers[address] = (ushort)hash;
                        }
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 1;
                }
                i++;
            }

            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8001));
            Thread discovery = new Thread(() => Discovery(udp));
            discovery.IsBackground = true;
            discovery.Start();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Print(string.Format("Modbus TCP on 127.0.0.1:{0}, discovery on 127.0.0.1:8001", port));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => Serve(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        private static void Print(string line)
        {
            lock (consoleLock)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Answers the 5-byte query with serial, DHCP flag, IP, netmask, gateway, the name ended by
        /// NUL, then four characters and the 6-character RTOS version.
        /// </summary>
        private static void Discovery(UdpClient udp)
        {
            byte[] query = { 0x30, 0x20, 0x31, 0x20, 0x41 };
            byte[] reply = Encoding.GetEncoding(1251).GetBytes("DR00001 0 127.0.0.1 255.0.0.0 0.0.0.0 CONTROLLER\0ETH0V01.50\0");
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = udp.Receive(ref sender);
                if (data.Length != query.Length) continue;
                bool same = true;
                for (int i = 0; i < query.Length; i++)
                {
                    if (data[i] != query[i]) same = false;
                }
                if (!same) continue;
                udp.Send(reply, reply.Length, sender);
                Print(string.Format("discovery query from {0}", sender));
            }
        }

        private static bool ReadExact(NetworkStream stream, byte[] buffer, int count)
        {
            int n = 0;
            while (n < count)
            {
                int r = stream.Read(buffer, n, count - n);
                if (r == 0) return false;
                n += r;
            }
            return true;
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (ReadExact(stream, header, 7))
                {
                    int length = (header[4] << 8) | header[5];
                    byte[] pdu = new byte[length - 1];
                    if (!ReadExact(stream, pdu, pdu.Length)) break;
                    List<byte> answer = Answer(pdu);
                    byte[] frame = new byte[7 + answer.Count];
                    frame[0] = header[0];
                    frame[1] = header[1];
                    frame[4] = (byte)((answer.Count + 1) >> 8);
                    frame[5] = (byte)(answer.Count + 1);
                    frame[6] = header[6];
                    answer.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                Print("connection closed: " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }

        private static List<byte> ExceptionAnswer(byte function, byte code, string request)
        {
            Print(string.Format("{0}: exception {1}", request, code));
            return new List<byte> { (byte)(function | 0x80), code };
        }

        private static void AddRegister(List<byte> answer, int value)
        {
            answer.Add((byte)(value >> 8));
            answer.Add((byte)value);
        }

        private static List<byte> Answer(byte[] pdu)
        {
            byte function = pdu[0];
            List<byte> answer = new List<byte>();
            answer.Add(function);
            switch (function)
            {
                case 3:
                    {
                        int address = (pdu[1] << 8) | pdu[2];
                        int count = (pdu[3] << 8) | pdu[4];
                        string request = string.Format("read {0} registers from {1}", count, address);
                        // A Modbus server that keeps to the protocol answers exception 3 to a read
                        // count outside 1 to 125. This stub serves any count whose registers fit
                        // in its 65536-entry array. For example, address 65530 is served with
                        // count 6 (65536 is not above the length) and gets exception 2 with count
                        // 7.
                        if (address + count > registers.Length) return ExceptionAnswer(function, 2, request);
                        answer.Add((byte)(count * 2));
                        lock (registers)
                        {
                            for (int i = 0; i < count; i++) AddRegister(answer, registers[address + i]);
                        }
                        Print(request);
                    }
                    break;
                case 16:
                    {
                        int address = (pdu[1] << 8) | pdu[2];
                        int count = (pdu[3] << 8) | pdu[4];
                        string request = string.Format("write {0} registers from {1}", count, address);
                        // Here the byte count in pdu[5] is never compared with the register count,
                        // and a count above 123 is accepted. A protocol-conforming server answers
                        // exception 3 in both cases.
                        if (address + count > registers.Length) return ExceptionAnswer(function, 2, request);
                        lock (registers)
                        {
                            for (int i = 0; i < count; i++) registers[address + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                        }
                        for (int i = 1; i <= 4; i++) answer.Add(pdu[i]);
                        Print(request);
                    }
                    break;
                case 0x14:
                    {
                        int file = (pdu[1] << 8) | pdu[2];
                        int page = (pdu[3] << 8) | pdu[4];
                        string request = string.Format("file {0} page {1}", file, page);
                        List<int> data = FilePage(file, page);
                        if (data == null) return ExceptionAnswer(function, 2, request);
                        answer.Add((byte)(data.Count * 2));
                        foreach (int r in data) AddRegister(answer, r);
                        Print(request);
                    }
                    break;
                default:
                    return ExceptionAnswer(function, 1, string.Format("function {0}", function));
            }
            return answer;
        }

        /// <summary>
        /// Page 0 of file 1 is its page count and version, of file 101 its page count, of file 5
        /// the controller type. Page N of file 1 or 101 is 200 bytes from 200·(N−1), NUL padded,
        /// the two bytes of each register swapped. Null for anything else.
        /// </summary>
        private static List<int> FilePage(int file, int page)
        {
            byte[] content;
            switch (file)
            {
                case 1:
                    content = xparamsFile;
                    break;
                case 101:
                    content = langFile;
                    break;
                case 5:
                    if (page != 0) return null;
                    return new List<int> { controllerType };
                default:
                    return null;
            }
            if (content == null) return null;
            List<int> data = new List<int>();
            if (page == 0)
            {
                data.Add((content.Length + 199) / 200);
                if (file == 1) data.Add(xparamsVersion);
                return data;
            }
            int start = 200 * (page - 1);
            for (int i = 0; i < 100; i++)
            {
                int low = start + 2 * i;
                int b0 = low < content.Length ? content[low] : 0;
                int b1 = low + 1 < content.Length ? content[low + 1] : 0;
                data.Add((b1 << 8) | b0);
            }
            return data;
        }
    }
}
