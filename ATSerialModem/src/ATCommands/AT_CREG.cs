/*
 * One type serves three uses, picked by the constructor: the query, the setting of the report, and
 * the received status built from a modem line; GetCommand and ToString switch on the stored
 * direction.
 */
using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Queries the network registration or sets its unsolicited report; the received form (the
    /// reply to the query or the report) carries Status and is raised as unsolicited.
    /// </summary>
    public class AT_CREG : AOutboundATCommand, IInboundATCommand
    {
        public enum NET_REG_UNSOLICITED
        {
            unsolicited_result_code_enabled = 1,
        }

        /// <summary>
        /// The status digit from the modem line is cast to this enum, so a digit above 5 gives an
        /// unnamed value.
        /// </summary>
        public enum NET_STATUS
        {
            not_registered_not_searching = 0,
            registered_home_network = 1,
            not_registered_searching = 2,
            regsitration_denied = 3,
            unknown = 4,
            registered_roaming = 5,
        }

        private const string CREG_READ_COMMAND = "AT+CREG?";
        private const string CREG_SET_COMMAND = "AT+CREG={0}";
        private const string CREG_RECEIVED = "+CREG: {0}";

        /// <summary>
        /// Holds READ, SET or NONE, fixed by whichever constructor was used.
        /// </summary>
        private AT_OPERATION_DIRECTION m_direction;
        private NET_REG_UNSOLICITED m_Mode;
        private NET_STATUS m_Status;

        public NET_STATUS Status
        {
            get { return m_Status; }
        }

        /// <summary>
        /// Returns true for every instance, the outbound forms included.
        /// </summary>
        public bool IsUnsolicited
        {
            get { return true; }
        }

        public AT_CREG()
        {
            m_direction = AT_OPERATION_DIRECTION.READ;
        }

        public AT_CREG(NET_REG_UNSOLICITED mode)
        {
            m_direction = AT_OPERATION_DIRECTION.SET;
            m_Mode = mode;
        }

        /// <summary>
        /// This is the received form: it has no command text, only Status.
        /// </summary>
        public AT_CREG(NET_STATUS status)
        {
            m_direction = AT_OPERATION_DIRECTION.NONE;
            m_Status = status;
        }

        public override string GetCommand()
        {
            switch (m_direction)
            {
                case AT_OPERATION_DIRECTION.READ:   return CREG_READ_COMMAND;
                case AT_OPERATION_DIRECTION.SET:    return String.Format(CREG_SET_COMMAND, (int)m_Mode);
                // The received form has no command, so null is returned.
                default:                            return null;
            }
        }// GetCommand()

        public override string ToString()
        {
            // For the received form, ToString prints the enum name, for example +CREG:
            // registered_home_network, because Status is formatted rather than cast to int.
            return m_direction == AT_OPERATION_DIRECTION.NONE ? String.Format(CREG_RECEIVED, m_Status) : GetCommand();
        }
    }// class AT_CREG
}// namespace ATSerialModem.ATCommands
