/*
 * A migration's current version, target version and the target's master text.
 */
namespace Allabex.Configuration.Share.Models;

public class MigrationPreview
{
    public string FromVersion { get; set; }

    public string ToVersion { get; set; }

    public string MasterConfig { get; set; }
}
