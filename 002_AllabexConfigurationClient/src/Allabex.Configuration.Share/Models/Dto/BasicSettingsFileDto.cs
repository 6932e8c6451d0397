/*
 * Settings-file tree node adding no fields to id, parent and name.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class BasicSettingsFileDto : TreeNodeDto
{
}
