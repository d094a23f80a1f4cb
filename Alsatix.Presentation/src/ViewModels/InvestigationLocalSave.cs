/*
 * Holds one locally saved detective game: its sequence, game state, an optional notebook, the
 * guided flag and which coach hints were seen.
 */
using System.Collections.Generic;
using Alsatix.Investigation;
using Alsatix.Presentation.Services;
namespace Alsatix.Presentation.ViewModels;

public sealed class InvestigationLocalSave
{
    public long Sequence { get; set; }
    public InvestigationSavedState Game { get; set; } = new();
    public InvestigationNotebook? Notebook { get; set; }
    public bool Guided { get; set; }
    public List<string> CoachSeen { get; set; } = new();
}
