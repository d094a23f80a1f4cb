namespace Alsatix.AccessibilityLab;

/// <summary>The current theme's colours (hex) and number formats, by the surface that uses them.</summary>
public static class GameLessonSchema
{
    public static class Current
    {
        public static class Colors
        {
            /// <summary>The balance chips of the lobby and the store.</summary>
            public static class Events
            {
                public const string BalanceSurfaceLight = "#FFF6E8";
                public const string BalanceSurfaceDark = "#1B1D18";
                public const string BalanceText = "#F7C948";
                public const string FocusRing = "#F7C948";
            }

            /// <summary>The lounge seats: the speaking glow, the empty seat's plus, fill and rim.</summary>
            public static class Socket
            {
                public const string Glow = "#F7C948";
                public const string GlowHighlight = "#FFF7E3";
                public const string Plus = "#FFF7E3";
                public const string Inner = "#33000000";
                public const string Border = "#99FFF7E3";
            }
        }

        public static class Formats
        {
            /// <summary>A whole currency amount with group separators.</summary>
            public const string EscudosValue = "N0";
        }
    }
}
