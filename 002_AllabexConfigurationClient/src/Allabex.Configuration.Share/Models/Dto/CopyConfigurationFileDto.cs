namespace Allabex.Configuration.Share.Models.Dto;

/// <summary>
/// Copy request body; ParentId may be null, Name is free text.
/// </summary>
public class CopyConfigurationFileDto
{
    /// <summary>
    /// The configuration file to copy
    /// </summary>
    public Guid Id { get; set; }

    public Guid? ParentId { get; set; }

    public string Name { get; set; }
}
