/*
 * Response outcomes OK, ERROR and IGNORE, numbered 0, 1 and 2 implicitly.
 */
namespace ATSerialModem.ATCommands
{
    public enum RESPONSE_TYPE
    {
        OK,
        ERROR,
        IGNORE
    }
}
