/*
 * Holds one stack frame as a module file name and an offset address.
 */
namespace BaseClasses.Analytics.HockeyApp
{
    public class HockeyStackFrame
    {
        /// <summary>
        /// Empty defaults avoid null fields after the parameterless constructor.
        /// </summary>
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
