// Stand-in for the ELVAZO server, not the ELVAZO server itself: it takes one client on
// 127.0.0.1, plays a script of what the server sends and reads, and prints what the client sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ELVAZO.NetworkClient.Stubs
{
    public static class ElvazoServer
    {
        /// <summary>
        /// ElvazoServer PORT SCRIPT
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Aufruf: ElvazoServer PORT SCRIPT");
                return 1;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Play(listener, File.ReadAllLines(args[1]), Console.Out);
            listener.Stop();
            return 0;
        }

        /// <summary>
        /// Takes one client, plays the script line by line, then closes the connection:
        /// "> text" sends text and CR ("\t" in text stands for TAB); "&lt;" reads one line and
        /// prints it as "&lt; line" (TAB shown as "\t"); "&lt;bin" reads a length line and that
        /// many bytes and prints them; ">file PATH" sends the file's length line and its bytes in
        /// one write. Other lines are comments.
        /// </summary>
        public static void Play(TcpListener listener, IEnumerable<string> script, TextWriter output)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                foreach (string step in script)
                {
                    if (step.StartsWith(">file "))
                    {
                        byte[] bytes = File.ReadAllBytes(step.Substring(6));
                        // One write, so the bytes arrive with the length line as a server may send them.
                        bytes = Encoding.Default.GetBytes(bytes.Length + "\r").Concat(bytes).ToArray();
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    else if (step.StartsWith("> "))
                    {
                        Send(stream, step.Substring(2).Replace("\\t", "\t"));
                    }
                    else if (step == "<bin")
                    {
                        byte[] bytes = new BinaryReader(stream).ReadBytes(int.Parse(ReadLine(stream)));
                        output.WriteLine("<bin " + Encoding.Default.GetString(bytes));
                    }
                    else if (step == "<")
                    {
                        output.WriteLine("< " + ReadLine(stream).Replace("\t", "\\t"));
                    }
                }
            }
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.Default.GetBytes(text + "\r");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads up to CR or the end of the connection. A byte order mark, which a client writing
        /// UTF-8 (Mono's default encoding) sends first, is not part of the line.
        /// </summary>
        private static string ReadLine(NetworkStream stream)
        {
            MemoryStream line = new MemoryStream();
            for (int b = stream.ReadByte(); b != 13 && b != -1; b = stream.ReadByte())
            {
                line.WriteByte((byte)b);
            }
            return Encoding.Default.GetString(line.ToArray()).TrimStart('\uFEFF');
        }
    }
}
