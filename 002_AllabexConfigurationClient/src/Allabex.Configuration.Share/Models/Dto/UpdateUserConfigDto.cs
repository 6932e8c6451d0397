/*
 * Target node id with the new user config content as text.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class UpdateUserConfigDto
{
    public Guid Id { get; set; }

    public string Content { get; set; }
}
