/*
 * Checks that AT_CMGL builds its command from the format it was given: the numeric status in PDU
 * mode, the quoted status name in text mode.
 */
using ATSerialModem.ATCommands;
using Xunit;

namespace Tests
{
    public class ATCommandTests
    {
        [Fact]
        public void ListRequestKeepsItsOwnFormatAndQuotesTheStatusInTextMode()
        {
            AT_CMGL pdu = new AT_CMGL(MESSAGE_FORMAT.PDU_MODE, AT_CMGL.MESSAGE_STATUS.ALL);
            AT_CMGL text = new AT_CMGL(MESSAGE_FORMAT.TEXT_MODE, AT_CMGL.MESSAGE_STATUS.REC_UNREAD);
            Assert.Equal("AT+CMGL=4", pdu.GetCommand());
            Assert.Equal("AT+CMGL=\"REC UNREAD\"", text.GetCommand());
        }
    }
}
