/*
 * Gives each named mobile network operator a fixed numeric code.
 */
namespace SmsServer.Communication
{
    public enum MobileNetworkOperatorCode
    {
        /// <summary>
        /// Zero is this enum's default value, so unset fields read as NoOperator.
        /// </summary>
        NoOperator = 0,
        TIM = 22201,
        Elsacom = 22202,
        Vodafone = 22210,
        RFI = 22230,
        Wind = 22288,
        Tre = 22299
    }
}
