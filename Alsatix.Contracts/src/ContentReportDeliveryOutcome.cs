/*
 * A content report request defaults to a non-urgent player report, and its receipt holds only an
 * id.
 */
namespace Alsatix.Contracts;

public sealed record ContentReportRequest(
    Guid RequestId,
    Guid TargetId,
    string Reason,
    string Kind = "player",
    Guid? CouncilId = null,
    long? ContentId = null,
    long? PostId = null,
    bool Urgent = false);

public sealed record ContentReportReceipt(Guid Id);
