/*
 * Request body naming a configuration file and the version to migrate it to.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class MigrateConfigurationFileDto
{
    public Guid Id { get; set; }

    public string Version { get; set; }
}
