/*
 * Checks the rules in OriginPolicy, PanelGeometry, UpdateManifest and StartupPreference against
 * fixed inputs and worked numbers. The startup test writes to and then deletes a real value under
 * the current user's Run key.
 */
using Xunit;

namespace Garririo.Windows.Tests;

public sealed class RuleTests
{
    private static readonly OriginPolicy Policy = new("https://localhost");

    /// <summary>
    /// Each origin differs from a bare https host by one part: scheme, port, path, query, fragment,
    /// user info or a backslash.
    /// </summary>
    [Theory]
    [InlineData("http://localhost")]
    [InlineData("https://localhost:8443")]
    [InlineData("https://localhost/app")]
    [InlineData("https://localhost/?q=1")]
    [InlineData("https://localhost/#f")]
    [InlineData("https://user@localhost")]
    [InlineData("https://local\\host")]
    public void OriginPolicyRefusesAnythingButABareHttpsOrigin(string origin) =>
        Assert.Throws<ArgumentException>(() => new OriginPolicy(origin));

    [Fact]
    public void TrustedIsTheOriginsHostAndPortOverHttpsAlone()
    {
        // The host is compared without regard to case, and any path or query is accepted. A
        // subdomain, another port, http, user info or a tab character fails.
        Assert.True(Policy.Trusted("https://LOCALHOST/app?x=1"));
        Assert.False(Policy.Trusted("https://chat.localhost/app"));
        Assert.False(Policy.Trusted("https://localhost:8443/app"));
        Assert.False(Policy.Trusted("http://localhost/app"));
        Assert.False(Policy.Trusted("https://me@localhost/app"));
        Assert.False(Policy.Trusted("https://localhost/a\tb"));
    }

    [Fact]
    public void ExternalAllowsHttpsMailtoAndTelOnly()
    {
        Assert.True(OriginPolicy.External("mailto:a@example.com"));
        Assert.True(OriginPolicy.External("tel:+15550100"));
        // Plain http is refused, so such links are neither kept in the panel nor opened outside.
        Assert.False(OriginPolicy.External("http://example.com"));
        Assert.False(OriginPolicy.External("javascript:alert(1)"));
    }

    [Fact]
    public void PanelWidthIsCappedFlooredAndProgressClamped()
    {
        // Here the width is held at 420 on a 1000-wide area. Progress 0.5 puts the left edge at
        // 1000 − 420 × 0.5 = 790. Progress −1 clamps to 0, giving 1000, and 2 clamps to 1, giving
        // 580.
        Assert.Equal(new Rectangle(790, 0, 420, 800), PanelGeometry.Panel(new(0, 0, 1000, 800), 1, 0.5));
        Assert.Equal(new Rectangle(1000, 0, 420, 800), PanelGeometry.Panel(new(0, 0, 1000, 800), 1, -1));
        Assert.Equal(new Rectangle(580, 0, 420, 800), PanelGeometry.Panel(new(0, 0, 1000, 800), 1, 2));
        // A 300-wide area gives 264, below the cap. A 100-wide area still gets 160, wider than the
        // area itself.
        Assert.Equal(264, PanelGeometry.Panel(new(0, 0, 300, 800), 1, 1).Width);
        Assert.Equal(160, PanelGeometry.Panel(new(0, 0, 100, 800), 1, 1).Width);
    }

    [Fact]
    public void TabIsCentredLeftOfThePanelAndNoTallerThanTheWorkArea()
    {
        // The 34-wide tab ends at the panel's left edge, 580, so x is 546. It is centred
        // vertically: 10 + (800 − 100) / 2 = 360. In a 60-tall area it shrinks to 60.
        Assert.Equal(new Rectangle(546, 360, 34, 100), PanelGeometry.Tab(new(0, 10, 1000, 800), 1, 580));
        Assert.Equal(new Rectangle(546, 10, 34, 60), PanelGeometry.Tab(new(0, 10, 1000, 60), 1, 580));
    }

    [Fact]
    public void StartWithWindowsWritesTheCollapsedRunValueThenRemovesIt()
    {
        StartupPreference.Enabled = true;
        using (var run = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            Assert.Equal($"\"{Application.ExecutablePath}\" --collapsed", run!.GetValue("GarririoDesktop"));
        StartupPreference.Enabled = false;
        Assert.False(StartupPreference.Enabled);
    }

    [Fact]
    public void ManifestNeedsAThreePartWindowsVersionAndItsInstallerOnTheOrigin()
    {
        const string setup = "https://localhost/downloads/Garririo-Windows-Setup-";
        // Validate returns the parsed version. It rejects a two-part version, a leading zero, a
        // platform other than the default, an installer off the origin, and a query on the
        // installer address.
        Assert.Equal(new Version(1, 2, 3), new UpdateManifest("1.2.3", setup + "1.2.3.exe").Validate(Policy));
        Assert.Throws<InvalidDataException>(() => new UpdateManifest("1.2", setup + "1.2.exe").Validate(Policy));
        Assert.Throws<InvalidDataException>(() => new UpdateManifest("1.2.3", setup + "1.2.3.exe", "macOS").Validate(Policy));
        Assert.Throws<InvalidDataException>(() => new UpdateManifest("1.2.3", "https://example.com/downloads/Garririo-Windows-Setup-1.2.3.exe").Validate(Policy));
        Assert.Throws<InvalidDataException>(() => new UpdateManifest("01.2.3", setup + "01.2.3.exe").Validate(Policy));
        Assert.Throws<InvalidDataException>(() => new UpdateManifest("1.2.3", setup + "1.2.3.exe?x=1").Validate(Policy));
    }
}
