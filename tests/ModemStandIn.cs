using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

using ATSerialModem;

namespace Tests
{
    // Runs the modem stand-in (stubs/modem.sh) on ./COM<n> in the working directory, where Mono's
    // SerialPort opens "COM<n>", with its spool in a temp dir. The test host needs
    // LD_PRELOAD=<repo>/stubs/ioctlshim.so in its environment to open the pseudo-terminal.
    sealed class ModemStandIn : IDisposable
    {
        public readonly string Spool = Path.Combine(Path.GetTempPath(), "modemstub-" + Guid.NewGuid().ToString("N"));
        public readonly PortSettings Port;
        readonly string m_link;
        readonly Process m_socat;

        public ModemStandIn(int com, string imsi, string imei)
        {
            Port = new PortSettings("COM" + com, PortSettings.BaundRateValues._115200bps, Parity.None, PortSettings.DataBitsValue._8bit, StopBits.One);
            m_link = Path.GetFullPath(Port.PortName);
            File.Delete(m_link);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/modem.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            m_socat = Process.Start(new ProcessStartInfo("bash", string.Join(" ", Path.Combine(root, "stubs/modem.sh"), m_link, imsi, imei, Spool)) { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(m_link); i++)
                Thread.Sleep(100);
        }

        // Drops a file in the spool (the network acting) and waits until the stand-in has taken it.
        public void Drop(string name, string content)
        {
            string file = Path.Combine(Spool, name);
            File.WriteAllText(file, content);
            for (int i = 0; i < 50 && File.Exists(file); i++)
                Thread.Sleep(100);
        }

        // Sends a signal (STOP, CONT) to the stand-in's processes: a modem that hangs with its port open.
        public void Signal(string name)
        {
            Process.Start("pkill", "-" + name + " -f " + Spool).WaitForExit();
        }

        public void Dispose()
        {
            m_socat.Kill();
            m_socat.WaitForExit();
            File.Delete(m_link);
            Directory.Delete(Spool, true);
        }
    }
}
