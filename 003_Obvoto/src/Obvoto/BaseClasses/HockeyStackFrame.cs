/*
 * Holds one stack frame as two strings, a module file name and an offset address, both empty
 * unless the constructor sets them.
 */
namespace Obvoto.BaseClasses
{
    public class HockeyStackFrame
    {
        public string moduleFileName = "";
        public string offsetAddress = "";
        
        public HockeyStackFrame()
        {
        }

        public HockeyStackFrame(string moduleFileName, string offsetAddress)
        {
            this.moduleFileName = moduleFileName;
            this.offsetAddress = offsetAddress;
        }
    }
}
