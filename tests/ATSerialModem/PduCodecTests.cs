using System;
using ATSerialModem.ATCommands.ATCommandExceptions;
using ATSerialModem.Sms;
using Xunit;

namespace Tests
{
    // Expected PDUs worked out from GSM 03.40/03.38 (septets packed from the low bits; semi-octets swapped).
    public class PduCodecTests
    {
        const string SMSC = "0791933385510000";
        const string SCTS = "42305101020340"; // 24/03/15 10:20:30, +4 quarters of an hour

        [Fact]
        public void Encode7BitExtensionUcs2AndFlash()
        {
            OutboundMessage sms = new OutboundMessage("+393471234567", "hellohello");
            Assert.Equal("0011000C919343173254760000AA0AE8329BFD4697D9EC37", sms.Pdu);
            Assert.Equal(23, sms.Length);
            sms.FlashSms = true;
            Assert.Equal("0011000C919343173254760010AA0AE8329BFD4697D9EC37", sms.Pdu);
            // national number, F-padded; '€' and '{' as escape sequences 1B 65 and 1B 28
            Assert.Equal("001100098143183214F50000AA029B32", new OutboundMessage("348123415", "€").Pdu);
            Assert.EndsWith("0000AA021B14", new OutboundMessage("348123415", "{").Pdu);
            // '☺' is in neither GSM table: the whole text goes as UCS2
            OutboundMessage ucs2 = new OutboundMessage("+393471234567", "Ciao ☺") { FlashSms = true };
            Assert.EndsWith("0018AA0C004300690061006F0020263A", ucs2.Pdu);
        }

        [Theory]
        [InlineData(161, 'a')]   // 161 septets
        [InlineData(81, '€')]    // 162 septets with the escapes
        [InlineData(71, '☺')]    // 71 UCS2 characters
        public void TooLongTextThrows(int count, char c)
        {
            Assert.Throws<ATCommandException>(() => new OutboundMessage("+393471234567", new string(c, count)));
        }

        [Fact]
        public void Decode7BitInternational()
        {
            InboundMessage sms = new InboundMessage(SMSC + "040C919343173254760000" + SCTS + "0AE8329BFD4697D9EC37", 3, "SM");
            Assert.Equal("+393471234567", sms.Originator);
            Assert.Equal("hellohello", sms.Text);
            Assert.Equal(new DateTime(2024, 3, 15, 10, 20, 30), sms.Date);
        }

        [Fact]
        public void DecodeUcs2NationalAlphanumericAndHeader()
        {
            InboundMessage ucs2 = new InboundMessage(SMSC + "040A8143173254760008" + SCTS + "0C004300690061006F0020263A", 0, "");
            Assert.Equal("3471234567", ucs2.Originator);
            Assert.Equal("Ciao ☺", ucs2.Text);
            // alphanumeric sender "INFO" (TON 5), DCS F0: message class 0, 7-bit
            InboundMessage alpha = new InboundMessage(SMSC + "0407D049A7F10900F0" + SCTS + "05D3309BFC06", 0, "");
            Assert.Equal("INFO", alpha.Originator);
            Assert.Equal("Saldo", alpha.Text);
            // UDHI with a concatenation header of 6 octets: the text starts after one fill bit
            InboundMessage udh = new InboundMessage(SMSC + "440C919343173254760000" + SCTS + "0C050003CC0201A06139BD0C", 0, "");
            Assert.Equal("Parte", udh.Text);
        }

        [Fact]
        public void TruncatedPduThrows()
        {
            // user data cut short
            Assert.Throws<NotValidPDUException>(() => new InboundMessage(SMSC + "040C919343173254760000" + SCTS + "0AE8329BFD", 0, ""));
        }
    }
}
