/*
 * Recognizes a modem OK reply: UnsafeMatches tests each line against an OK pattern and, on a
 * match, raises a new AT_OK through the base class and returns true.
 */
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    public class OK_Generator : AATCommandGenerator
    {
        const string OK_REGEX_PATTERN = @"\s*OK\s*";

        Regex m_OKRegex;

        public OK_Generator()
        { m_OKRegex = new Regex(OK_REGEX_PATTERN, RegexOptions.Compiled); }

        public override bool UnsafeMatches(string ATLine)
        {
            // The pattern is not anchored, so any line that contains OK anywhere matches.
            if (m_OKRegex.Match(ATLine).Success)
            {
                RaiseATCommandReceived(new AT_OK());
                return true;
            }
            else return false;
        }

        public override ushort Priority { get { return 100; } }
        public override bool IsEnabled() { return true; }
    }
}
