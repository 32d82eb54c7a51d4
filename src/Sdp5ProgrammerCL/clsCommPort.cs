//========================================================================================================================
/// Description: base class for a comm port
//========================================================================================================================
using System;

namespace Sdp5ProgrammerCL
{
    /// <summary>
    /// Base for serial or socket links; subclasses own the open and close logic, and callers can
    /// check IsOpen before sending.
    /// </summary>
    public abstract class clsCommPort
    {
        public enum ConnectionType_e
        {
            SERIAL,
            SOCKET,
        }


        public abstract void SendString(string data);
        /// <summary>
        /// Sends only the first size bytes of data, so size should not exceed data.Length.
        /// </summary>
        public abstract void SendData(byte[] data, Int32 size);
        public abstract void ClosePort();
        public abstract void Dispose();
        public abstract bool IsOpen { get; }
    }
}
