using System.Linq;

namespace Garririo.Windows;

/// <summary>
/// Accepts only Garririo's canonical HTTPS origin for in-app navigation.
/// Subdomains are deliberately untrusted in v1: origin inheritance is a common
/// desktop wrapper trap, and the hosted chat does not currently require it.
/// </summary>
internal sealed class OriginPolicy
{
    public Uri Origin { get; }
    public Uri Start => new(Origin, "/app");

    public OriginPolicy(string value)
    {
        // Only a bare scheme-and-host origin is accepted, so Start can resolve "/app" against it
        // and Trusted compares host and port alone.
        if (!SafeUri(value, out var uri) ||
            uri!.Scheme != Uri.UriSchemeHttps ||
            uri.Port != 443 ||
            uri.AbsolutePath != "/" ||
            uri.Query != "" ||
            uri.Fragment != "")
            throw new ArgumentException("Invalid Garririo HTTPS origin.");
        Origin = uri;
    }

    /// <summary>
    /// Host matches case-insensitively and port must equal the origin's, so a subdomain or another
    /// port never counts as in-app.
    /// </summary>
    public bool Trusted(string value) =>
        SafeUri(value, out var uri) &&
        uri!.Scheme == Uri.UriSchemeHttps &&
        uri.Host.Equals(Origin.Host, StringComparison.OrdinalIgnoreCase) &&
        uri.Port == Origin.Port;

    /// <summary>
    /// Links outside the origin may open externally only with https, mailto or tel schemes.
    /// </summary>
    public static bool External(string value) =>
        SafeUri(value, out var uri) &&
        (uri!.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto || uri.Scheme == "tel");

    private static bool SafeUri(string? value, out Uri? uri)
    {
        uri = null;
        // Control characters and backslashes are rejected before parsing, so a string that would
        // parse differently after normalisation is refused.
        if (string.IsNullOrWhiteSpace(value) || value.Any(c => char.IsControl(c) || c == '\\')) return false;
        // Any user-info part makes the address untrusted, even when the host matches; a mailto
        // address's mailbox is its user-info part, so there it is allowed.
        return Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.UserInfo.Length == 0 || uri.Scheme == Uri.UriSchemeMailto);
    }
}
