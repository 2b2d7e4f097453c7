// Stand-in for the controllers that WBA.Scan looks for, which can't be had here. It listens on
// 127.0.0.1:1024 only and answers each query (0x05 0x01) with one reply for every controller named
// on its command line, each as "name,version,startup,MAC", for example
// "WBA-1,v2.35 rc,auto,00:1A:2B:3C:4D:5E". It runs until it is stopped.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ControllerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            List<byte[]> replies = new List<byte[]>();

            foreach (string arg in args)
            {
                replies.Add(Reply(arg.Split(',')));
            }

            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1024)))
            {
                Console.WriteLine("Listening on 127.0.0.1:1024 for {0} controller(s)", replies.Count);

                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req = udp.Receive(ref from);

                    if (req.Length < 2 || req[0] != 0x05 || req[1] != 0x01)
                    {
                        continue;
                    }

                    foreach (byte[] reply in replies)
                    {
                        udp.Send(reply, reply.Length, from);
                    }
                }
            }
        }

        /// <summary>
        /// 196 bytes: 0x06 0x01, then name, version (behind two bytes that Scan skips) and startup,
        /// each ended by a zero byte, and the six MAC bytes at 0x8A.
        /// </summary>
        private static byte[] Reply(string[] f)
        {
            byte[] buf = new byte[196];
            buf[0] = 0x06;
            buf[1] = 0x01;

            int pos = 2;

            foreach (string text in new[] { f[0], "\x01\x01" + f[1], f[2] })
            {
                pos += Encoding.ASCII.GetBytes(text, 0, text.Length, buf, pos) + 1;
            }

            string[] mac = f[3].Split(':');

            for (int i = 0; i < 6; i++)
            {
                buf[0x8A + i] = Convert.ToByte(mac[i], 16);
            }

            return buf;
        }
    }
}
