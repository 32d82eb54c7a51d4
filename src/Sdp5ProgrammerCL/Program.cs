/*
 * Runs a command-line programming session by stepping clsSdp5ProgrammerCL's state machine in a
 * polling loop, guarded by an iteration countdown that acts as a timeout. Each time the reported
 * state changes, the countdown is reset to a length chosen for that state. The loop ends on DONE,
 * on FAILED, or when the countdown runs out. The exit code is 0 for DONE and 1 for failure,
 * timeout or any exception.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Shell32 ;

namespace Sdp5ProgrammerCL
{
    /// <summary>
    /// Main treats only a few of these states specially: DONE and FAILED end the loop, SEND_FILE
    /// pauses the timeout, and some others get longer timeouts.
    /// </summary>
    enum Sdp5ProgrammingStates
    {
        VERSION,
        DIAGLEVEL,
        RESTART,
        RESTART_DONE,
        START,
        FILELIST,
        PROC_FILELIST,
        FILELIST_NEXT,
        READY,
        SEND_HEADER,
        SEND_FILELIST,
        HEADER_OK,
        SEND_FILE,
        FINISHED_SENDING,
        FINISHED_RECEIVING,
        CHECKSUM_OK,
        BURN_OK,
        CMD_OUTPUT,
        DONE,
        PROGRAM_COMPLETE,
        PROGRAM_FAILED,
        FAILED
    }

    enum Sdp5SystemTypes
    {
        UKNOWN,
        BASE,
        FULL,
        PLUS
    }

    class Program
    {
        /// <summary>
        /// Countdowns count loop iterations, each sleeping WAIT_TIME ms, so they approximate
        /// milliseconds; since Thread.Sleep(1) can take longer, real waits may exceed the named
        /// times.
        /// </summary>
        const int WAIT_TIME = 1;
        const int WAIT_TWO_SECONDS = 2000;
        const int WAIT_FORTY_SECONDS = 40000;
        const int WAIT_ONE_MINUTE = 60000;
        const int WAIT_TWO_MINUTE = 120000;

        [STAThread]
        static void Main(string[] args)
        {

            Sdp5ProgrammingStates State = Sdp5ProgrammingStates.START;
            // StateOld starts at DONE so the first state returned, unless it is DONE, counts as a
            // change and sets its own timeout.
            Sdp5ProgrammingStates StateOld = Sdp5ProgrammingStates.DONE;
            int countdown;

            // This gives the first call 2000 iterations before any state has been seen.
            countdown = WAIT_TWO_SECONDS;
            // Both a connection and a file path are required; the optional third argument is
            // passed through unchecked.
            if (args.Length < 2)
            {
                // program path comport
                Console.WriteLine("usage: <connection type> <programming path and file name> [LIST]\n" +
                                  " where <connection type> is COMx for serial or x.x.x.x for socket");
                Environment.Exit(-1);
            }
            try
            {
                // Create the programmer class for file programming via commandline and get file types
                clsSdp5ProgrammerCL ProgObj = new clsSdp5ProgrammerCL(args);
                    //args[0] = connection type, args[1] = path to programming file, args[2] <'LIST'> for SU list
                while (countdown > 0)
                {
                    // Each call advances the programmer by one step and reports the state it is
                    // now in.
                    State = ProgObj.RunStatemachine();
                    // The countdown is reset only on a change, so a state that persists while
                    // waiting for the device keeps running its timeout down.
                    if (State != StateOld)
                    {
                        switch (State)
                        {
                            case Sdp5ProgrammingStates.RESTART:
                            case Sdp5ProgrammingStates.RESTART_DONE:
                            case Sdp5ProgrammingStates.FINISHED_SENDING:
                            case Sdp5ProgrammingStates.FINISHED_RECEIVING:
                            case Sdp5ProgrammingStates.BURN_OK:
                            case Sdp5ProgrammingStates.CMD_OUTPUT:
                                // These states wait on slow device work, such as a restart or a
                                // burn, so they allow 60000 iterations instead of 2000.
                                countdown = WAIT_ONE_MINUTE;
                                break;
                            case Sdp5ProgrammingStates.FILELIST:
                                countdown = WAIT_FORTY_SECONDS;
                                break;
                            default:
                                countdown = WAIT_TWO_SECONDS;
                                break;
                        }
                        StateOld = State;
                    }
                    if ((State == Sdp5ProgrammingStates.FAILED) ||
                        (State == Sdp5ProgrammingStates.DONE ))
                        break;
                    // During SEND_FILE the countdown neither decrements nor sleeps, so a transfer
                    // of any length cannot time out and loops without delay.
                    if (State != Sdp5ProgrammingStates.SEND_FILE)
                        countdown -= 1;
                    if (State != Sdp5ProgrammingStates.SEND_FILE)
                        Thread.Sleep(WAIT_TIME);
                }

                if (State == Sdp5ProgrammingStates.DONE)
                    Environment.Exit(0);

                    // A non-positive countdown means the loop ended by timeout rather than by
                    // FAILED, which exits quietly.
                    if (countdown <= 0)
                        Console.WriteLine("Timeout waiting for response from SDP5G");

                Environment.Exit(1);
            }
            catch (Exception e)
            {
                // Any exception, including one from the constructor's argument handling, ends with
                // exit code 1.
                Console.WriteLine(e.Message + " Programming Failed");
                Environment.Exit(1);
            }
        }

    }
}
