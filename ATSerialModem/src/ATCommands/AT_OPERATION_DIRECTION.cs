/*
 * Operation directions READ, SET and NONE; an unset field defaults to READ.
 */
namespace ATSerialModem.ATCommands
{
    public enum AT_OPERATION_DIRECTION
    {
        READ,
        SET,
        NONE
    }
}
