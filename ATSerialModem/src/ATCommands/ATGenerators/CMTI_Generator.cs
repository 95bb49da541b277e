/*
 * Turns a +CMTI notice into an AT_CMTI holding the memory name and the index where the message was
 * stored.
 */
using System;
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises +CMTI: "&lt;memory&gt;",&lt;index&gt;, a message stored by the modem.
    /// </summary>
    public class CMTI_Generator : AATCommandGenerator
    {
        /// <summary>
        /// The whole line must match: +CMTI: "SM",4 gives memory SM and index 4.
        /// </summary>
        private const string CMTI_REGEX_PATTERN = @"^\+CMTI:\s""(?<memory>[^""]*)"",(?<index>\d+)$";

        private Regex m_CMTIRegex;

        public CMTI_Generator()
        {
            m_CMTIRegex = new Regex(CMTI_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_CMTIRegex.Match(ATLine);
            if (validLine.Success)
            {
                // The index is parsed as Int16, so a value above 32767 throws and the line is left
                // unclaimed.
                RaiseATCommandReceived(new AT_CMTI(validLine.Groups["memory"].Value, Int16.Parse(validLine.Groups["index"].Value)));
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
