/*
 * Base tree node with an id, a name and a nullable parent id.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class TreeNodeDto
{
    public Guid Id { get; set; }

    public Guid? ParentId { get; set; }

    public string Name { get; set; }
}
