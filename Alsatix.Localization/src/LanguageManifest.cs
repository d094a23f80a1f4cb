/*
 * Declares positional records for localization data: a manifest that lists languages as
 * descriptors, a language package that carries its own tag, direction, revision, plural rules and
 * a string dictionary, and a message contract with a plural flag, argument map and format list.
 * The records hold data only and contain no loading or checking logic.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace Alsatix.Localization;

// =====================================================================
// LanguageManifest — the index of available languages.
// =====================================================================

/// <summary>A language known to the system, addressed by its tag.</summary>
public sealed record LanguageDescriptor(
    string Tag,
    string NativeName,
    string Direction,
    long Revision,
    string Sha256,
    int Bytes);

/// <summary>
/// Record equality compares the Languages array by reference, so two manifests with equal entries
/// in separate arrays are not equal.
/// </summary>
public sealed record LanguageManifest(
    int Version,
    string Schema,
    LanguageDescriptor[] Languages);

/// <summary>A language package.</summary>
public sealed record LanguagePackage(
    int Version,
    string Schema,
    string Tag,
    string NativeName,
    string Direction,
    long Revision,
    PluralRule[] Plurals,
    Dictionary<string, string> Strings);

/// <summary>A message's contract.</summary>
public sealed record MessageContract(
    bool Plural,
    Dictionary<string, string> Args,
    string[] Formats);
