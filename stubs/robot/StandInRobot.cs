// Stand-in robot (not part of the library): a plain program that plays an RS or RC mower on one
// end of a virtual serial line and, if asked, on an HTTP address on this machine. It answers each
// API request in the layout the library's parser reads, keeps its EEPROM parameters and strings in
// tables, sends debug frames now and then, and prints every frame it receives ("RX AA-..").
//
// mono StandInRobot.exe --serial PATH [--http http://127.0.0.1:PORT/] --family 1|2
//     --configuration N --release N --mainboard N --board-version S --robot-serial S
//     --mainboard-serial S [--messages BITMAP,WELCOME,STOP,FAILURE] [--param ID=VALUE]..
//     [--misc SUBTYPE=HEXBYTES].. [--analog V,V,..] [--markers V,V,..] [--rom-crc N]
//     [--debug-interval MS]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInRobot
{
    public static class Program
    {
        const byte START_OF_PACKET = 0xAA, API = 30, DEBUG_TEXT = 20, DEBUG_VALUES = 21;
        const byte ACKNOWLEDGE = 4;

        static readonly Dictionary<string, List<string>> options = new Dictionary<string, List<string>>();
        static readonly Dictionary<int, uint> parameters = new Dictionary<int, uint>();
        static readonly Dictionary<int, string> strings = new Dictionary<int, string>();
        static readonly Dictionary<int, byte[]> miscellaneous = new Dictionary<int, byte[]>();
        static readonly object write_lock = new object();
        static FileStream serial_out;

        public static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!options.ContainsKey(args[i]))
                    options[args[i]] = new List<string>();
                options[args[i]].Add(args[i + 1]);
            }
            Load_tables();

            if (options.ContainsKey("--http"))
                new Thread(Serve_http) { IsBackground = true }.Start();
            int debug_interval = int.Parse(Option("--debug-interval", "0"));
            if (debug_interval > 0)
                new Thread(() => Send_debug(debug_interval)) { IsBackground = true }.Start();

            string serial = Option("--serial", null);
            if (serial == null)
            {
                Thread.Sleep(Timeout.Infinite);
                return;
            }
            // Separate streams for each direction: one shared stream would write its read buffer back.
            serial_out = new FileStream(serial, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            using (FileStream serial_in = new FileStream(serial, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            {
                Read_frames(serial_in, reply => Write_serial(reply));
            }
        }

        static string Option(string name, string default_value)
        {
            return options.ContainsKey(name) ? options[name].Last() : default_value;
        }

        static int Number(string name)
        {
            return int.Parse(Option(name, "0"));
        }

        static void Load_tables()
        {
            parameters.Clear();
            foreach (string param in options.ContainsKey("--param") ? options["--param"] : new List<string>())
                parameters[int.Parse(param.Split('=')[0])] = unchecked((uint)long.Parse(param.Split('=')[1]));
            strings[0] = Option("--board-version", "");
            strings[1] = Option("--robot-serial", "");
            strings[2] = Option("--mainboard-serial", "");
            foreach (string misc in options.ContainsKey("--misc") ? options["--misc"] : new List<string>())
            {
                string hex = misc.Split('=')[1];
                miscellaneous[int.Parse(misc.Split('=')[0])] = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
        }

        #region Frames
        static byte Check_sum(IList<byte> frame, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
                sum += frame[i];
            return (byte)~sum;
        }

        /// <summary>
        /// Start, length (the whole frame), the body, checksum.
        /// </summary>
        static byte[] Frame(IEnumerable<byte> body)
        {
            List<byte> frame = new List<byte>() { START_OF_PACKET, 0 };
            frame.AddRange(body);
            frame[1] = (byte)(frame.Count + 1);
            frame.Add(Check_sum(frame, frame.Count));
            return frame.ToArray();
        }

        static byte[] Reply(byte message_id, byte packet_id1, byte packet_id2, IEnumerable<byte> payload)
        {
            return Frame(new byte[] { API, message_id, packet_id1, packet_id2 }.Concat(payload));
        }

        static IEnumerable<byte> Word(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        static IEnumerable<byte> Long(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        static void Read_frames(Stream input, Action<byte[]> send)
        {
            List<byte> frame = new List<byte>();
            int value;
            while ((value = input.ReadByte()) >= 0)
            {
                if (frame.Count == 0 && value != START_OF_PACKET)
                    continue;
                frame.Add((byte)value);
                if (frame.Count > 1 && (frame[1] < 5 || frame.Count == frame[1]))
                {
                    if (frame[1] >= 5 && frame[frame.Count - 1] == Check_sum(frame, frame.Count - 1))
                        Answer(frame.ToArray(), send);
                    frame.Clear();
                }
            }
        }

        static void Write_serial(byte[] reply)
        {
            lock (write_lock)
            {
                serial_out.Write(reply, 0, reply.Length);
                serial_out.Flush();
            }
        }
        #endregion

        #region Requests
        static void Answer(byte[] request, Action<byte[]> send)
        {
            Console.WriteLine("RX " + BitConverter.ToString(request));
            if (request[2] != API)
                return;
            byte message_id = request[3], packet_id1 = request[4], packet_id2 = request[5];
            byte[] payload = request.Skip(6).Take(request.Length - 7).ToArray();
            byte[] acknowledge = Reply(ACKNOWLEDGE, packet_id1, packet_id2, new byte[0]);
            int family = Number("--family"), configuration = Number("--configuration");
            switch (message_id)
            {
                case 15: // robot configuration: family, configuration, release id, mainboard version
                    send(Frame(new byte[] { API, 15, (byte)family, (byte)configuration }.Concat(Word(Number("--release"))).Concat(new[] { (byte)Number("--mainboard") })));
                    break;
                case 5:  // dummy
                case 14: // reset
                    send(acknowledge);
                    break;
                case 8:  // factory default
                    Load_tables();
                    send(acknowledge);
                    break;
                case 6:  // parameter get: id, bitmap
                    send(Reply(6, packet_id1, packet_id2, Long(Parameter(payload[0] << 8 | payload[1]))));
                    break;
                case 7:  // parameter set: id, bitmap, value
                    parameters[payload[0] << 8 | payload[1]] = (uint)(payload[3] << 24 | payload[4] << 16 | payload[5] << 8 | payload[6]);
                    send(acknowledge);
                    break;
                case 25: // parameter range get: first id, last id
                    int first = payload[0] << 8 | payload[1], last = payload[2] << 8 | payload[3];
                    send(Reply(25, packet_id1, packet_id2, Enumerable.Range(first, Math.Max(0, Math.Min(last - first + 1, 62))).SelectMany(id => Long(Parameter(id)))));
                    send(acknowledge);
                    break;
                case 9:  // string get: the reply echoes the string id as its second packet id
                    int string_id = payload[0] << 8 | payload[1];
                    send(Reply(9, packet_id1, (byte)string_id, Encoding.ASCII.GetBytes(strings.ContainsKey(string_id) ? strings[string_id] : "")));
                    break;
                case 23: // string set: id, bitmap, length, text
                    strings[payload[0] << 8 | payload[1]] = Encoding.ASCII.GetString(payload, 4, payload[3]);
                    send(acknowledge);
                    break;
                case 1:  // analog data: count, then one word a value
                    int[] analog = Numbers("--analog", "512,1023,0");
                    send(Reply(1, packet_id1, packet_id2, new[] { (byte)analog.Length }.Concat(analog.SelectMany(Word))));
                    break;
                case 22: // miscellaneous: subtype, then its data (the request's own bytes if none was given)
                    int subtype = payload[0] << 8 | payload[1];
                    send(Reply(22, packet_id1, packet_id2, Word(subtype).Concat(miscellaneous.ContainsKey(subtype) ? miscellaneous[subtype] : payload.Skip(2))));
                    send(acknowledge);
                    break;
                case 28: // special information: type, then the markers
                    send(Reply(28, packet_id1, packet_id2, new[] { payload[0] }.Concat(Numbers("--markers", "1,-2,3").SelectMany(Word))));
                    break;
                case 34: // ROM CRC
                    send(Reply(34, packet_id1, packet_id2, Word(Number("--rom-crc"))));
                    break;
                case 3:  // BIT: the request's bytes are the inputs, their sum the output
                    bool full = configuration >= (family == 1 ? 3 : 4);
                    int[] words = new[] { payload.Length, 0, 0, 0, 0 }.Concat(payload.Select(b => (int)b)).Concat(new[] { payload.Sum(b => b) }).ToArray();
                    send(Reply(3, packet_id1, packet_id2, full ? Word(0).Concat(Word(words.Length)).Concat(words.SelectMany(Word)) : Word(0)));
                    break;
                case 27: // user messages, in place of the packet ids: bitmap, welcome, stop reason and system failure ids
                    int[] messages = Numbers("--messages", "0,0,0,0");
                    send(Frame(new byte[] { API, 27, (byte)messages[0] }.Concat(messages.Skip(1).SelectMany(Word))));
                    break;
            }
        }

        static uint Parameter(int id)
        {
            return parameters.ContainsKey(id) ? parameters[id] : 0;
        }

        static int[] Numbers(string name, string default_value)
        {
            return Option(name, default_value).Split(',').Select(int.Parse).ToArray();
        }
        #endregion

        #region Debug stream and HTTP
        /// <summary>
        /// A text frame, then a values frame of signed bytes: prefix 100, type 1, row 1, a counter, 7.
        /// </summary>
        static void Send_debug(int interval)
        {
            for (int counter = 0; ; counter = (counter + 1) % 100)
            {
                Thread.Sleep(interval);
                if (serial_out == null)
                    continue;
                Write_serial(Frame(new[] { DEBUG_TEXT }.Concat(Encoding.ASCII.GetBytes("robot debug " + counter))));
                Write_serial(Frame(new byte[] { DEBUG_VALUES, 0, 100, 1, 1, (byte)counter, 7 }));
            }
        }

        /// <summary>
        /// Each POST body holds request frames; the reply body holds the answers.
        /// </summary>
        static void Serve_http()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Option("--http", null));
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                MemoryStream replies = new MemoryStream();
                Read_frames(context.Request.InputStream, reply => replies.Write(reply, 0, reply.Length));
                context.Response.ContentLength64 = replies.Length;
                context.Response.OutputStream.Write(replies.ToArray(), 0, (int)replies.Length);
                context.Response.Close();
            }
        }
        #endregion
    }
}
