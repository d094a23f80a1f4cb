using System.Net.Http;
using Microsoft.Maui.Controls;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The match's terms, shown once when it is dealt: the server's GROWTH record of this game's
/// cost and reward, so a deal says what is at stake.
/// </summary>
public sealed class TableStartNotice : ContentView
{
    private static string Notice => L.MatchStart_Notice;

    public TableStartNotice()
    {
        var label = GameStyle.Label(Notice, 14, GameStyle.Muted);
        Content = label;

        // The read happens when the screen arrives, not when the match is dealt. A read
        // that finishes after a later visit, or after the server or player changed, is dropped.
        var visit = 0L;
        async void Show(object? sender, EventArgs arguments)
        {
            var shown = ++visit;
            var online = OnlineServices.Current;
            var server = online.Server;
            var player = online.Player?.PlayerId;
            label.Text = Notice;
            if (server is null || player is null)
            {
                return;
            }
            try
            {
                using var growth = new GrowthClient(server, online.AccessTokenAsync);
                var capabilities = await growth.CapabilitiesAsync();
                if (visit != shown || online.Server != server || online.Player?.PlayerId != player)
                {
                    return;
                }
                label.Text = Notice + " " + GrowthTerms(capabilities);
            }
            catch
            {
                // Unchecked terms are not stated as checked.
            }
        }
        Loaded += Show;
        Unloaded += (_, _) => visit++;
    }

    private static string GrowthTerms(GrowthCapabilities terms)
    {
        if (terms.TableEntryGold > 0 && terms.MatchWinGold == 0 && terms.MatchLossGold == 0)
        {
            return L.MatchStart_EntryOnlyTerms(terms.TableEntryGold);
        }
        if (terms.EveryPlayerPays && terms.MatchLossGold > 0 && terms.TableEntryGold == 0)
        {
            return L.MatchStart_EveryoneTerms(terms.MatchLossGold);
        }
        if (terms.TableEntryGold == 0)
        {
            return L.MatchStart_FreeTerms(terms.MatchWinGold, terms.MatchLossGold);
        }
        return L.MatchStart_PaidTerms(terms.TableEntryGold, terms.MatchWinGold, terms.MatchLossGold);
    }
}
