using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Lists the social sounds; each button plays its sound.</summary>
public sealed class SoundLibraryPage : ClubPage
{
    public SoundLibraryPage() : base(L.Settings_SocialSounds_Library)
    {
        Body.Add(GameStyle.Title(L.Settings_SocialSounds_Library));
        foreach (var sound in SocialSoundCatalog.All)
            Body.Add(GameStyle.Button(sound.Label, "sound.library." + sound.Sound, () => SocialSoundSession.Play(sound.Sound), true));
    }
}
