/*
 * Serial transport for the programmer. It opens the named port at 115200 baud with 8 data bits, no
 * parity and one stop bit, then passes the port's base stream and the receiver to StartReader.
 * Strings and binary chunks are written straight to the port.
 */
using System;
using System.IO.Ports;

namespace Sdp5ProgrammerCL
{
    public class clsSerialPort : clsCommPort
    {
        SerialPort _Port;

        public clsSerialPort(string portName, InterfaceGet receiver)
        {
            _Port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            _Port.Open();
            StartReader(_Port.BaseStream, receiver);
        }

        public override void SendString(string data)
        {
            // SerialPort encodes the string with the port's Encoding, which is ASCII unless it is
            // changed.
            _Port.Write(data);
        }

        public override void SendData(byte[] data, Int32 size)
        {
            _Port.Write(data, 0, size);
        }

        public override void ClosePort()
        {
            _Port.Close();
        }

        public override void Dispose()
        {
            _Port.Dispose();
        }

        public override bool IsOpen
        {
            get { return _Port.IsOpen; }
        }
    }
}
