/*
 * Contract for a client of the configuration service, covering tree nodes, configuration
 * categories and files, basic settings, migration and template keys. GetAccessTokenAsync turns
 * user credentials into a token string. Every other member takes that token string as accessToken,
 * so callers fetch a token first and pass it along. All members except GetAccessTokenAsync and
 * GetNodeByIdAsync return a ResponseModel, either plain or generic. Every member accepts a
 * CancellationToken.
 */
using Allabex.Configuration.Share.Models;
using Allabex.Configuration.Share.Models.Dto;

namespace Allabex.Configuration.Client.Interfaces;

public interface IConfigurationApiClient
{
    Task<string> GetAccessTokenAsync(UserCredentials userCredentials, CancellationToken cancellationToken);
    Task<ResponseModel<List<TreeNodeDto>>> GetTreeNodesAsync(string accessToken, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike most members, this returns the node DTO directly rather than inside a ResponseModel.
    /// </summary>
    Task<TreeNodeDto> GetNodeByIdAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    
    Task<ResponseModel<ConfigurationCategoryDto>> CreateConfigurationCategory(ConfigurationCategoryDto nodeDto, string accessToken,
        CancellationToken cancellationToken);

    Task<ResponseModel<ConfigurationFileDto>> CreateConfigurationFile(ConfigurationFileDto nodeDto, string accessToken,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes a CopyConfigurationFileDto as input but returns a ConfigurationFileDto.
    /// </summary>
    Task<ResponseModel<ConfigurationFileDto>> CopyConfigurationFile(CopyConfigurationFileDto nodeDto, string accessToken,
        CancellationToken cancellationToken);

    Task<ResponseModel<BasicSettingsFileDto>> CreateBasicSettingsFile(BasicSettingsFileDto nodeDto, string accessToken,
        CancellationToken cancellationToken);
    
    
    /// <summary>
    /// Returns the non-generic ResponseModel, which carries no payload, as do the template key and
    /// template value removals.
    /// </summary>
    Task<ResponseModel> DeleteNodeByIdAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<string>> GetUserConfigAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<string>> GetMasterConfigAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<List<ConfigurationTypeDto>>> GetAvailableConfigurationTypesAsync(string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<bool>> UpdateUserConfigAsync(UpdateUserConfigDto dto, string accessToken, CancellationToken cancellationToken);
    /// <summary>
    /// Filters configuration files by a type string and a version string, both passed as plain
    /// text.
    /// </summary>
    Task<ResponseModel<List<ConfigurationFileDto>>> GetConfigurationFilesAsync(string type, string version, string accessToken, CancellationToken cancellationToken);
    /// <summary>
    /// Returns a MigrationPreview for the node id. MigrateConfigurationAsync, which takes a
    /// MigrateConfigurationFileDto, runs the migration itself.
    /// </summary>
    Task<ResponseModel<MigrationPreview>> GetMigrationPreviewAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<bool>> MigrateConfigurationAsync(MigrateConfigurationFileDto dto, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<List<TemplateKeyDto>>> GetTemplateKeysAsync(string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<List<TemplateKeyDto>>> GetAvailableTemplateKeysAsync(string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<TemplateKeyDto>> CreateTemplateKeyAsync(TemplateKeyDto dto, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel> DeleteTemplateKeyAsync(string keyName, string accessToken, CancellationToken cancellationToken);
    /// <summary>
    /// The template key is named by its string name, while the value is later removed by its Guid
    /// in RemoveTemplateValueAsync.
    /// </summary>
    Task<ResponseModel<TemplateValueDto>> AddTemplateValueAsync(string templateKeyName, TemplateValueDto dto, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel> RemoveTemplateValueAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<string>> GetBasicSettingsByIdAsync(Guid id, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<bool>> UpdateBasicSettingsAsync(UpdateBasicSettingsDto dto, string accessToken, CancellationToken cancellationToken);
    Task<ResponseModel<List<BasicSettingsFileDto>>> GetBasicSettingsFilesAsync(string accessToken, CancellationToken cancellationToken);
}
