using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab;

/// <summary>The domino table's binding paths into its view model, its fault-log id, felt colours and blank label.</summary>
internal static class LabResources
{
    public const string DominoTable_Position = "";
    public const string DominoTable_PositionInfo = nameof(DominoViewModel.RoundInfo);
    public const string DominoTable_PositionHand = nameof(DominoViewModel.HandInfo);
    public const string DominoTable_Retry = nameof(DominoViewModel.RetryText);
    public const string Button_IsEnabled = nameof(DominoViewModel.ShowRetry);
    public const string DominoTable_Left = nameof(DominoViewModel.LeftText);
    public const string DominoTable_Right = nameof(DominoViewModel.RightText);
    public const string DominoTable_StartText = nameof(DominoViewModel.EmptyBoardText);
    public const string DominoTable_ResultTitle = nameof(DominoViewModel.ResultTitle);
    public const string DominoTable_ResultNote = nameof(DominoViewModel.ResultNote);
    public const string DominoTable_Start_NextRound = nameof(DominoViewModel.ShowReady);
    public const string DominoTable_Result_View = nameof(DominoViewModel.ShowResult);
    public const string DominoTable_Ready = nameof(DominoViewModel.ReadyText);
    public const string App_NewGame = nameof(DominoViewModel.NewGameText);
    public const string DominoTable_Layout = nameof(DominoViewModel.IsCurrentSession);
    public const string App_Store_OpenFailed = "accessibility-lab.domino-store";
    public const string TableFeltLight = "#1C2B27";
    public const string TableFeltDark = "#10120F";
}
