/*
 * Models +COPS, operator selection, both as an outbound request and as a parsed reply. The public
 * constructor makes a READ or SET request, defaulting to AUTOMATIC, NUMERIC and an empty name.
 * GetResponseCommand makes a reply with direction NONE, which cannot be sent. The direction
 * chooses the command text and whether a reply is expected.
 */
using System;



namespace ATSerialModem.ATCommands
{
    public class AT_COPS : AOutboundATCommand, IInboundATCommand
    {
        private const string COPS_READ_COMMAND = "AT+COPS?";
        /// <summary>
        /// SET always sends mode 0 followed by the format number; for example, a format with value
        /// 2 gives "AT+COPS=0,2".
        /// </summary>
        private const string COPS_SET_COMMAND = "AT+COPS=0,{0}";

        private AT_OPERATION_DIRECTION m_direction;

        protected OPERATOR_SELECTION_MODE m_selection_mode;
        protected OPERATOR_FORMAT m_operator_format;
        protected string m_operator_name;

        public OPERATOR_SELECTION_MODE OperatorSelectionMode
        {
            get { return m_selection_mode; }
        }
        public OPERATOR_FORMAT OperatorFormat
        {
            get { return m_operator_format; }
        }
        public string OperatorName
        {
            get { return m_operator_name; }
        }

        public AT_COPS(AT_OPERATION_DIRECTION direction) : this(OPERATOR_SELECTION_MODE.AUTOMATIC, OPERATOR_FORMAT.NUMERIC, "")
        {
            // The chained constructor runs first and sets the direction to NONE, so this check and
            // the assignment must come after it. NONE is refused because a request with that
            // direction has no command to send.
            if (direction == AT_OPERATION_DIRECTION.NONE) throw new ArgumentException("Invalid direction mode.");
            m_direction = direction;
        }

        public static AT_COPS GetResponseCommand(OPERATOR_SELECTION_MODE selection_mode, OPERATOR_FORMAT format, string operator_name)
        {
            return new AT_COPS(selection_mode, format, operator_name);
        }

        protected AT_COPS(OPERATOR_SELECTION_MODE selection_mode, OPERATOR_FORMAT format, string operator_name)
        {
            m_direction = AT_OPERATION_DIRECTION.NONE;
            m_selection_mode = selection_mode;
            m_operator_format = format;
            m_operator_name = operator_name;
        }

        public override string GetCommand()
        {
            switch(m_direction)
            {
                case AT_OPERATION_DIRECTION.READ:               return COPS_READ_COMMAND;
                case AT_OPERATION_DIRECTION.SET:                return String.Format(COPS_SET_COMMAND, (int)m_operator_format);
                case AT_OPERATION_DIRECTION.NONE:
                // Direction NONE marks a reply instance, so asking it for a command throws.
                default:                                        throw new ATSerialModem.ATCommands.ATCommandExceptions.ATCommandException("Invalid direction exception"); 
            }
        }

        /// <summary>
        /// Only READ expects a reply line; SET reports none.
        /// </summary>
        public override bool HasResponse() { return m_direction == AT_OPERATION_DIRECTION.READ; }

        public override RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            // Any AT_COPS reply is accepted without checking it against this request's direction;
            // the final result code that follows completes the request.
            if(atCommand is AT_COPS) return RESPONSE_TYPE.IGNORE;
            return base.IsPossibleResponse(atCommand);
        }

        /// <summary>
        /// False here, whereas AT_CLIP, AT_CMGL and AT_CMTI all report true.
        /// </summary>
        public bool IsUnsolicited { get { return false; } }
    }// class AT_COPS
}// namespace ATSerialModem.ATCommands
