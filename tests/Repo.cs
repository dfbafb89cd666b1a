using System.Runtime.CompilerServices;

namespace SmartDNS.Tests;

/// <summary>Folders of the repository, found from this file's own path at compile time.</summary>
internal static class Repo
{
    public static string Dir(string name, [CallerFilePath] string here = "")
        => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here)!, "..", name));
}
