/*
 * Fetches a JSON manifest from the origin, validates it against the policy and, when its version
 * beats the assembly version, asks before opening the download URL with the shell. The checking
 * flag drops overlapping calls, disposed silences results after Dispose, and DialogOpen is true
 * while any of its message boxes is up. Failures stay silent unless the check was manual.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;

namespace Garririo.Windows;

/// <summary>Explicit, user-initiated update checks; no background installers or auto-downloads.</summary>
internal sealed class UpdateChecker : IDisposable
{
    private readonly OriginPolicy policy;
    private readonly HttpClient client;
    private bool checking;
    private bool disposed;
    public bool DialogOpen { get; private set; }

    public UpdateChecker(OriginPolicy policy)
    {
        this.policy = policy;
        // With redirects off, a redirect reply is not a success and fails the check; a reply
        // slower than 10 seconds or over 16 KB throws too.
        client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            { Timeout = TimeSpan.FromSeconds(10), MaxResponseContentBufferSize = 16_384 };
    }

    public async Task Check(bool manual)
    {
        if (checking || disposed) return;
        checking = true;
        try
        {
            var json = await client.GetStringAsync(new Uri(policy.Origin, "/downloads/windows-latest.json"));
            var manifest = JsonSerializer.Deserialize<UpdateManifest>(json) ?? throw new InvalidDataException("Missing update metadata.");
            var latest = manifest.Validate(policy);
            // A missing assembly version reads as 0.0.0.
            var current = typeof(UpdateChecker).Assembly.GetName().Version ?? new(0, 0, 0);
            // Dispose may have run during the awaits above; no dialog is shown after that.
            if (disposed) return;
            // ToString(3) prints only major.minor.build.
            if (latest <= current) { if (manual) Show($"Garririo {current.ToString(3)} is up to date."); return; }
            DialogOpen = true;
            try {
            if (MessageBox.Show(
                $"Garririo {latest} is available. Download the Windows installer?\n\nYour chat will keep running. When ready to install, choose Exit Garririo from the tray menu, then run the downloaded installer.",
                "Garririo update", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                Process.Start(new ProcessStartInfo(manifest.DownloadUrl) { UseShellExecute = true });
            } finally { DialogOpen = false; }
        }
        catch (Exception) when (!disposed)
        {
            if (manual) Show("Could not check for updates. Check your internet connection and try again. Garririo will continue running.");
        }
        catch (Exception) when (disposed) { }
        finally { checking = false; }
    }

    private void Show(string message)
    {
        DialogOpen = true;
        try { MessageBox.Show(message, "Garririo updates", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        finally { DialogOpen = false; }
    }

    public void Dispose()
    {
        disposed = true;
        client.Dispose();
    }
}
