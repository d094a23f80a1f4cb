namespace Alsatix.Client;

/// <summary>Why a council voice connection closed.</summary>
public enum CloseReason
{
    LeaveFailed = 1,
    SocketFailed,
    ConnectTimeout,
    KeepaliveTimeout,
    OutputStalled,
    ConnectUdpLocateFailure,
    VoiceDaveEncryptFailure,
    VoiceDaveDecryptFailure
}
