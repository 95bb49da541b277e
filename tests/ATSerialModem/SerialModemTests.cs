using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

using ATSerialModem;
using ATSerialModem.ATCommands;
using ATSerialModem.Sms;
using LoggingLib.Dummy;
using Xunit;

namespace Tests.ATSerialModem
{
    // SerialModem against the modem stand-in, each command waited for as NewModemSmsGateway does.
    public class SerialModemTests : IDisposable
    {
        const string IMSI = "222015550000001";
        const string DELIVER = "0791933385510000040C919343173254760000423051010203400AE8329BFD4697D9EC37";

        readonly ModemStandIn m_standIn = new ModemStandIn(41, IMSI, "356938035643809");
        readonly SerialModem m_modem;
        readonly AutoResetEvent m_replied = new AutoResetEvent(false);
        readonly BlockingCollection<IInboundATCommand> m_unsolicited = new BlockingCollection<IInboundATCommand>();
        AOutboundATCommand m_pending;
        IInboundATCommand m_reply;

        public SerialModemTests()
        {
            m_modem = new SerialModem(m_standIn.Port, new DummyLogger());
            m_modem.ATCommandReceived += command =>
            {
                if (command.IsUnsolicited)
                    m_unsolicited.Add(command);
                else if (m_pending != null && m_pending.IsPossibleResponse(command) == RESPONSE_TYPE.COMPLETED)
                {
                    m_reply = command;
                    m_replied.Set();
                }
            };
            try
            {
                m_modem.Connect();
                Assert.IsType<AT_OK>(Send(new AT_AT()));
                Assert.IsType<AT_OK>(Send(new AT_ECHO(AT_ECHO.ECHO_MODE.turns_echo_off)));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            m_modem.Dispose();
            m_standIn.Dispose();
        }

        IInboundATCommand Send(AOutboundATCommand command)
        {
            m_pending = command;
            m_modem.Send(command);
            Assert.True(m_replied.WaitOne(5000), "nessuna risposta a " + command);
            m_pending = null;
            return m_reply;
        }

        T Next<T>()
        {
            IInboundATCommand command;
            Assert.True(m_unsolicited.TryTake(out command, 5000), "nessun " + typeof(T).Name);
            return Assert.IsType<T>(command);
        }

        [Fact]
        public void StartUpReadsIdentityAndNetworkStatus()
        {
            AT_CIMI cimi = new AT_CIMI();
            AT_GSN gsn = new AT_GSN();
            AT_CGMM cgmm = new AT_CGMM();
            foreach (AOutboundATCommand command in new AOutboundATCommand[] { cimi, gsn, cgmm,
                new AT_CMEE(AT_CMEE.ResultCodesStatus.Enabled), new AT_CCLK(DateTime.Now), new AT_CREG(),
                new AT_CREG(AT_CREG.NET_REG_UNSOLICITED.unsolicited_result_code_enabled),
                new AT_CMGF(MESSAGE_FORMAT.PDU_MODE), new AT_CPMS(),
                new AT_CNMI(AT_CNMI.CNMI_MODE.buffer_in_TA_until_it_is_full_or_flush, AT_CNMI.CNMI_STORING_RULES.send_directly,
                    AT_CNMI.CNMI_BROADCAST_MESSAGE_ROULES.doesnt_receive_class03_cell_broadcast_message, AT_CNMI.CNMI_DELIVERY_STATUS.report_is_not_deliverd),
                new AT_CLIP(AT_CLIP.CLIP_MODE.enables_presentation), new AT_COPS(AT_OPERATION_DIRECTION.READ_PLMN) })
                Assert.IsType<AT_OK>(Send(command));

            Assert.Equal(IMSI, cimi.IMSI);
            Assert.Equal(356938035643809UL, gsn.IMEI);
            Assert.Equal("ModemStub", cgmm.ModemModel);
            // the reply to AT+CREG? comes as an unsolicited AT_CREG
            Assert.Equal(AT_CREG.NET_STATUS.registered_home_network, Next<AT_CREG>().Status);
        }

        [Fact]
        public void SendReturnsMessageReferenceAndModemGetsPdu()
        {
            AT_CMGS cmgs = new AT_CMGS(new OutboundMessage("+393471234567", "hellohello"));
            Assert.IsType<AT_PROMPT>(Send(cmgs.GetAT_CMGS_SN()));
            AT_CMGS_SM sm = cmgs.GetAT_CMGS_SM();
            Assert.IsType<AT_OK>(Send(sm));
            Assert.Equal(0, sm.MessageReference);
            Assert.Equal("0011000C919343173254760000AA0AE8329BFD4697D9EC37\n", File.ReadAllText(Path.Combine(m_standIn.Spool, "sent")));

            sm = cmgs.GetAT_CMGS_SM();
            Send(cmgs.GetAT_CMGS_SN());
            Assert.IsType<AT_OK>(Send(sm));
            Assert.Equal(1, sm.MessageReference);
        }

        [Fact]
        public void ErrorReplyIsRaisedAsATErrorWithItsCode()
        {
            m_standIn.Drop("1.cmserror", "42");
            AT_CMGS cmgs = new AT_CMGS(new OutboundMessage("3471234567", "ciao"));
            Send(cmgs.GetAT_CMGS_SN());
            AT_ERROR error = Assert.IsType<AT_ERROR>(Send(cmgs.GetAT_CMGS_SM()));
            Assert.Equal(42, error.ErrorCode);
            Assert.Equal("+CMS ERROR: 42 (CmsCongestion)", error.ToString());
            Assert.Equal(0, Assert.IsType<AT_ERROR>(Send(new AT_ATD(""))).ErrorCode);
        }

        [Fact]
        public void UnsolicitedLinesArriveAsTheirCommands()
        {
            m_standIn.Drop("1.cmt", DELIVER);
            AT_CMT cmt = Next<AT_CMT>();
            Assert.Equal("+393471234567", cmt.Sms.Originator);
            Assert.Equal("hellohello", cmt.Sms.Text);

            m_standIn.Drop("2.ring", "+393331234567");
            Next<AT_RING>();
            Assert.Equal("+393331234567", Next<AT_CLIP>().CallerNumber);

            m_standIn.Drop("3.creg", "5");
            Assert.Equal(AT_CREG.NET_STATUS.registered_roaming, Next<AT_CREG>().Status);

            Assert.IsType<AT_OK>(Send(new AT_ATD("*123#")));
            AT_CUSD cusd = Next<AT_CUSD>();
            Assert.Equal("Risposta a *123#", cusd.Message);
            Assert.Equal(15, cusd.Encoding);
        }

        [Fact]
        public void StoredSmsIsNotifiedListedAndDeleted()
        {
            m_standIn.Drop("1.sim", DELIVER);
            AT_CMTI cmti = Next<AT_CMTI>();
            Assert.Equal("SM", cmti.Memory);
            Assert.Equal(1, cmti.Index);

            // the listing completes with its OK and comes back as one unsolicited AT_CMGL
            Assert.IsType<AT_OK>(Send(new AT_CMGL(MESSAGE_FORMAT.PDU_MODE, AT_CMGL.MESSAGE_STATUS.ALL)));
            AT_CMGL.ModemResponse stored = Assert.Single(Next<AT_CMGL>().Responses);
            Assert.Equal(1, stored.Index);
            Assert.Equal("hellohello", stored.Sms.Text);

            Assert.IsType<AT_OK>(Send(new AT_CMGD(stored.Index)));
            Assert.IsType<AT_OK>(Send(new AT_CMGL(MESSAGE_FORMAT.PDU_MODE, AT_CMGL.MESSAGE_STATUS.ALL)));
            Assert.Empty(m_unsolicited);
        }
    }
}
