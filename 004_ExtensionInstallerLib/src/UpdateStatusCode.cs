namespace ExtensionInstallerLib
{
    /// <summary>
    /// Backed by uint; the default 0 is IsLatest.
    /// </summary>
    public enum UpdateStatusCode : uint
    {   
        // already latest version
        IsLatest = 0,
        // not install yet
        isUnInstall = 1,
        // find newer version
        FindNewVersion = 2
    };
}
