using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises both the report "+CREG: &lt;stat&gt;" and the reply "+CREG: &lt;n&gt;,&lt;stat&gt;";
    /// either is raised as an unsolicited AT_CREG with its status.
    /// </summary>
    public class CREG_Generator : AATCommandGenerator
    {
        private const string CREG_REGEX_PATTERN = @"^\+CREG:\s(\d,)?(?<stat>\d)";

        private Regex m_CREGRegex;

        public CREG_Generator()
        {
            m_CREGRegex = new Regex(CREG_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_CREGRegex.Match(ATLine);
            if (validLine.Success)
            {
                RaiseATCommandReceived(new AT_CREG((AT_CREG.NET_STATUS)int.Parse(validLine.Groups["stat"].Value)));
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
