using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Translates stable time-control keys into the localized labels shown in the
/// UI. An unfamiliar key still produces a localized label rather than leaking
/// its internal spelling.
/// </summary>
public static class LocalizedTimeControls
{
	public static string Label(string code) => code switch
	{
		Alsatix.Contracts.GameTimeControls.Move30 => L.TimeControl_Move30,
		Alsatix.Contracts.GameTimeControls.Move60 => L.TimeControl_Move60,
		Alsatix.Contracts.GameTimeControls.Move90 => L.TimeControl_Move90,
		Alsatix.Contracts.GameTimeControls.Chess5 => L.TimeControl_Chess5,
		Alsatix.Contracts.GameTimeControls.Chess10 => L.TimeControl_Chess10,
		Alsatix.Contracts.GameTimeControls.Chess15Increment => L.TimeControl_Chess15Increment,
		_ => L.TimeControl_None
	};
}
