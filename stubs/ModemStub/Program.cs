// Stand-in for a GSM modem, used to run the project without hardware. It talks the modem's AT line
// protocol over stdin/stdout (socat links it to a pseudo-terminal, see ../modem.sh), keeps the state
// of a modem (echo, +CREG, message references, the messages stored on its SIM) and computes its
// answers from what it is sent. A spool folder plays the network: *.cmt, *.sim, *.ring, *.creg and
// *.cmserror files dropped there are acted on once and deleted; sent PDUs are appended to <spool>/sent.
// Usage: mono ModemStub.exe <imsi> <imei> <spool dir>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ModemStub
{
    class Program
    {
        static readonly object writeLock = new object();
        static readonly object stateLock = new object();
        static Stream output;
        static string imsi, imei, spool;
        static bool echo = true;
        static int cregMode = 0, cregStat = 1, nextReference = 0;
        static string cmsError = null;
        static bool waitingPdu = false;
        // index -> (stat, pdu); stat 0 = REC UNREAD, 1 = REC READ
        static readonly SortedDictionary<int, KeyValuePair<int, string>> sim
            = new SortedDictionary<int, KeyValuePair<int, string>>();
        const int SIM_SIZE = 30;

        static void Main(string[] args)
        {
            imsi = args[0];
            imei = args[1];
            spool = args[2];
            Directory.CreateDirectory(spool);
            output = Console.OpenStandardOutput();
            Stream input = Console.OpenStandardInput();
            new Thread(PollSpool) { IsBackground = true }.Start();

            StringBuilder buffer = new StringBuilder();
            byte[] bytes = new byte[1024];
            int read;
            while ((read = input.Read(bytes, 0, bytes.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    char c = (char)bytes[i];
                    if (waitingPdu)
                    {
                        // Only Ctrl-Z ends the PDU here; a real modem also takes ESC to cancel the
                        // send, while this stub keeps ESC in the buffer as PDU text.
                        if (c == '\x1A')
                        {
                            waitingPdu = false;
                            PduReceived(buffer.ToString().Trim());
                            buffer.Length = 0;
                        }
                        else
                            buffer.Append(c);
                    }
                    else if (c == '\r' || c == '\n')
                    {
                        string line = buffer.ToString().Trim();
                        buffer.Length = 0;
                        if (line.Length == 0)
                            continue;
                        if (echo)
                            Write(line + "\r");
                        Command(line);
                    }
                    else
                        buffer.Append(c);
                }
            }
        }

        static void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            lock (writeLock)
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        static void Answer(params string[] lines)
        {
            Write(string.Concat(lines.Select(l => "\r\n" + l + "\r\n")));
        }

        // TPDU length of a PDU that starts with its SMSC part
        static int TpduLength(string pdu)
        {
            return pdu.Length / 2 - 1 - Convert.ToInt32(pdu.Substring(0, 2), 16);
        }

        static void Command(string line)
        {
            string cmd = line.ToUpperInvariant();
            Match m;
            lock (stateLock)
            {
                // These settings get OK but are not stored, unlike on a real modem: after
                // AT+CMGF=1 the stub stays in PDU mode, and AT+CMEE never turns the plain ERROR
                // into +CME ERROR codes.
                if (cmd == "AT" || cmd == "ATH" || Regex.IsMatch(cmd, @"^AT\+(CLIP|CMGF)=[01]$")
                    || Regex.IsMatch(cmd, @"^AT\+CMEE=[0-2]$")
                    || Regex.IsMatch(cmd, @"^AT\+CNMI=\d(,\d){3,4}$")
                    || Regex.IsMatch(cmd, @"^AT\+CCLK=""\d\d/\d\d/\d\d,\d\d:\d\d:\d\d[+-]\d\d""$"))
                    Answer("OK");
                else if ((m = Regex.Match(cmd, @"^ATE([01])$")).Success)
                {
                    echo = m.Groups[1].Value == "1";
                    Answer("OK");
                }
                else if (cmd == "AT+CIMI")
                    Answer(imsi, "OK");
                else if (cmd == "AT+CGSN")
                    Answer(imei, "OK");
                else if (cmd == "AT+CGMM")
                    Answer("ModemStub", "OK");
                else if (cmd == "AT+COPS?")
                    Answer("+COPS: 0,0,\"STUB\"", "OK");
                else if (cmd == "AT+CREG?")
                    Answer("+CREG: " + cregMode + "," + cregStat, "OK");
                else if ((m = Regex.Match(cmd, @"^AT\+CREG=([0-2])$")).Success)
                {
                    cregMode = int.Parse(m.Groups[1].Value);
                    Answer("OK");
                }
                else if (cmd.StartsWith("AT+CPMS="))
                {
                    // The storage names in AT+CPMS are ignored and the SIM counts are given for
                    // all three storages, where a real modem selects and reports the ones asked
                    // for.
                    string used = sim.Count + "," + SIM_SIZE;
                    Answer("+CPMS: " + used + "," + used + "," + used, "OK");
                }
                else if (Regex.IsMatch(cmd, @"^AT\+CMGS=\d+$"))
                {
                    waitingPdu = true;
                    Write("\r\n> ");
                }
                else if ((m = Regex.Match(cmd, @"^AT\+CMGL=([0-4])$")).Success)
                {
                    int stat = int.Parse(m.Groups[1].Value);
                    List<string> lines = new List<string>();
                    foreach (int index in sim.Keys.ToList())
                    {
                        KeyValuePair<int, string> sms = sim[index];
                        if (stat != 4 && stat != sms.Key)
                            continue;
                        lines.Add("+CMGL: " + index + "," + sms.Key + ",," + TpduLength(sms.Value));
                        lines.Add(sms.Value);
                        sim[index] = new KeyValuePair<int, string>(1, sms.Value);
                    }
                    lines.Add("OK");
                    Answer(lines.ToArray());
                }
                else if ((m = Regex.Match(cmd, @"^AT\+CMGD=(\d+)(,([0-4]))?$")).Success)
                {
                    int flag = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                    // The given index is removed even when the flag is above 0, where a real modem
                    // ignores the index.
                    sim.Remove(int.Parse(m.Groups[1].Value));
                    // flags 1-3 delete every read message (no sent/unsent ones are kept), 4 all of them
                    foreach (int index in sim.Keys.ToList())
                        if (flag == 4 || (flag > 0 && sim[index].Key == 1))
                            sim.Remove(index);
                    Answer("OK");
                }
                else if ((m = Regex.Match(line, @"^ATD(.+);$", RegexOptions.IgnoreCase)).Success)
                {
                    string code = m.Groups[1].Value;
                    Answer("OK");
                    new Thread(() =>
                    {
                        Thread.Sleep(300);
                        Answer("+CUSD: 0,\"Risposta a " + code + "\",15");
                    }) { IsBackground = true }.Start();
                }
                else
                    Answer("ERROR");
            }
        }

        static void PduReceived(string pdu)
        {
            lock (stateLock)
            {
                File.AppendAllText(Path.Combine(spool, "sent"), pdu + "\n");
                if (cmsError != null)
                {
                    Answer("+CMS ERROR: " + cmsError);
                    cmsError = null;
                }
                else
                    Answer("+CMGS: " + nextReference++, "OK");
            }
        }

        static void PollSpool()
        {
            while (true)
            {
                Thread.Sleep(200);
                foreach (string file in Directory.GetFiles(spool).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string kind = Path.GetExtension(file);
                    if (kind != ".cmt" && kind != ".sim" && kind != ".ring" && kind != ".creg" && kind != ".cmserror")
                        continue;
                    string content = File.ReadAllText(file).Trim();
                    File.Delete(file);
                    lock (stateLock)
                    {
                        if (kind == ".cmt")
                            Answer("+CMT: ," + TpduLength(content), content);
                        else if (kind == ".sim")
                        {
                            int index = 1;
                            while (sim.ContainsKey(index))
                                index++;
                            sim[index] = new KeyValuePair<int, string>(0, content);
                            Answer("+CMTI: \"SM\"," + index);
                        }
                        else if (kind == ".ring")
                            Answer("RING", "+CLIP: \"" + content + "\"," + (content.StartsWith("+") ? 145 : 129));
                        else if (kind == ".creg")
                        {
                            cregStat = int.Parse(content);
                            Answer("+CREG: " + cregStat);
                        }
                        else
                            cmsError = content;
                    }
                }
            }
        }
    }
}
