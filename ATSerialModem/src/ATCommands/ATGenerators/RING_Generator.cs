/*
 * Raises an AT_RING for a line that is exactly RING and claims that line.
 */
namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises RING, an incoming call.
    /// </summary>
    public class RING_Generator : AATCommandGenerator
    {
        private const string RING_LINE = "RING";

        public override bool UnsafeMatches(string ATLine)
        {
            // The comparison is exact, so trailing spaces or any other text leave the line
            // unclaimed.
            if (ATLine == RING_LINE)
            {
                RaiseATCommandReceived(new AT_RING());
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
