/*
 * Selection modes are numbered 0 to 2 implicitly, then FIRST_AUTOMATIC jumps to 4.
 */
namespace ATSerialModem.ATCommands
{
    public enum OPERATOR_SELECTION_MODE
    {
        AUTOMATIC,
        MANUAL,
        MANUALLY_DEREGISTER,
        FIRST_AUTOMATIC = 4
    }
}
