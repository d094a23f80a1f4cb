// Inert stand-in for the missing hidden-string holder O: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class O
{
    public static class CouncilVoiceAudioDevices
    {
        public static string VoiceSelected => "O.CouncilVoiceAudioDevices.VoiceSelected";
    }
}
