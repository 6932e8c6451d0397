/*
 * Category tree node; adds no fields to id, parent and name.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class ConfigurationCategoryDto : TreeNodeDto
{
}
