/*
 * Validates Windows update metadata and returns the parsed version only when its installer URL
 * matches that version.
 */
using System;
using System.IO;
namespace Garririo.Windows {
sealed record UpdateManifest(string Version, string DownloadUrl, string Platform = "Windows") {
    public System.Version Validate(OriginPolicy policy) {
        // "1.2" parses with Build -1 and fails, so the version needs at least three parts.
        if(Platform != "Windows"
            || !System.Version.TryParse(Version, out var v)
            || v.Major < 0 || v.Build < 0
            || !policy.Trusted(DownloadUrl))
            throw new InvalidDataException("Invalid update metadata.");
        var url = new Uri(DownloadUrl);
        // Version 1.2.3 requires the path /downloads/Garririo-Windows-Setup-1.2.3.exe with an
        // empty query and fragment.
        if(url.AbsolutePath != $"/downloads/Garririo-Windows-Setup-{v}.exe"
            || url.Query.Length != 0 || url.Fragment.Length != 0)
            throw new InvalidDataException("Invalid installer location.");
        return v;
    }
}
}
