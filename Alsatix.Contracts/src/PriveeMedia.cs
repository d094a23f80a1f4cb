/*
 * Immutable records for an attachment, its upload request, and its receipt.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Width, Height and Seconds default to zero when not given.
/// </summary>
public sealed record PrivateAttachment(Guid Id, string Kind, string ContentType, int Bytes, int Width = 0, int Height = 0, int Seconds = 0);

/// <summary>
/// ReplyTo is null unless a value is passed.
/// </summary>
public sealed record PrivateMediaUpload(Guid RequestId, Guid Recipient, string Kind, string Data, string Caption = "", long? ReplyTo = null);

public sealed record PrivateMediaReceipt(long Sequence, PrivateAttachment Attachment);
