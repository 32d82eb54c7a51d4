// Stand-in for the SDP5G controller (a device): answers the programmer on 127.0.0.1:5023, stores
// burned files under <folder>/<DestPath> and runs kernel commands with /bin/sh in <folder>.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Sdp5ProgrammerCL;

class clsSdp5Device
{
    static string _Folder;
    static string _SystemType;

    // Sdp5Device <folder> [BASE|FULL|PLUS]
    static void Main(string[] args)
    {
        _Folder = Directory.CreateDirectory(args[0]).FullName;
        _SystemType = args.Length > 1 ? args[1] : "BASE";
        TcpListener listener = new TcpListener(IPAddress.Loopback, 5023);
        listener.Start();
        Console.WriteLine("SDP5G " + _SystemType + " stand-in listening on 127.0.0.1:5023");
        while (true)
        {
            using TcpClient client = listener.AcceptTcpClient();
            try
            {
                Serve(client.GetStream());
            }
            catch (IOException)
            {
                // the programmer went away
            }
        }
    }

    static void Serve(Stream stream)
    {
        clsSdp5DownloadHeader header = null;
        byte[] body = null;
        string burned = "";
        string line;
        while ((line = ReadLine(stream)) != null)
        {
            string answer;
            switch (line)
            {
                case "version":
                    answer = "version " + _SystemType + " 1.0";
                    break;
                case "diaglevel 0":
                    answer = "ok";
                    break;
                case "download":
                    Send(stream, "ready");
                    header = new clsSdp5DownloadHeader(Read(stream, 256));
                    Send(stream, "header ok");
                    body = Read(stream, (int)header.FileSize);
                    Send(stream, "received " + body.Length);
                    answer = "md5 " + Convert.ToHexStringLower(MD5.HashData(body));
                    break;
                case "burn":
                    try
                    {
                        string path = Path.Combine(_Folder, header.DestPath.TrimStart('/'));
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, body);
                        burned = path;
                        answer = "burn ok";
                    }
                    catch (Exception e)
                    {
                        answer = "error " + e.Message;
                    }
                    break;
                case "run":
                    ProcessStartInfo start = new ProcessStartInfo("/bin/sh", new[] { burned });
                    start.WorkingDirectory = _Folder;
                    start.RedirectStandardOutput = true;
                    Process shell = Process.Start(start);
                    while ((line = shell.StandardOutput.ReadLine()) != null)
                        Send(stream, line);
                    shell.WaitForExit();
                    answer = "cmd done";
                    break;
                case "restart":
                    Send(stream, "restarting");
                    answer = "ready";
                    break;
                default:
                    answer = "error unknown command " + line;
                    break;
            }
            Send(stream, answer);
        }
    }

    static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        int c;
        while ((c = stream.ReadByte()) != '\n')
        {
            if (c < 0)
                return null;
            line.Append((char)c);
        }
        return line.ToString();
    }

    static byte[] Read(Stream stream, int size)
    {
        byte[] data = new byte[size];
        stream.ReadExactly(data);
        return data;
    }

    static void Send(Stream stream, string line)
    {
        stream.Write(Encoding.ASCII.GetBytes(line + "\n"));
    }
}
