/*
 * Tree node that also carries a configuration type and version.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class ConfigurationFileDto : TreeNodeDto
{
    public string Type { get; set; }

    public string Version { get; set; }
}
