/*
 * Builds one AT_CMGL from a +CMGL listing, keeping state across calls: a header line opens an
 * entry, the next line fills its PDU, and the first other line ends the listing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Collects the header and PDU line pairs of a +CMGL listing and raises them as one AT_CMGL
    /// when the next line (the final result code) comes; that line is left to the other
    /// generators.
    /// </summary>
    public class CMGL_Generator : AATCommandGenerator
    {
        /// <summary>
        /// A header needs an index, a status and a length, with any field between them, for example
        /// +CMGL: 3,1,,24.
        /// </summary>
        private const string CMGL_REGEX_PATTERN = @"^\+CMGL:\s(?<index>\d+),(?<stat>\d+),[^,]*,\d+$";

        private Regex m_CMGLRegex;
        private List<AT_CMGL.ModemResponse> m_responses;
        /// <summary>
        /// Set by a header line and cleared once the PDU line has been taken.
        /// </summary>
        private bool m_waitingPdu;

        public CMGL_Generator()
        {
            m_CMGLRegex = new Regex(CMGL_REGEX_PATTERN);
            m_responses = new List<AT_CMGL.ModemResponse>();
        }

        public override bool UnsafeMatches(string ATLine)
        {
            Match validLine = m_CMGLRegex.Match(ATLine);
            if (validLine.Success)
            {
                AT_CMGL.ModemResponse response = new AT_CMGL.ModemResponse();
                response.Index = UInt16.Parse(validLine.Groups["index"].Value);
                response.Status = (AT_CMGL.MESSAGE_STATUS)int.Parse(validLine.Groups["stat"].Value);
                m_responses.Add(response);
                m_waitingPdu = true;
                return true;
            }
            else if (m_waitingPdu)
            {
                // Any line that follows a header is taken as the PDU, whatever it holds, and
                // stored into the last entry.
                AT_CMGL.ModemResponse response = m_responses[m_responses.Count - 1];
                response.Pdu = ATLine;
                m_responses[m_responses.Count - 1] = response;
                m_waitingPdu = false;
                return true;
            }
            else if (m_responses.Count > 0)
            {
                // For +CMGL: 1,0,,23, PDU, +CMGL: 2,1,,30, PDU, OK, the two entries are raised
                // when OK arrives and the list is emptied for the next listing; a listing with no
                // entries raises nothing.
                AT_CMGL.ModemResponse[] responses = m_responses.ToArray();
                m_responses.Clear();
                RaiseATCommandReceived(new AT_CMGL(responses));
            }
            return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
