/*
 * Turns a +CUSD line into an AT_CUSD; when only the mode is sent, the message is empty and the
 * encoding is 0.
 */
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises the USSD reply +CUSD: &lt;mode&gt;[,"&lt;message&gt;",&lt;encoding&gt;].
    /// </summary>
    public class CUSD_Generator : AATCommandGenerator
    {
        /// <summary>
        /// The message group is greedy, so +CUSD: 0,"a"b",15 gives message a"b and encoding 15,
        /// because the last quote-comma pair ends the message.
        /// </summary>
        private const string CUSD_REGEX_PATTERN = @"^\+CUSD:\s(?<mode>\d+)(,""(?<message>.*)"",(?<encoding>\d+))?$";

        private Regex m_CUSDRegex;

        public CUSD_Generator()
        {
            m_CUSDRegex = new Regex(CUSD_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_CUSDRegex.Match(ATLine);
            if (validLine.Success)
            {
                // The encoding group is tested with Success first, because an absent group would
                // make int.Parse fail.
                RaiseATCommandReceived(new AT_CUSD(int.Parse(validLine.Groups["mode"].Value), validLine.Groups["message"].Value,
                    validLine.Groups["encoding"].Success ? int.Parse(validLine.Groups["encoding"].Value) : 0));
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
