/*
 * A configuration type name with the list of its version strings.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class ConfigurationTypeDto
{
    public string Type { get; set; }

    public List<string> Versions { get; set; }
}
