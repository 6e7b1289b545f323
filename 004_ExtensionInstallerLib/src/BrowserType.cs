namespace ExtensionInstallerLib
{
    public enum BrowserType : ushort
    {
        CHROME = 1
    };
}
