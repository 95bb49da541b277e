namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Recognises the "> " prompt that asks for the PDU after AT+CMGS=&lt;length&gt;.
    /// </summary>
    public class PROMPT_Generator : AATCommandGenerator
    {
        private const string PROMPT_LINE = "> ";

        public override bool UnsafeMatches(string ATLine)
        {
            if (ATLine == PROMPT_LINE)
            {
                RaiseATCommandReceived(new AT_PROMPT());
                return true;
            }
            else
                return false;
        }

        public override bool IsEnabled() { return true; }
    }
}
