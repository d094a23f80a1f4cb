using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Investigation
{
    /// <summary>
    /// Investigation bot level system.
    /// </summary>
    public enum InvestigationBotLevel
    {
        /// <summary>
        /// Easy level, low accuracy, makes many mistakes
        /// </summary>
        Novice = 0,       // Low accuracy, makes many mistakes
        /// <summary>
        /// Normal level, moderate accuracy, makes some mistakes
        /// </summary>
        Detective = 1,    // Moderate accuracy, makes some mistakes
        /// <summary>
        /// Hard level, high accuracy, makes few mistakes
        /// </summary>
        Chief = 2         // High accuracy, rarely makes mistakes
    }
}
