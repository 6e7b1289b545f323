/*
 * Wraps one string property, sha256Code, which starts null.
 */
namespace ExtensionInstallerLib
{
    public class HashRes
    {
        public string sha256Code { get; set; }
    }
}
