/*
 * Holds a sim's ID and phone number plus an optional call service name. The name stays null unless
 * the three-argument constructor or a later assignment sets it.
 */
using SmsServer.Communication;

namespace SmsServer.Configuration
{
    public class SimSettings
    {
        public string ID;
        public PhoneNumber Number;
        public string CallService;

        public SimSettings(string id, PhoneNumber number)
        {
            this.ID = id;
            this.Number = number;
        }

        public SimSettings(string id, PhoneNumber number, string callService)
            : this(id, number)
        {
            this.CallService = callService;
        }
         
    }
}
