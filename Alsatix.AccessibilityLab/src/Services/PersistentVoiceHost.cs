using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Window = Microsoft.Maui.Controls.Window;
#if WINDOWS
using Microsoft.Maui.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using AutomationProperties = Microsoft.UI.Xaml.Automation.AutomationProperties;
using Microsoft.UI.Xaml.Media;
using PlatformWindow = Microsoft.UI.Xaml.Window;
#endif

namespace Alsatix.AccessibilityLab.Services;

// Mantém a engine de voz viva enquanto o usuário navega dentro do app. A
// região 1x1 fica oculta para o leitor de tela e não recebe cliques.
internal sealed class PersistentVoiceHost(VoiceEngineWebView host, bool backgroundCall = false) : IDisposable
{
    private VoiceEngineWebView _host = host;
#if WINDOWS
    private Window? _window;
    private Action? _remove;
    private bool _applicationOwned;
#endif

    internal void Attach(Window page)
    {
#if WINDOWS
        if (ReferenceEquals(_window, page)) return;
        if (_window is not null) throw new InvalidOperationException("A sessão de voz já está presa a uma janela.");
        var context = page.Handler?.MauiContext ?? throw new InvalidOperationException("Janela ainda sem MauiContext.");
        var content = (page.Handler?.PlatformView as PlatformWindow)?.Content;
        var root = FindOverlayPanel(content as DependencyObject) ?? throw new InvalidOperationException("Janela ainda sem área de composição.");
        var native = _host.ToPlatform(context);
        native.Width = native.Height = 1;
        native.IsHitTestVisible = false;
        AutomationProperties.SetAccessibilityView(native, AccessibilityView.Raw);
        root.Children.Add(native);
        _remove = () => root.Children.Remove(native);
        _window = page;
        page.Destroying += OnWindowDestroying;
#endif
    }

#if WINDOWS
    private static Panel? FindOverlayPanel(DependencyObject? node)
    {
        if (node is Panel panel) return panel;
        if (node is null) return null;
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            if (FindOverlayPanel(VisualTreeHelper.GetChild(node, i)) is { } found) return found;
        }
        return null;
    }
#endif

    private void OnWindowDestroying(object? sender, EventArgs e)
    {
        Dispose();
    }

    public void Dispose()
    {
#if WINDOWS
        if (_applicationOwned)
        {
            _applicationOwned = false;
            _host.Handler?.DisconnectHandler();
            return;
        }
        if (_window is null) return;
        _window.Destroying -= OnWindowDestroying;
        _window = null;
        _remove?.Invoke();
        _remove = null;
        _host.Handler?.DisconnectHandler();
#endif
    }
}
