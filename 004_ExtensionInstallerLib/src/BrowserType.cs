/*
 * Lists supported browsers as 16-bit codes, with Chrome as 1.
 */
namespace ExtensionInstallerLib
{
    public enum BrowserType : ushort
    {
        Chrome = 1
    };
}
