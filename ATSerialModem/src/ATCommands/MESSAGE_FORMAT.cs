/*
 * Two message formats: PDU_MODE is 0 and TEXT_MODE is 1, by declaration order.
 */
namespace ATSerialModem.ATCommands
{
    public enum MESSAGE_FORMAT
    {
        PDU_MODE,
        TEXT_MODE,
    }
}
