using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Sdp5ProgrammerCL;
using Xunit;

// Runs the programmer against the controller stand-in, one test at a time (it has one port)
public class ProgrammerTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets a fresh folder.
    /// </summary>
    string _Dir = Directory.CreateTempSubdirectory().FullName;
    List<Process> _Started = new List<Process>();

    Process Start(string file, string args)
    {
        Process process = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = _Dir, RedirectStandardOutput = true });
        _Started.Add(process);
        return process;
    }

    // Starts the stand-in on <_Dir>/device and waits until it listens
    void StartDevice(string systemType)
    {
        Start("dotnet", AppContext.BaseDirectory + "Sdp5Device.dll device " + systemType).StandardOutput.ReadLine();
    }

    string Program(string args, int exitCode)
    {
        Process program = Start("dotnet", AppContext.BaseDirectory + "Sdp5ProgrammerCL.dll " + args);
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        // The program's output serves as the assertion message, so a wrong exit code shows what
        // the program printed.
        Assert.True(program.ExitCode == exitCode, output);
        return output;
    }

    // Writes a programming file, its header MD5 wrong unless goodMd5
    void MakeFile(string name = "app.bin", FileTypeEnum type = FileTypeEnum.FILETYPE_SDP5_APP,
                  string destPath = "app/sdp5app", string body = "application body", bool goodMd5 = true)
    {
        // Layout: file type as 16 bits at offset 2, body length as 32 bits at 12, the 16-byte MD5
        // at 16, destination path at 32 and body at 256, with the other header bytes left zero.
        // The default 16-byte body therefore gives a 272-byte file.
        byte[] data = new byte[256 + body.Length];
        BitConverter.TryWriteBytes(data.AsSpan(2), (ushort)type);
        BitConverter.TryWriteBytes(data.AsSpan(12), body.Length);
        // When goodMd5 is false, "other" is hashed instead of the body, so the MD5 the controller
        // computes does not match.
        MD5.HashData(Encoding.ASCII.GetBytes(goodMd5 ? body : "other")).CopyTo(data, 16);
        Encoding.ASCII.GetBytes(destPath).CopyTo(data, 32);
        Encoding.ASCII.GetBytes(body).CopyTo(data, 256);
        File.WriteAllBytes(Path.Combine(_Dir, name), data);
    }

    string Stored(string destPath)
    {
        return File.ReadAllText(Path.Combine(_Dir, "device", destPath));
    }

    public void Dispose()
    {
        foreach (Process process in _Started)
        {
            process.Kill();
            process.WaitForExit();
        }
        Directory.Delete(_Dir, true);
    }

    [Fact]
    public void NoArgumentsPrintsUsage()
    {
        // With no arguments the programmer must print its usage and exit with 255.
        Assert.Contains("usage:", Program("", 255));
    }

    [Fact]
    public void LinkedFileIsProgrammedOverSocket()
    {
        MakeFile();
        // The link's target is relative, and it resolves against the link's folder, so the printed
        // target is app.bin's full path.
        File.CreateSymbolicLink(Path.Combine(_Dir, "link.bin"), "app.bin");
        StartDevice("BASE");
        Assert.Contains("link.bin links to " + Path.Combine(_Dir, "app.bin"), Program("127.0.0.1 link.bin", 0));
        Assert.Equal("application body", Stored("app/sdp5app"));
    }

    [Fact]
    public void FileIsProgrammedOverSerial()
    {
        MakeFile();
        StartDevice("BASE");
        Start("socat", "pty,link=COM5,raw,echo=0 tcp:127.0.0.1:5023");
        // Waits at most 100 × 50 ms = 5 s for socat to create the link.
        for (int i = 0; i < 100 && !File.Exists(Path.Combine(_Dir, "COM5")); i++)
            Thread.Sleep(50);
        Program("COM5 app.bin", 0);
        Assert.Equal("application body", Stored("app/sdp5app"));
    }

    [Fact]
    public void ListIsProgrammedInOrderWithCommandOutput()
    {
        MakeFile("uboot.bin", FileTypeEnum.FILETYPE_UBOOT_FULL, "boot/u-boot", "u-boot body");
        MakeFile("cmd.bin", FileTypeEnum.FILETYPE_KERNEL_CMD, "cmds.sh", "echo kernel says hi\n");
        File.WriteAllText(Path.Combine(_Dir, "files.txt"), "uboot.bin\n\ncmd.bin\n");
        StartDevice("FULL");
        Assert.Matches("uboot.bin programmed\n(.|\n)*\nkernel says hi\n(.|\n)*cmd.bin programmed\nProgramming complete",
                       Program("127.0.0.1 files.txt LIST", 0));
        Assert.Equal("u-boot body", Stored("boot/u-boot"));
        Assert.Equal("echo kernel says hi\n", Stored("cmds.sh"));
    }

    // keep: how many of the file's 272 bytes stay; 0 deletes it
    [Theory]
    [InlineData("BASE", "app", false, 272, "Checksum does not match.")]
    [InlineData("BASE", "", true, 272, "error ")]
    [InlineData("FULL", "boot", true, 272, "FILETYPE_UBOOT_BASE does not fit SDP5G FULL.")]
    [InlineData("BASE", "boot", true, 100, "Program File Header is too small")]
    [InlineData("BASE", "boot", true, 0, "app.bin not found in ")]
    public void RefusalsFailWithTheirReason(string systemType, string destPath, bool goodMd5, int keep, string reason)
    {
        // Each case breaks one thing: a wrong header MD5; an empty destination path, so the burn
        // targets the device folder itself and gets an error reply; a UBOOT_BASE file on a FULL
        // system; a file cut to 100 bytes, shorter than its 256-byte header; or no file at all.
        // Every case must exit with 1 and leave nothing stored.
        string file = Path.Combine(_Dir, "app.bin");
        MakeFile(type: FileTypeEnum.FILETYPE_UBOOT_BASE, destPath: destPath, goodMd5: goodMd5);
        // [..keep] keeps the first keep bytes, so 272 keeps the whole file.
        File.WriteAllBytes(file, File.ReadAllBytes(file)[..keep]);
        if (keep == 0)
            File.Delete(file);
        StartDevice(systemType);
        Assert.Matches(reason + ".* Programming Failed", Program("127.0.0.1 app.bin", 1));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_Dir, "device")));
    }

    [Fact]
    public void SilentControllerTimesOut()
    {
        MakeFile();
        // A listener that never accepts or answers stands in for a silent controller; the
        // connection still completes through the listen backlog.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 5023);
        listener.Start();
        Assert.Contains("Timeout waiting for response from SDP5G", Program("127.0.0.1 app.bin", 1));
        listener.Stop();
    }
}
