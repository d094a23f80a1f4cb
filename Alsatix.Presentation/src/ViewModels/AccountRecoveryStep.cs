using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>The steps of the recovery of an account, after "I forgot my password" on the login screen.</summary>
public enum AccountRecoveryStep
{
    /// <summary>The player gives the email address of the account that they wish to recover.</summary>
    Email,
    /// <summary>The player enters the code sent to them by the server.</summary>
    Code,
    /// <summary>The player chooses the new password, then validates it by double entry.</summary>
    Password,
    /// <summary>The password has been changed.</summary>
    Complete
}
