/*
 * Declares a single method that an implementer supplies to handle response text.
 */
namespace Sdp5ProgrammerCL
{
    public interface InterfaceGet
    {
        void ProcessResponse(string data);
    }
}
