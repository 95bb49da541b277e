/*
 * Builds AT+CNMI from four enum values, written as integers in constructor order; each enum names
 * only the values this code uses.
 */
using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Sets how the modem notifies new messages: directly (+CMT) or stored on the SIM (+CMTI)
    /// </summary>
    public class AT_CNMI : AOutboundATCommand
    {
        public enum CNMI_MODE
        {
            buffer_in_TA_until_it_is_full_or_flush = 2,
        }

        public enum CNMI_STORING_RULES
        {
            store_and_notify = 1,
            send_directly = 2,
        }

        public enum CNMI_BROADCAST_MESSAGE_ROULES
        {
            doesnt_receive_class03_cell_broadcast_message = 0,
        }

        public enum CNMI_DELIVERY_STATUS
        {
            report_is_not_deliverd = 0,
        }

        /// <summary>
        /// The placeholders follow the order of the fields: mode, storing rules, broadcast rules,
        /// delivery status.
        /// </summary>
        private const string CNMI_COMMAND = "AT+CNMI={0},{1},{2},{3}";
        private CNMI_MODE m_Mode;
        private CNMI_STORING_RULES m_StoringRules;
        private CNMI_BROADCAST_MESSAGE_ROULES m_BroadcastRules;
        private CNMI_DELIVERY_STATUS m_DeliveryStatus;

        /// <summary>
        /// Every argument is kept as given, and a cast value the enum does not declare is written
        /// as its number.
        /// </summary>
        public AT_CNMI(CNMI_MODE mode, CNMI_STORING_RULES storingRules, CNMI_BROADCAST_MESSAGE_ROULES broadcastRules, CNMI_DELIVERY_STATUS deliveryStatus)
        {
            m_Mode = mode;
            m_StoringRules = storingRules;
            m_BroadcastRules = broadcastRules;
            m_DeliveryStatus = deliveryStatus;
        }

        public override string GetCommand()
        {
            // With mode 2, storing rule 2 and zero for the other two, the command is
            // AT+CNMI=2,2,0,0.
            return String.Format(CNMI_COMMAND, (int)m_Mode, (int)m_StoringRules, (int)m_BroadcastRules, (int)m_DeliveryStatus);
        }// GetCommand()
    }// class AT_CNMI
}// namespace ATSerialModem.ATCommands
