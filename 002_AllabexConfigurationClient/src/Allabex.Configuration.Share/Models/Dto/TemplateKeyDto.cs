/*
 * A named key holding a list of template values.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class TemplateKeyDto
{
    public string Name { get; set; }

    public List<TemplateValueDto> Values { get; set; }
}
