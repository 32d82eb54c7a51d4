//========================================================================================================================
/// Description:	Programming Sdp5 Programming file header
//========================================================================================================================
using System;
using System.Text;

namespace Sdp5ProgrammerCL
{
   /// <summary>
   /// Parses the fixed 256-byte header at the start of a programming file; every value is read
   /// once, in the constructor.
   /// </summary>
   public class clsSdp5DownloadHeader
    {
        ushort _HeaderVersion;
        const ushort _HeaderSize = 256;    //Header size is always 256

        ushort _FileType;
        ushort _FileVersion;
        ushort _SystemVersion;
        ushort _FileProt;
        uint _FileSize;
        Byte[] _MD5Hash = new Byte[16];
        Byte[] _DestPath = new Byte[224];

        public clsSdp5DownloadHeader(Byte[] buf)
        {
            // Only a short buffer is rejected; bytes past offset 255 are ignored, because the path
            // field ends exactly at byte 256.
            if (buf.Length < HeaderSize)
            {
                throw new Exception("Program File Header is too small");
            }

            // BitConverter reads in the host's byte order, so on a little-endian host the bytes 01
            // 00 at offset 0 give a header version of 1.
            _HeaderVersion    = BitConverter.ToUInt16(buf,0);
            _FileType         = BitConverter.ToUInt16(buf,2);
            _FileVersion      = BitConverter.ToUInt16(buf,4);
            _SystemVersion    = BitConverter.ToUInt16(buf,8);
            _FileProt         = BitConverter.ToUInt16(buf,10);

            _FileSize         = BitConverter.ToUInt32( buf,12); 
            
            // The 16 hash bytes sit at offsets 16 to 31, and the 224 path bytes sit at offsets 32
            // to 255.
            Buffer.BlockCopy(buf, 16, _MD5Hash, 0, _MD5Hash.Length);
            Buffer.BlockCopy(buf, 32, _DestPath, 0, _DestPath.Length);
        }

        public UInt16 HeaderSize
        {
            get { return _HeaderSize; }
        }
        public UInt16 HeaderVersion
        {
            get { return _HeaderVersion; }
        }

        public UInt16 FileType
        {
            get { return _FileType; }
            set { _FileType = value; }
        }
        public UInt16 FileVersion  
        {
            get { return _FileVersion; }
        }
        public UInt16 SystemVersion 
        {
            get { return _SystemVersion; }
        }
        public UInt16 FileProt      
        {
            get { return _FileProt; }
        }
        public UInt32 FileSize 
        {
            get { return _FileSize; }
        }

        /// <summary>
        /// Returns the header's own array, so changes made through it also show in MD5Hash_String.
        /// </summary>
        public Byte[] MD5Hash
        {
            get { return _MD5Hash; }
        }

        public string MD5Hash_String
        {
            get 
            {
                StringBuilder hash = new StringBuilder();
                foreach (byte b in _MD5Hash)
                {
                    // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and the 16
                    // bytes give a 32-character string.
                    hash.AppendFormat("{0:x2}", b);
                }  // end foreach

                return hash.ToString(); 
            }
        }

        public string DestPath
        {
            get 
            {
                // All 224 bytes are decoded and only trailing NULs are trimmed, so "abc" followed
                // by 221 zero bytes returns "abc".
                return System.Text.Encoding.UTF8.GetString(_DestPath).TrimEnd('\0'); 
            }
        }
    }
}
