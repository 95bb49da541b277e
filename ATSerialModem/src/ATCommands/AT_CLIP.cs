/*
 * Models +CLIP in both directions. One constructor builds the outbound AT+CLIP=<mode> request. The
 * other wraps a caller number taken from a modem reply. m_Recv records which constructor ran and
 * decides whether GetCommand yields any text.
 */
using System;

namespace ATSerialModem.ATCommands
{
    public class AT_CLIP : AOutboundATCommand, IInboundATCommand
    {
        /// <summary>
        /// Carries the two parsed reply values into the inbound constructor.
        /// </summary>
        public struct CLIP_STRUCTURE
        {
            public string CallerNumber;
            public int OtherValue;

            public CLIP_STRUCTURE(string callerNumber, int otherValue)
            {
                CallerNumber = callerNumber;
                OtherValue = otherValue;
            }
        }


        public enum CLIP_MODE
        {
            DISABLE = 0,
            ENABLE = 1,
        }

        private const string CLIP_COMMAND = "AT+CLIP={0}";
        private string m_CallerNumber;
        private CLIP_MODE m_Mode;
        private int m_OtherValue;
        //determines if it's a command to turn on/off clip
        //or an enconterd recive CLIP command 
        private bool m_Recv;

        public string CallerNumber
        {
            get
            {
                return m_CallerNumber;
            }
            set
            {
                m_CallerNumber = value;
            }
        }
        /// <summary>
        /// Reports true for outbound and inbound instances alike.
        /// </summary>
        public bool IsUnsolicited
        {
            get { return true; }
        }
        public CLIP_MODE Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }
        public int OtherValue
        {
            get
            {
                return m_OtherValue;
            }
            set
            {
                m_OtherValue = value;
            }
        }

        public AT_CLIP(CLIP_MODE mode)
        {
            Mode = mode;
            m_Recv = false;
        }

        /// <summary>
        /// Mode stays at its default, DISABLE (0), because only the outbound constructor sets it.
        /// </summary>
        public AT_CLIP(CLIP_STRUCTURE modemResponce)
        {
            m_Recv = true;
            CallerNumber = modemResponce.CallerNumber;
            OtherValue = modemResponce.OtherValue;
        }

       public override string GetCommand()
        {
            // For an outbound instance, mode ENABLE gives "AT+CLIP=1". An inbound instance has
            // nothing to send, so it returns null.
            if(!m_Recv)
                return String.Format(CLIP_COMMAND, (int)m_Mode);
            else
                return null;
        }

       public override string ToString()
       {
           // Unlike GetCommand, this formats the mode even for an inbound instance, giving
           // "AT+CLIP=0" there.
           return String.Format(CLIP_COMMAND, (int)m_Mode);
       }
    }// class AT_CLIP
}//namespace ATSerialModem.ATCommands
