/*
 * Parses a +COPS: reply into an AT_COPS response and raises it. The pattern is anchored to the
 * whole line, and the format and the quoted operator name appear together or not at all.
 */
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    public class COPS_Generator : AATCommandGenerator
    {
        private const string COPS_REGEX_PATTERN
            = @"^\+COPS:\s(?<mode>\d+)(,(?<format>\d+),""(?<operator>.+)"")?$";

        protected Regex m_COPS_Regex;

        public COPS_Generator()
        {
            this.m_COPS_Regex = new Regex(COPS_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_COPS_Regex.Match(ATLine);
            if (validLine.Success)
            {
                // The mode digits are cast straight to the enum.
                OPERATOR_SELECTION_MODE mode = (OPERATOR_SELECTION_MODE)int.Parse(validLine.Groups["mode"].Value);
                // For example, +COPS: 0,2,"X" yields mode 0, format 2 and name X. A bare +COPS: 0
                // takes the else branch with OPERATOR_FORMAT.NONE and an empty name.
                if (validLine.Groups["format"].Success)
                {
                    OPERATOR_FORMAT format = (OPERATOR_FORMAT)int.Parse(validLine.Groups["format"].Value);
                    string op = validLine.Groups["operator"].Value;

                    RaiseATCommandReceived(AT_COPS.GetResponseCommand(mode, format, op));
                }
                else
                    RaiseATCommandReceived(AT_COPS.GetResponseCommand(mode, OPERATOR_FORMAT.NONE, ""));

                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
