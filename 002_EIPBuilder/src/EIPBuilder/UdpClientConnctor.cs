/*
 * Sends one UDP datagram to a given address and reads replies through the client created by that
 * send, so CheckBuffer and Recv need a prior Send.
 */
using System.Net.Sockets;
using System.Net;
using System;

namespace EIPBuilder
{
    public class UdpClientConnctor
    {
        private UdpClient udpClient;
        public IPEndPoint ipep;

        public void Send(string IP, int Port, byte[] sendBuf, int sendlen)
        {
            // Port is already an int; IPAddress.Parse throws on a malformed IP string.
            ipep = new IPEndPoint(IPAddress.Parse(IP), System.Convert.ToInt32(Port));
            this.udpClient = new UdpClient();
            udpClient.Send(sendBuf, sendlen, ipep);
        }

        public int CheckBuffer()
        {
            // Bytes waiting on the socket from the client created by the latest Send.
            return (udpClient.Available);
        }

        public byte[] Recv()
        {
            // Receive overwrites ipep with the sender's endpoint, so after a reply ipep holds the
            // address that answered.
            return (udpClient.Receive(ref ipep));
        }

        public void Close()
        {

            if (udpClient != null)
                this.udpClient.Close();
        }
    }
}
