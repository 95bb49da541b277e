/*
 * Turns a final error line into an AT_ERROR, with the code set to 0 when no number follows.
 */
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises the final result codes ERROR, +CMS ERROR: n and +CME ERROR: n.
    /// </summary>
    public class ERROR_Generator : AATCommandGenerator
    {
        /// <summary>
        /// +CMS ERROR: 500 gives the error name +CMS ERROR and code 500, while a bare ERROR gives
        /// the name ERROR and code 0.
        /// </summary>
        private const string ERROR_REGEX_PATTERN = @"^(?<error>(\+CM[SE]\s)?ERROR)(:\s(?<code>\d+))?$";

        private Regex m_ERRORRegex;

        public ERROR_Generator()
        {
            m_ERRORRegex = new Regex(ERROR_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_ERRORRegex.Match(ATLine);
            if (validLine.Success)
            {
                // Only the error name, without the code, goes into the first argument, and that
                // name is what AT_ERROR.ToString compares.
                RaiseATCommandReceived(new AT_ERROR(validLine.Groups["error"].Value,
                    validLine.Groups["code"].Success ? int.Parse(validLine.Groups["code"].Value) : 0));
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
