/*
 * Reads one programming file, or each file named in a list, together with its download header, and
 * then drives the controller through a line-based protocol over a serial port or TCP. The port is
 * given this object as its receiver, and ProcessResponse queues each response it passes on. Each
 * call to RunStatemachine makes one step and, through Wait, consumes at most one queued response.
 * For every file the steps are: request a download, send the header, send the body in chunks,
 * compare the MD5 the controller reports, and burn; a kernel command file is also run, and its
 * output is printed. After the last file the controller is restarted, and the port is closed once
 * the state reaches DONE or FAILED.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Shell32;
using static Sdp5ProgrammerCL.Sdp5ProgrammingStates;

namespace Sdp5ProgrammerCL
{
    // Programs the SDP5G, one state per RunStatemachine call
    class clsSdp5ProgrammerCL : InterfaceGet
    {
        /// <summary>
        /// Number of body bytes sent per SEND_FILE step; the single _Chunk buffer is reused for
        /// every chunk.
        /// </summary>
        const int CHUNK_SIZE = 1024;

        clsCommPort _Port;
        ProgrammingFileList _ProgrammingFiles = new ProgrammingFileList();
        /// <summary>
        /// AddFile fills _FileData, _Headers and _ProgrammingFiles.FileList together, so one
        /// _FileIndex selects the same file in all three.
        /// </summary>
        List<byte[]> _FileData = new List<byte[]>();
        List<clsSdp5DownloadHeader> _Headers = new List<clsSdp5DownloadHeader>();
        /// <summary>
        /// ProcessResponse fills this queue and Wait drains it, one response per step at most.
        /// </summary>
        ConcurrentQueue<string> _Responses = new ConcurrentQueue<string>();
        Sdp5ProgrammingStates _State = START;
        Sdp5SystemTypes _SystemType;
        int _FileIndex;
        /// <summary>
        /// Count of body bytes already sent for the current file; it is reset when the header is
        /// sent.
        /// </summary>
        int _SendOffset;
        byte[] _Chunk = new byte[CHUNK_SIZE];
        /// <summary>
        /// The last response Wait took. A failed TryDequeue sets it to null, which CMD_OUTPUT
        /// relies on.
        /// </summary>
        string _Response;
        string _FailReason;

        /// <summary>
        /// args[0] chooses the transport: a name starting with COM opens a serial port, and
        /// anything else is treated as a TCP host. args[1] is a programming file or, when args[2]
        /// is LIST, a text file with one programming file per line, each path taken relative to the
        /// list's folder. All files are read and their headers built before any port is opened.
        /// </summary>
        public clsSdp5ProgrammerCL(string[] args)
        {
            // get file types
            if (args.Length > 2 && args[2] == "LIST")
            {
                string list = ShellPath(args[1]);
                foreach (string line in File.ReadAllLines(list))
                {
                    // Blank lines are skipped, so "uboot.bin\n\ncmd.bin\n" adds exactly two files,
                    // in that order.
                    if (line.Trim() != "")
                        AddFile(Path.Combine(Path.GetDirectoryName(list), line.Trim()));
                }
            }
            else
                AddFile(args[1]);

            if (args[0].StartsWith("COM"))
                _Port = new clsSerialPort(args[0], this);
            else
                _Port = new clsSocketPort(args[0], this);
        }

        // Follows a shell link; a missing file fails
        string ShellPath(string path)
        {
            // The full path is needed so the shell can be given the folder and the name
            // separately.
            path = Path.GetFullPath(path);
            Folder folder = new Shell().NameSpace(Path.GetDirectoryName(path));
            FolderItem item = folder.ParseName(Path.GetFileName(path));
            if (item == null)
                throw new Exception(Path.GetFileName(path) + " not found in " + folder.Title + ".");
            if (!item.IsLink)
                return path;
            // Only this one link is followed, and AddFile reads the target it returns.
            string target = ((ShellLinkObject)item.GetLink).Path;
            Console.WriteLine(item.Name + " links to " + target);
            return target;
        }

        void AddFile(string path)
        {
            path = ShellPath(path);
            // The whole file is held in memory; the header is parsed from the same bytes, and the
            // body follows it in that array.
            byte[] data = File.ReadAllBytes(path);
            _Headers.Add(new clsSdp5DownloadHeader(data));
            _FileData.Add(data);
            _ProgrammingFiles.FileList.Add(path);
        }

        public void ProcessResponse(string data)
        {
            // Only queues the response; RunStatemachine acts on it in a later step.
            _Responses.Enqueue(data);
        }

        // Takes the next response; expect moves on to next, "error ..." fails
        bool Wait(string expect, Sdp5ProgrammingStates next)
        {
            // With an empty queue the state stays unchanged and false is returned, so the same
            // state is tried again on the next call.
            if (!_Responses.TryDequeue(out _Response))
                return false;
            // An error reply fails from any waiting state; a reply that is neither an error nor
            // the expected one is dropped, and the state stays.
            if (_Response.StartsWith("error"))
                Fail(_Response);
            else if (_Response.StartsWith(expect))
            {
                _State = next;
                return true;
            }
            return false;
        }

        void Fail(string reason)
        {
            // Only records the reason. On the next call the PROGRAM_FAILED step prints it, and the
            // port is then closed.
            _FailReason = reason;
            _State = PROGRAM_FAILED;
        }

        public Sdp5ProgrammingStates RunStatemachine()
        {
            // Once every file is done, header is null; FILELIST checks for this and moves on to
            // the restart, and later states never read header.
            clsSdp5DownloadHeader header = _FileIndex < _Headers.Count ? _Headers[_FileIndex] : null;
            switch (_State)
            {
                case START:
                    _Port.SendString("version\n");
                    _State = VERSION;
                    break;
                case VERSION:
                    if (Wait("version ", DIAGLEVEL))
                    {
                        // The reply is split into at most three parts, so "version FULL 1.0" gives
                        // the system type FULL and the version "1.0", and the version part may
                        // contain spaces.
                        string[] words = _Response.Split(' ', 3);
                        // If the word does not parse, TryParse leaves _SystemType at the enum's
                        // default value.
                        Enum.TryParse(words[1], out _SystemType);
                        Console.WriteLine("SDP5G " + _SystemType + " version " + words[2]);
                        _Port.SendString("diaglevel 0\n");
                    }
                    break;
                case DIAGLEVEL:
                    Wait("ok", FILELIST);
                    break;
                case FILELIST:
                    // If files remain, the next one is checked; after the last one the controller
                    // is restarted instead.
                    if (header != null)
                        _State = PROC_FILELIST;
                    else
                    {
                        _Port.SendString("restart\n");
                        _State = RESTART;
                    }
                    break;
                case PROC_FILELIST:
                    // a u-boot file must be the one of this system type
                    FileTypeEnum type = (FileTypeEnum)header.FileType;
                    // The u-boot types form a range, and only the one offset from UBOOT_BASE by
                    // the system type's distance from BASE is accepted. For example, a
                    // FILETYPE_UBOOT_BASE file on a FULL system fails with "FILETYPE_UBOOT_BASE
                    // does not fit SDP5G FULL." Types outside the range pass on any system.
                    if (type >= FileTypeEnum.FILETYPE_UBOOT_BASE && type <= FileTypeEnum.FILETYPE_UBOOT_PLUS &&
                        type != FileTypeEnum.FILETYPE_UBOOT_BASE + (_SystemType - Sdp5SystemTypes.BASE))
                    {
                        Fail(type + " does not fit SDP5G " + _SystemType + ".");
                        break;
                    }
                    Console.WriteLine("Programming " + _ProgrammingFiles.FileList[_FileIndex] + " (" + type + ") to " + header.DestPath);
                    _Port.SendString("download\n");
                    _State = READY;
                    break;
                case READY:
                    Wait("ready", SEND_HEADER);
                    break;
                case SEND_HEADER:
                    // Sends the first HeaderSize bytes of the file as they are.
                    _Port.SendData(_FileData[_FileIndex], header.HeaderSize);
                    _SendOffset = 0;
                    _State = HEADER_OK;
                    break;
                case HEADER_OK:
                    Wait("header ok", SEND_FILE);
                    break;
                case SEND_FILE:
                    // The last chunk is shorter: a FileSize of 2500 is sent as 1024, 1024 and 452
                    // bytes over three calls, with no reply awaited between chunks.
                    int size = Math.Min(CHUNK_SIZE, (int)header.FileSize - _SendOffset);
                    Array.Copy(_FileData[_FileIndex], header.HeaderSize + _SendOffset, _Chunk, 0, size);
                    _Port.SendData(_Chunk, size);
                    _SendOffset += size;
                    if (_SendOffset >= header.FileSize)
                        _State = FINISHED_SENDING;
                    break;
                case FINISHED_SENDING:
                    // Only the "received" prefix is matched; the byte count that follows it is not
                    // checked.
                    Wait("received", FINISHED_RECEIVING);
                    break;
                case FINISHED_RECEIVING:
                    // The comparison runs only when the md5 reply has arrived: the text after "md5
                    // " is compared ordinally, so case matters, with the header's hash, and on a
                    // mismatch Fail replaces the CHECKSUM_OK that Wait has just set.
                    if (Wait("md5 ", CHECKSUM_OK) && _Response.Substring(4) != header.MD5Hash_String)
                        Fail("Checksum does not match.");
                    break;
                case CHECKSUM_OK:
                    _Port.SendString("burn\n");
                    _State = BURN_OK;
                    break;
                case BURN_OK:
                    // Other file types stay in the PROGRAM_COMPLETE that Wait set; for a kernel
                    // command file that state is replaced by CMD_OUTPUT so the file gets run.
                    if (Wait("burn ok", PROGRAM_COMPLETE) && header.FileType == (int)FileTypeEnum.FILETYPE_KERNEL_CMD)
                    {
                        _Port.SendString("run\n");
                        _State = CMD_OUTPUT;
                    }
                    break;
                case CMD_OUTPUT:
                    // Every reply before "cmd done" is printed as command output; the state check
                    // excludes an error reply that Wait has just turned into a failure, and the
                    // null check excludes an empty queue.
                    if (!Wait("cmd done", PROGRAM_COMPLETE) && _State == CMD_OUTPUT && _Response != null)
                        Console.WriteLine(_Response);
                    break;
                case PROGRAM_COMPLETE:
                    Console.WriteLine(_ProgrammingFiles.FileList[_FileIndex] + " programmed");
                    _State = FILELIST_NEXT;
                    break;
                case FILELIST_NEXT:
                    // The header for the next file is looked up from _FileIndex at the start of
                    // the next call.
                    _FileIndex++;
                    _State = FILELIST;
                    break;
                case RESTART:
                    Wait("restarting", RESTART_DONE);
                    break;
                case RESTART_DONE:
                    // Only the "ready" that follows "restarting" ends the run with DONE.
                    if (Wait("ready", DONE))
                        Console.WriteLine("Programming complete");
                    break;
                case PROGRAM_FAILED:
                    Console.WriteLine(_FailReason + " Programming Failed");
                    _State = FAILED;
                    break;
            }
            // DONE and FAILED are final: no case handles them, so further calls change nothing but
            // close the port again.
            if (_State == DONE || _State == FAILED)
                _Port.ClosePort();
            return _State;
        }
    }
}
