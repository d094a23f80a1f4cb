using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

/// Shared profile gender vocabulary: every client shows the same chooser words
/// while still saving only the canonical value.
public static class ProfileGender
{
    public const string Unspecified="unspecified";
    public const string Male="male";
    public const string Female="female";

    public static bool IsValid(string? value)=>value is Unspecified or Male or Female;

    public static bool IsSelected(string? value)=>value is Male or Female;

    public static string Label(string? value)=>value switch{Male=>"ذكر",Female=>"أنثى",_=>"غير محدد"};

    public static string? Description(string? value)=>Label(value) is{Length:>0}label&&(value is Male or Female)?"الجنس: "+label:null;

    /// Selector rows are a single source for every menu/tutorial that edits
    /// an account profile.
    public static IReadOnlyList<string> Choices{get;}=Array.AsReadOnly(new string[]{Unspecified,Male,Female});

    public static IReadOnlyList<string> Selections{get;}=Array.AsReadOnly(new string[]{Male,Female});
}
