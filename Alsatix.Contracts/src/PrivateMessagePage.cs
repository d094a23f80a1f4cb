/*
 * Holds one page of private messages plus read and delivered positions.
 */
namespace Alsatix.Contracts;

public sealed record PrivateMessagePage(
    PrivateMessage[] Messages,
    long? Before,
    long ReadThrough,
    long DeliveredThrough = 0);
