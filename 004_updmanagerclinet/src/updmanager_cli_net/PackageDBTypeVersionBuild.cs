/*
 * Holds three string properties, complex, version and build, which start null and have no logic.
 */
namespace updmanager_cli_net
{
    public class PackageDBTypeVersionBuild
    {
        public string complex { get; set; }

        public string version { get; set; }

        public string build { get; set; }

        public PackageDBTypeVersionBuild()
        { }
    }
}
