// Inert stand-in for the missing hidden-string holder O: it decodes nothing and every member returns "".
public static class O
{
    public static class CouncilVoiceAudioDevices
    {
        public static string VoiceSelected => "";
    }
}
