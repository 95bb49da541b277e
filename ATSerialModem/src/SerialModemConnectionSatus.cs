/*
 * Two connection states; an unset value is 0, which is Connected, and Disconnected is 1.
 */
namespace ATSerialModem
{
    public enum SerialModemConnectionSatus
    {
        Connected,
        Disconnected
    }
}
