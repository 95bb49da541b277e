/*
 * Turns a +CMT notification into an AT_CMT command, whether the header and the PDU come on one
 * line or on two. Between calls, m_firstLine holds a header that arrived alone, so a later line
 * can supply its PDU.
 */
using System.Text.RegularExpressions;


namespace ATSerialModem.ATCommands.ATGenerators
{
    public class CMT_Generator : AATCommandGenerator
    {
        private const string CMT_REGEX_PATTERN
            = @"\+CMT:\s(?<alpha>[A-F0-9\x22]*),(?<len>[0-9]+)[\r\n\s]*(?<pdu>[A-F0-9]*)";
        private Regex m_CMTRegex;
        private string m_firstLine;

        public CMT_Generator()
        {
            m_CMTRegex = new Regex(CMT_REGEX_PATTERN);
            m_firstLine = "";
        }

        public override bool IsEnabled()
        {
            return true;
        }

        public override bool UnsafeMatches(string ATLine)
        {
            // Joining the held header to the new line lets one pattern read both layouts. For
            // example, a held "+CMT: ,23" plus the line "0791..." captures the hex as pdu.
            Match validLine = m_CMTRegex.Match(m_firstLine + "\r\n" + ATLine);
            if(validLine.Success)
            {
                if(validLine.Groups["pdu"].Value == "" && m_firstLine == "")
                {
                    m_firstLine = ATLine;
                    return true;
                }
                else if(validLine.Groups["pdu"].Value == "" && m_firstLine != "")
                {
                    // A held header followed by a non-hex line such as OK drops the header.
                    // Returning false leaves that line to the other generators.
                    m_firstLine = "";
                    return false;
                }
                else
                {
                    m_firstLine = "";
                    RaiseATCommandReceived(new AT_CMT(validLine.Groups["pdu"].Value));
                    return true;
                }
            }
            else
                return false;
        }
    }
}
