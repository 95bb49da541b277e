/*
 * Turns a +CLIP caller ID line into an AT_CLIP carrying the quoted number and its numeric type,
 * and claims the line so no later generator sees it.
 */
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises the caller ID notice +CLIP: "&lt;number&gt;",&lt;type&gt;.
    /// </summary>
    public class CLIP_Generator : AATCommandGenerator
    {
        /// <summary>
        /// There is no end anchor, so fields after the type are allowed, and the number may be
        /// empty, as in +CLIP: "",128.
        /// </summary>
        private const string CLIP_REGEX_PATTERN = @"^\+CLIP:\s""(?<number>[^""]*)"",(?<type>\d+)";

        private Regex m_CLIPRegex;

        public CLIP_Generator()
        {
            m_CLIPRegex = new Regex(CLIP_REGEX_PATTERN);
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_CLIPRegex.Match(ATLine);
            if (validLine.Success)
            {
                RaiseATCommandReceived(new AT_CLIP(new AT_CLIP.CLIP_STRUCTURE(validLine.Groups["number"].Value, int.Parse(validLine.Groups["type"].Value))));
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
