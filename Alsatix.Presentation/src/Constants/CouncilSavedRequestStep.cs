namespace Alsatix.Presentation.ViewModels;

/// <summary>How a saved council form whose request reply was lost is reopened.</summary>
public enum CouncilSavedRequestStep
{
    Check,
    Replace,
    Resend
}
