/*
 * Thin wrapper over TcpClient. Open connects, Send gets and stores the network stream, and
 * CheckBuffer and Recv read from that stored stream, so they only work after at least one Send.
 */
using System.Net.Sockets;
namespace EIPBuilder
{
    public class TcpClientConnctor
    {
        private TcpClient tcpClient;
        private NetworkStream stream;

        public void Open(string ip, int port)
        {
            this.tcpClient = new TcpClient(ip, port);
        }

        public void Send(byte[] sendBuf, int sendlen)
        {
            // The stream is fetched again and stored on every Send; CheckBuffer and Recv depend on
            // this field.
            this.stream = tcpClient.GetStream();
            stream.Write(sendBuf, 0, sendlen);
            stream.Flush();
        }

        public bool CheckBuffer()
        {
            return (stream.DataAvailable);
        }

        public byte[] Recv()
        {
            byte[] bytes = new byte[1500];
            // The returned array is always 1500 bytes; bytes that Read did not fill stay zero, and
            // the number of bytes read is not returned.
            stream.Read(bytes, 0, bytes.Length);
            return bytes;
        }

        public void Close()
        {
            if(tcpClient != null)
                this.tcpClient.Close();
        }
        public bool IsConnected()
        {
            return (tcpClient != null && tcpClient.Connected);
        }

        public void SetRecvTimeout(int ms)
        {
            // Once set, a blocking Read throws if no data arrives within ms milliseconds.
            this.tcpClient.ReceiveTimeout = ms;
        }

    }
}
