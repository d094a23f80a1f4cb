/*
 * Immutable record of two flags, Media and Calls, compared by value.
 */
namespace Alsatix.Contracts;

public sealed record PrivateCommunicationCapabilities(bool Media, bool Calls);
