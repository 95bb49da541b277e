/*
 * Operator name formats with explicit codes 0 and 2, while NONE uses 255.
 */
namespace ATSerialModem.ATCommands
{
    public enum OPERATOR_FORMAT
    {
        ALPHANUMERIC = 0,
        NUMERIC = 2,
        NONE = 255,
    }
}
