/*
 * Turns a +CMGS reply into the received form of AT_CMGS_SM, which carries the message reference.
 */
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises +CMGS: &lt;mr&gt;, the message reference of a sent sms.
    /// </summary>
    public class CMGS_Generator : AATCommandGenerator
    {
        /// <summary>
        /// The pattern is not anchored at the end, so +CMGS: 12 gives reference 12; a number too
        /// large for int throws, and the line is then left unclaimed.
        /// </summary>
        private const string CMGS_REGEX_PATTERN = @"^\+CMGS:\s(?<mr>\d+)";

        private Regex m_CMGSRegex;

        public CMGS_Generator()
        {
            m_CMGSRegex = new Regex(CMGS_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_CMGSRegex.Match(ATLine);
            if (validLine.Success)
            {
                RaiseATCommandReceived(new AT_CMGS_SM(int.Parse(validLine.Groups["mr"].Value)));
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
