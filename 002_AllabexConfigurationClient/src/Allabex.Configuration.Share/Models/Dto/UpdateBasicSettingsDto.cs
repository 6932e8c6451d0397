/*
 * Request body whose Content replaces the basic settings text of Id.
 */
namespace Allabex.Configuration.Share.Models.Dto;

public class UpdateBasicSettingsDto
{
    public Guid Id { get; set; }

    public string Content { get; set; }
}
