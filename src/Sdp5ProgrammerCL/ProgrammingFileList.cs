/*
 * Holds a replaceable list of strings, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace Sdp5ProgrammerCL
{
    internal class ProgrammingFileList
    {
        public IList<string> FileList { get; set; }
        
        public ProgrammingFileList()
        {
            FileList = new List<string>();
        }
    }
}
