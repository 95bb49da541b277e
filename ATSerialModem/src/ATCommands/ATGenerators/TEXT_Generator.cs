namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Tried last: raises any line no other generator claimed as a bare reply line, for the
    /// pending command to take (IMSI, IMEI, model).
    /// </summary>
    public class TEXT_Generator : AATCommandGenerator
    {
        public override bool UnsafeMatches(string ATLine)
        {
            RaiseATCommandReceived(new AT_TEXT(ATLine));
            return true;
        }

        public override ushort Priority { get { return ushort.MaxValue; } }
        public override bool IsEnabled() { return true; }
    }
}
