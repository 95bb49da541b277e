/*
 * Models +CMGL, the listing of stored messages. One constructor builds a request for a status in
 * PDU or text format. The other wraps the listed entries and decodes each PDU into an
 * InboundMessage. Only the list form fills Responses; for a request, Responses stays null.
 */
using System;
using System.Collections.Generic;

using ATSerialModem.Sms;
using ATSerialModem.ATCommands.ATCommandExceptions;

namespace ATSerialModem.ATCommands
{
    public class AT_CMGL : AOutboundATCommand, IInboundATCommand
    {
        public enum MESSAGE_STATUS
        {
            REC_UNREAD      = 0,
            REC_READ        = 1,
            STO_UNSENT      = 2,
            STO_SENT        = 3,
            ALL             = 4,
        }

        /// <summary>
        /// One listed entry: its storage index, its status, its raw PDU hex, and the message that
        /// the list constructor decodes from that PDU.
        /// </summary>
        public struct ModemResponse
        {
            public UInt16 Index;
            public MESSAGE_STATUS Status;
            public string Pdu;
            public InboundMessage Sms;
        }

        private const string CMGL_COMMAND = "AT+CMGL={0}";

        /// <summary>
        /// The format of this request; GetCommand reads this value.
        /// </summary>
        private MESSAGE_FORMAT m_format;
        private MESSAGE_STATUS m_status;

        private List<ModemResponse> m_responses;

        public List<ModemResponse> Responses
        {
            get { return m_responses; }
        }

        public MESSAGE_STATUS Status
        {
            get { return m_status; }
        }

        public AT_CMGL(MESSAGE_FORMAT format, MESSAGE_STATUS status)
        {
            m_format = format;
            m_status = status;
        }

        public AT_CMGL(params ModemResponse[] responses)
        {
            for (int i = 0; i < responses.Length; ++i)
            {
                try
                {
                    // The decoded message is written back into the caller's array elements. The
                    // first PDU that fails aborts construction with a NotValidPDUException
                    // carrying that PDU, and no list is built.
                    responses[i].Sms = new InboundMessage(responses[i].Pdu, 0, "");
                }
                catch(Exception e)
                {
                    throw new NotValidPDUException(responses[i].Pdu, e);
                }
            }
            // Capacity matches the entry count, so a call with no arguments gives an empty list.
            m_responses = new List<ModemResponse>(responses.Length);
            m_responses.AddRange(responses);
        }

        public override string GetCommand()
        {
            switch (m_format)
            {
                // PDU mode sends the status number; for example, ALL gives "AT+CMGL=4".
                case MESSAGE_FORMAT.PDU_MODE : return String.Format(CMGL_COMMAND, (int)m_status);
                // Text mode sends the quoted status name, e.g. "REC UNREAD", where PDU mode sends its number.
                case MESSAGE_FORMAT.TEXT_MODE : return String.Format(CMGL_COMMAND, "\"" + m_status.ToString().Replace('_', ' ') + "\"");
                // Any other format produces no command text.
                default :   return null;
            }
        }

        /// <summary>
        /// Reports true for both the request form and the list form.
        /// </summary>
        public bool IsUnsolicited { get { return true; } }

    }//class AT_CMGL
}// namespace ATSerialModem.ATCommands
