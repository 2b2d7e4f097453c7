/*
 * Finds devices by broadcasting a fixed UDP query from each local IPv4 address. Scan makes a fresh
 * result queue and binds one client per address. For each client it starts an asynchronous
 * receive, sends the query and waits 200 ms before disposing it. The UDP callback turns each
 * matching reply into a WBAController, enqueues it and rearms the receive. Scan errors go out
 * through OnMsg, and callback errors are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CalteDor
{
    public static class WBA
    {
        #region Static Defines

        private const int ProtoCessorPort = 1024;

        #endregion

        #region Delegates

        public delegate void MsgDelegate(string msg);

        #endregion

        #region Events

        public static event MsgDelegate OnMsg;

        #endregion

        #region Fields
        
        // Receive callbacks add to it on I/O threads while Scan reads it, so it is a concurrent queue.
        private static ConcurrentQueue<WBAController> ctrls;

        private static readonly object scanLock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// The address that Scan sends its query to.
        /// </summary>
        public static IPAddress BroadcastAddress { get; set; } = new IPAddress(new byte[] { 255, 255, 255, 255 });

        #endregion

        #region Public Methods

        public static WBAController[] Scan()
        {
            // Scans run one at a time, so one scan can't replace the queue that another is filling.
            lock (scanLock)
            {
                ctrls = new ConcurrentQueue<WBAController>();

                try
                {
                    // Addresses come from the host's own DNS entry. One failing address ends the
                    // whole loop, because the try wraps all of it, and Scan then returns whatever
                    // was already collected.
                    foreach (IPAddress ipa in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        if (ipa.AddressFamily != AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        // Port 0 picks a free port, and binding to this address makes the query
                        // leave through its interface.
                        using (UdpClient udpClient = new UdpClient(new IPEndPoint(ipa, 0)))
                        {
                            udpClient.EnableBroadcast = true;

                            // Receiving starts before the send, so an early reply is not missed.
                            udpClient.BeginReceive(UDP, udpClient);

                            byte[] req = new byte[196];
                            req[0] = 0x05;
                            req[1] = 0x01;

                            udpClient.Send(req, req.Length, new IPEndPoint(BroadcastAddress, ProtoCessorPort));

                            // Replies are collected only while the client is alive, so answers
                            // arriving after this wait are lost once it is disposed.
                            Thread.Sleep(200);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SendMessage("Scan", ex);
                }

                return ctrls.ToArray();
            }
        }

        #endregion

        #region Private Methods

        private static void SendMessage(string msg)
        {
            if (OnMsg != null)
            {
                OnMsg(msg);
            }
        }

        private static void SendMessage(string txt, Exception ex)
        {
            SendMessage(string.Format("{0}, {1}", txt, ex.Message));
        }

        private static void UDP(IAsyncResult ar)
        {
            try
            {
                UdpClient c = (UdpClient)ar.AsyncState;

                IPEndPoint ipa = new IPEndPoint(0L, 0);

                // EndReceive fills ipa with the sender's endpoint, which becomes the controller's
                // IPA.
                byte[] reply = c.EndReceive(ar, ref ipa);

                if (reply.Length > 2 && reply[0] == 0x06 && reply[1] == 0x01)
                {
                    // After the two header bytes are skipped, the reply splits on zero bytes. s[0]
                    // is the name, s[1] past its first two bytes is the version, and s[2] is the
                    // startup text. The MAC comes from bytes 0x8A to 0x8F of the whole reply, or
                    // is empty if the reply is shorter.
                    byte[][] s = Split(reply, 0x00, 2);

                    if (s.GetLength(0) >= 3)
                    {
                        ctrls.Enqueue(new WBAController()
                        {
                            IPA = ipa,
                            Name = System.Text.Encoding.ASCII.GetString(s[0]),
                            Version = System.Text.Encoding.ASCII.GetString(s[1], 2, s[1].Length - 2),
                            Startup = System.Text.Encoding.ASCII.GetString(s[2]),
                            MACAddress = WBAController.BufToMAC(reply, 0x8A)
                        });
                    }
                }

                // Rearming keeps listening for more replies to the same broadcast until the client
                // is disposed.
                c.BeginReceive(UDP, c);
            }
            catch (Exception)
            {
                // Eat all errors
            }
        }

        /// <summary>
        /// Returns the pieces of buf between splitValue bytes after dropping the first skipCount
        /// bytes, and runs of the separator yield no empty pieces. For 06 01 41 00 00 42 with skip
        /// 2, the result is [41] and [42].
        /// </summary>
        private static byte[][] Split(byte[] buf, byte splitValue, int skipCount)
        {
            Queue<byte[]> splitBuf = new Queue<byte[]>();
            Queue<byte> piece = new Queue<byte>();

            foreach (var b in buf)
            {
                if (skipCount > 0)
                {
                    skipCount--;
                    continue;
                }

                if (b == splitValue)
                {
                    if (piece.Count > 0)
                    {
                        splitBuf.Enqueue(piece.ToArray());
                        piece = new Queue<byte>();
                    }

                    continue;
                }

                piece.Enqueue(b);
            }

            if (piece.Count > 0)
            {
                splitBuf.Enqueue(piece.ToArray());
            }

            return splitBuf.ToArray();
        }

        #endregion
    }
}
