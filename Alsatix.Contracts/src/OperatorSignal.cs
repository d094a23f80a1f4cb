namespace Alsatix.Contracts;

/// <summary>房间当前风险信号。</summary>
public sealed record OperatorSignal(
    string Code,
    string Severity,
    string Title,
    string Detail);
