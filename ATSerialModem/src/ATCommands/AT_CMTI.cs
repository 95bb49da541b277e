/*
 * An inbound notice that a message was stored. It keeps the memory name and the index given to its
 * constructor and reports itself as unsolicited.
 */
using System;



namespace ATSerialModem.ATCommands
{
    public class AT_CMTI : IInboundATCommand
    {
        private string m_memory;
        private Int16 m_index;

        public string Memory
        {
            get { return m_memory; }
        }

        public Int16 Index
        {
            get { return m_index; }
        }

        public AT_CMTI(string memory, Int16 index)
        {
            m_memory = memory;
            m_index = index;
        }

        public bool IsUnsolicited
        {
            get { return true; }
        }
    }// class AT_CMTI
}// namespace ATSerialModem.ATCommands
