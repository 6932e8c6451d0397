/*
 * One value of a template key; its Id is given when added.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class TemplateValueDto
{
    public Guid Id { get; set; }

    public string Value { get; set; }
}
