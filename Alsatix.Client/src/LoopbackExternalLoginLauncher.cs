/*
 * Runs a browser sign-in by listening on an OS-chosen loopback port and passing a callback URL
 * that carries the state to the caller's begin function. It opens the returned address in the
 * browser and answers each incoming connection with a short localized plain-text page. It returns
 * the query of the first valid callback, and the finally block stops the listener on every exit.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>Ephemeral loopback callback; query cannot start reads/runtime code or persist setup.</summary>
public sealed class LoopbackExternalLoginLauncher : IExternalLoginLauncher {
    private readonly Func<Uri, Task> _openBrowser;
    public LoopbackExternalLoginLauncher(Func<Uri, Task> openBrowser) => _openBrowser = openBrowser;
    public async Task<IReadOnlyDictionary<string, string>> LaunchAsync(Func<string, Task<string>> begin, string state, CancellationToken ct) {
        if (!ExternalLoginProtocol.IsSecret(state)) throw new ArgumentException("Login state is invalid.", nameof(state));
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The whole wait is capped at five minutes; once this or the caller's token fires, the
        // cancellation escapes the loop instead of being swallowed below.
        timeout.CancelAfter(TimeSpan.FromMinutes(5));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Server.ExclusiveAddressUse = true;
        listener.Start();
        try {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string callback = $"http://127.0.0.1:{port}/alsatix/oauth/callback?state={state}";
            await _openBrowser(new Uri(await begin(callback)));
            while (true) {
                using TcpClient client = await listener.AcceptTcpClientAsync(timeout.Token);
                await using NetworkStream stream = client.GetStream();
                using var requestTimeout = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token);
                requestTimeout.CancelAfter(TimeSpan.FromSeconds(3));
                var bytes = new byte[8192]; int used = 0; var request = "";
                try {
                while (used < bytes.Length) {
                    int count = await stream.ReadAsync(bytes.AsMemory(used), requestTimeout.Token);
                    if (count == 0) break;
                    used += count; request = Encoding.ASCII.GetString(bytes, 0, used);
                    if (request.Contains("\r\n\r\n", StringComparison.Ordinal)) break;
                }
                string[] first = request.Split("\r\n")[0].Split(' ');
                // The request passes only if its headers are complete and it is a GET of the
                // callback path with this exact state followed by '&'. It also needs a Host line
                // naming exactly this loopback port.
                bool valid = request.Contains("\r\n\r\n", StringComparison.Ordinal) && first.Length == 3 && first[0] == "GET" && first[1].StartsWith("/alsatix/oauth/callback?state=" + state + "&", StringComparison.Ordinal) && request.Split("\r\n").Any(a => a.Equals("Host: 127.0.0.1:" + port, StringComparison.OrdinalIgnoreCase));
                var values = valid ? ParseQuery(new Uri("http://127.0.0.1:" + port + first[1]).Query) : null;
                // The parsed state must match again, plus either a well-formed code or an
                // access_denied error; a null map from ParseQuery makes this false.
                valid = values?.GetValueOrDefault("state") == state && (ExternalLoginProtocol.IsSecret(values.GetValueOrDefault("code")) || values.GetValueOrDefault("error") == "access_denied");
                byte[] body = Encoding.UTF8.GetBytes(valid ? L.Account_Browser_Return : L.Account_Browser_Invalid);
                byte[] header = Encoding.ASCII.GetBytes($"HTTP/1.1 {(valid ? "200 OK" : "400 Bad Request")}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {body.Length}\r\nCache-Control: no-store\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(header, requestTimeout.Token); await stream.WriteAsync(body, requestTimeout.Token);
                // A denied login is returned too, leaving the error value to the caller. Invalid
                // requests get a 400 and the loop waits for another connection, while
                // per-connection timeouts, I/O errors and malformed URIs caught below drop only
                // that connection.
                if (valid) return values!;
                } catch (OperationCanceledException) when (!timeout.IsCancellationRequested) { }
                catch (IOException) { }
                catch (UriFormatException) { }
            }
        } finally { listener.Stop(); }
    }
    /// <summary>
    /// Returns null when a pair lacks '=' or a key repeats after unescaping, as in "a=1&amp;%61=2";
    /// empty segments such as in "a=1&amp;&amp;b=2" are ignored.
    /// </summary>
    public static IReadOnlyDictionary<string, string>? ParseQuery(string query) {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
            string[] pieces = pair.Split('=', 2);
            if (pieces.Length != 2 || !values.TryAdd(Uri.UnescapeDataString(pieces[0]), Uri.UnescapeDataString(pieces[1]))) return null;
        }
        return values;
    }
}
