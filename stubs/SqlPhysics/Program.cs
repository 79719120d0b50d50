// Stand-in for the instrument's SQL Server instance .\sqlphysics, a server that can't be had on
// this machine. It answers the instance look-up on UDP port 1434 of 127.0.0.1, speaks enough TDS
// on a loopback TCP port for SqlClient to log in and run batches, and hands each batch to
// Database, which runs the statements that the wizard sends.
// Usage: SqlPhysics <catalog folder> <working align data folder> <BoxSerialNumber>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlPhysics
{
    public static class Program
    {
        private const string InstanceName = "sqlphysics";

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: SqlPhysics <catalog folder> <working align data folder> <BoxSerialNumber>");
                Environment.Exit(2);
            }
            Database database = new Database(args[0], args[1], args[2]);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            UdpClient browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            new Thread(() => AnswerInstanceLookups(browser, port)) { IsBackground = true }.Start();
            Console.WriteLine("SqlPhysics: instance {0} on TCP port {1}", InstanceName, port);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, database)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers 0x04 + instance name with 0x05, a uint16 LE length and the instance's details.
        /// </summary>
        private static void AnswerInstanceLookups(UdpClient browser, int port)
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = browser.Receive(ref from);
                string name = request.Length > 1 ? Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0') : "";
                // Only the unicast request for one instance, 0x04, is answered; SQL Server Browser
                // also answers the 0x02 and 0x03 requests that list every instance.
                if (request[0] != 0x04 || !name.Equals(InstanceName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                byte[] text = Encoding.ASCII.GetBytes(string.Format(
                    "ServerName;{0};InstanceName;{1};IsClustered;No;Version;15.0.0.0;tcp;{2};;",
                    Dns.GetHostName(), InstanceName.ToUpperInvariant(), port));
                byte[] reply = new byte[3 + text.Length];
                reply[0] = 0x05;
                BitConverter.GetBytes((ushort)text.Length).CopyTo(reply, 1);
                text.CopyTo(reply, 3);
                browser.Send(reply, reply.Length, from);
            }
        }

        private static void Serve(TcpClient client, Database database)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        // Any other type, such as an RPC request (0x03) or an attention (0x06),
                        // gets no reply here. SQL Server runs the RPC, or acknowledges the
                        // attention with a DONE token.
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: VERSION, then ENCRYPTION = not supported
                                WriteMessage(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
                                break;
                            case 0x10: // LOGIN7: the password is not checked
                                WriteMessage(stream, LoginAck());
                                break;
                            case 0x01: // SQL batch: ALL_HEADERS, then the text in UTF-16LE
                                int headers = BitConverter.ToInt32(message, 0);
                                string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
                                WriteMessage(stream, database.Execute(sql));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message until the one whose status has bit 0x01.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header, 8))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                byte[] part = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, part, part.Length))
                {
                    message = null;
                    return false;
                }
                payload.Write(part, 0, part.Length);
            } while ((header[1] & 0x01) == 0);
            message = payload.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                {
                    return false;
                }
                done += read;
            }
            return true;
        }

        /// <summary>
        /// Sends a reply (type 0x04) cut into packets of at most 4096 bytes.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] payload)
        {
            // Packets are cut at 4096 bytes whatever packet size the client asked for in LOGIN7;
            // SQL Server uses the negotiated size.
            const int maxPart = 4096 - 8;
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(maxPart, payload.Length - offset);
                bool last = offset + length == payload.Length;
                int total = length + 8;
                byte[] packet = new byte[total];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(total >> 8);
                packet[3] = (byte)total;
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, total);
                offset += length;
            } while (offset < payload.Length);
        }

        /// <summary>
        /// The reply holds only LOGINACK and DONE; SQL Server also sends ENVCHANGE tokens, such as
        /// the database and the packet size.
        /// </summary>
        private static byte[] LoginAck()
        {
            List<byte> ack = new List<byte> { 0x01, 0x74, 0x00, 0x00, 0x04 };
            ack.AddRange(Tokens.BVarChar("SqlPhysics"));
            ack.AddRange(new byte[] { 15, 0, 0, 0 });
            List<byte> reply = new List<byte> { 0xAD };
            reply.AddRange(BitConverter.GetBytes((ushort)ack.Count));
            reply.AddRange(ack);
            reply.AddRange(Tokens.Done(0x0000, 0));
            return reply.ToArray();
        }
    }

    /// <summary>
    /// The TDS tokens of a reply.
    /// </summary>
    public static class Tokens
    {
        public static byte[] BVarChar(string text)
        {
            List<byte> bytes = new List<byte> { (byte)text.Length };
            bytes.AddRange(Encoding.Unicode.GetBytes(text));
            return bytes.ToArray();
        }

        public static byte[] Done(ushort status, ulong rowCount)
        {
            List<byte> bytes = new List<byte> { 0xFD };
            bytes.AddRange(BitConverter.GetBytes(status));
            bytes.AddRange(BitConverter.GetBytes((ushort)0));
            bytes.AddRange(BitConverter.GetBytes(rowCount));
            return bytes.ToArray();
        }

        /// <summary>
        /// An ERROR token of class 16, which SqlClient throws as SqlException, and its DONE.
        /// </summary>
        public static byte[] Error(int number, string message)
        {
            List<byte> body = new List<byte>();
            body.AddRange(BitConverter.GetBytes(number));
            body.Add(1);
            body.Add(16);
            body.AddRange(BitConverter.GetBytes((ushort)message.Length));
            body.AddRange(Encoding.Unicode.GetBytes(message));
            body.AddRange(BVarChar("SQLPHYSICS"));
            body.AddRange(BVarChar(""));
            // The state is always 1 and the line number always 1; SQL Server reports the real
            // state and the line within the batch.
            body.AddRange(BitConverter.GetBytes(1));
            List<byte> bytes = new List<byte> { 0xAA };
            bytes.AddRange(BitConverter.GetBytes((ushort)body.Count));
            bytes.AddRange(body);
            bytes.AddRange(Done(0x0002, 0));
            return bytes.ToArray();
        }

        /// <summary>
        /// One NVARCHAR column and one row holding value.
        /// </summary>
        public static byte[] SingleValue(string column, string value)
        {
            List<byte> bytes = new List<byte> { 0x81, 1, 0, 0, 0, 0, 0, 0, 0, 0xE7 };
            bytes.AddRange(BitConverter.GetBytes((ushort)8000));
            bytes.AddRange(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            bytes.AddRange(BVarChar(column));
            bytes.Add(0xD1);
            bytes.AddRange(BitConverter.GetBytes((ushort)(value.Length * 2)));
            bytes.AddRange(Encoding.Unicode.GetBytes(value));
            bytes.AddRange(Done(0x0010, 1));
            return bytes.ToArray();
        }
    }
}
