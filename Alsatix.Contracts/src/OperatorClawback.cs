namespace Alsatix.Contracts;

using System;

/// <summary>A clawback request: the gold and diamonds to reclaim, with a reason.</summary>
public sealed record OperatorClawback(Guid RequestId, string Reason, long Gold, long Diamonds);
