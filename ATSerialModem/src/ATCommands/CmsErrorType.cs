/*
 * Gives numeric error codes readable names, so a received error number can be cast straight to a
 * member. Every member carries an explicit value, so reordering the declarations changes no
 * number, and numbers between members have no name. For example, casting 332 yields
 * CmsNetworkTimeout, while casting 333 yields an unnamed value whose ToString is just "333" and
 * for which Enum.IsDefined returns false.
 */
using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// The UInt16 backing type is needed because members reach 540, beyond the byte range; it also
    /// limits any stored value to 65535.
    /// </summary>
    public enum CmsErrorType : UInt16
    {
        /// <summary>
        /// Members from here through 255 fit within one byte; the rest start at 300.
        /// </summary>
        CmsUnassignedNumber = 1,
        CmsOperatorDeterminedBarring = 8,
        CmsCallBared = 10,
        CmsShortMessageTransferRejected = 21,
        CmsDestinationOutOfService = 27,
        CmsUnindentifiedSubscriber = 28,
        CmsFacilityRejected = 29,
        CmsUnknownSubscriber = 30,
        CmsNetworkOutOfOrder = 38,
        CmsTemporaryFailure = 41,
        CmsCongestion = 42,
        CmsRecourcesUnavailable = 47,
        CmsRequestedFacilityNotSubscribed = 50,
        CmsRequestedFacilityNotImplemented = 69,
        CmsInvalidShortMessageTransferReferenceValue = 81,
        CmsInvalidMessageUnspecified = 95,
        CmsInvalidMandatoryInformation = 96,
        CmsMessageTypeNonExistentOrNotImplemented = 97,
        CmsMessageNotCompatibleWithShortMessageProtocol = 98,
        CmsInformationElementNonExistentOrNotImplemente = 99,
        CmsProtocolErrorUnspecified = 111,
        CmsInternetworkingUnspecified = 127,
        CmsTelematicInternetworkingNotSupported = 128,
        CmsShortMessageType0NotSupported = 129,
        CmsCannotReplaceShortMessage = 130,
        CmsUnspecifiedTpPidError = 143,
        CmsDataCodeSchemeNotSupported = 144,
        CmsMessageClassNotSupported = 145,
        CmsUnspecifiedTpDcsError = 159,
        CmsCommandCannotBeActioned = 160,
        CmsCommandUnsupported = 161,
        CmsUnspecifiedTpCommandError = 175,
        CmsTpduNotSupported = 176,
        CmsScBusy = 192,
        CmsNoScSubscription = 193,
        CmsScSystemFailure = 194,
        CmsInvalidSmeAddress = 195,
        CmsDestinationSmeBarred = 196,
        CmsSmRejectedDuplicateSm = 197,
        CmsTpVpfNotSupported = 198,
        CmsTpVpNotSupported = 199,
        CmsD0SimSmsStorageFull = 208,
        CmsNoSmsStorageCapabilityInSim = 209,
        CmsErrorInMs = 210,
        CmsMemoryCapacityExceeded = 211,
        CmsSimApplicationToolkitBusy = 212,
        CmsSimDataDownloadError = 213,
        CmsUnspecifiedErrorCause = 255,
        /// <summary>
        /// From here the values run from 300 to 332 in uneven steps, such as 305 followed by 310.
        /// </summary>
        CmsMeFailure = 300,
        CmsSmsMeReserved = 301,
        CmsOperationNotAllowed = 302,
        CmsOperationNotSupported = 303,
        CmsInvalidPduMode = 304,
        CmsInvalidTextMode = 305,
        CmsSimNotInserted = 310,
        CmsSimPinNecessary = 311,
        CmsPhSimPinNecessary = 312,
        CmsSimFailure = 313,
        CmsSimBusy = 314,
        CmsSimWrong = 315,
        CmsSimPukRequired = 316,
        CmsSimPin2Required = 317,
        CmsSimPuk2Required = 318,
        CmsMemoryFailure = 320,
        CmsInvalidMemoryIndex = 321,
        CmsMemoryFull = 322,
        CmsSmscAddressUnknown = 330,
        CmsNoNetwork = 331,
        CmsNetworkTimeout = 332,
        /// <summary>
        /// CmsUnknown is 500; the members after it resume at 512 and skip 516.
        /// </summary>
        CmsUnknown = 500,
        CmsSimNotReady = 512,
        CmsUnreadRecordsOnSim = 513,
        CmsCbErrorUnknown = 514,
        CmsPsBusy = 515,
        CmsSmBlNotReady = 517,
        /// <summary>
        /// Codes 528 to 540 run almost consecutively, but 535 has no member, so casting 535 gives
        /// an unnamed value.
        /// </summary>
        CmsInvalidNonHexCharsInPdu = 528,
        CmsIncorrectPduLength = 529,
        CmsInvalidMti = 530,
        CmsInvalidNonHexCharsInAddress = 531,
        CmsInvalidAddressNoDigitsRead = 532,
        CmsIncorrectPduLengthUdl = 533,
        CmsIncorrectScaLength = 534,
        CmsInvalidFirstOctetShouldBe2Or34 = 536,
        CmsInvalidCommandType = 537,
        CmsSrrBitNotSet = 538,
        CmsSrrBitSet = 539,
        CmsInvalidUserDataHeaderIe = 540
    }
}
