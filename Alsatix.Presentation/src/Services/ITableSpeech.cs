/*
 * Exposes a table's players and optional speech phrases, which are empty by default.
 */
namespace Alsatix.Presentation.Services;

public interface ITableSpeech
{
    IEnumerable<TablePlayerIdentity> TablePlayers { get; }

    IEnumerable<KeyValuePair<string, string>> SpeechPhrases => [];
}
