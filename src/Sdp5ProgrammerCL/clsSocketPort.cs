/*
 * TCP transport for the programmer. It connects to the given host on port 5023 and passes the
 * connection's stream and the receiver to StartReader. Strings are converted to ASCII bytes and
 * then written through the same stream as binary data.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Sdp5ProgrammerCL
{
    public class clsSocketPort : clsCommPort
    {
        const int SDP5_PORT = 5023;

        TcpClient _Client;

        public clsSocketPort(string address, InterfaceGet receiver)
        {
            _Client = new TcpClient(address, SDP5_PORT);
            StartReader(_Client.GetStream(), receiver);
        }

        public override void SendString(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            SendData(bytes, bytes.Length);
        }

        public override void SendData(byte[] data, Int32 size)
        {
            _Client.GetStream().Write(data, 0, size);
        }

        public override void ClosePort()
        {
            _Client.Close();
        }

        public override void Dispose()
        {
            _Client.Dispose();
        }

        public override bool IsOpen
        {
            // Connected reflects the socket's last operation, so it can stay true after the peer
            // closes until a read or write fails.
            get { return _Client.Connected; }
        }
    }
}
