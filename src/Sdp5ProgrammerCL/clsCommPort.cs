//========================================================================================================================
/// Description: base class for a comm port
//========================================================================================================================
using System;
using System.IO;
using System.Threading;

namespace Sdp5ProgrammerCL
{
    /// <summary>
    /// Derived ports supply the send, close and open-state members; the base class adds only a
    /// background reader that passes incoming text lines to a receiver.
    /// </summary>
    public abstract class clsCommPort
    {
        public enum ConnectionType_e
        {
            SERIAL,
            SOCKET,
        }


        public abstract void SendString(string data);
        public abstract void SendData(byte[] data, Int32 size);
        public abstract void ClosePort();
        public abstract void Dispose();
        public abstract bool IsOpen { get; }

        /// <summary>
        /// Hands each line read from stream, without CR/LF, to receiver until the port closes.
        /// </summary>
        protected void StartReader(Stream stream, InterfaceGet receiver)
        {
            // ReadLine blocks, so the loop runs on its own thread; the loop ends silently when
            // ReadLine returns null at end of stream or when any exception is thrown.
            Thread reader = new Thread(() =>
            {
                try
                {
                    StreamReader lines = new StreamReader(stream);
                    string line;
                    while ((line = lines.ReadLine()) != null)
                        receiver.ProcessResponse(line);
                }
                catch (Exception)
                {
                    // the port was closed
                }
            });
            // A background thread does not keep the process alive while the reader is still
            // blocked in ReadLine at exit.
            reader.IsBackground = true;
            reader.Start();
        }
    }
}
