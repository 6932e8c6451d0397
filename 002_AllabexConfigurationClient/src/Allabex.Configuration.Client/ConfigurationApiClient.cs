/*
 * A typed HTTP client for a configuration service: each public method turns one service operation
 * into a single call to the inherited ExecuteGetRequestAsync, ExecutePostRequestAsync,
 * ExecutePatchRequestAsync or ExecuteDeleteRequestAsync helper. Every call passes the same
 * sequence of arguments: a relative route, optional query-string pairs, an authentication object,
 * a request body for POST, PATCH and DELETE, and the caller's cancellation token.
 * GetAccessTokenAsync is the one method sent without authentication, and it returns a token as a
 * string. Every other method takes that string as accessToken and wraps it in a new
 * BearerAuthentication for its own request. The class keeps no state between calls.
 */
using Allabex.Configuration.Client.HttpApiClient;
using Allabex.Configuration.Client.Interfaces;
using Allabex.Configuration.Share.Authentications;
using Allabex.Configuration.Share.Models;
using Allabex.Configuration.Share.Models.Dto;
using Newtonsoft.Json;
using System.Threading;

namespace Allabex.Configuration.Client;

/// <summary>
/// Declares no fields, so everything a request needs arrives through its method arguments or
/// through the base class built from the injected HttpClient.
/// </summary>
public class ConfigurationApiClient : BaseApiClient<ResponseModel>,IConfigurationApiClient
{
    /// <summary>
    /// The HttpClient goes to the base class unchanged, so any settings it carries are chosen by
    /// whoever constructs this client.
    /// </summary>
    public ConfigurationApiClient(HttpClient httpClient) : base(httpClient)
    {
    }

    #region Account

    public async Task<string> GetAccessTokenAsync(UserCredentials userCredentials, CancellationToken cancellationToken)
    {
        // The credentials travel as the POST body with no query and no authentication. The raw
        // result is typed as a string rather than a ResponseModel wrapper, so a caller can pass it
        // straight on as accessToken to the other methods.
        return await ExecutePostRequestAsync<string, UserCredentials>("api/Account/Token",
                  null, null, userCredentials, cancellationToken);
    }


    #endregion


    #region BasicSettingsController

    public async Task<ResponseModel<BasicSettingsFileDto>> CreateBasicSettingsFile(BasicSettingsFileDto nodeDto,
                                                      string accessToken, CancellationToken cancellationToken)
    {
        // The whole DTO is the request body, and the service's answer is deserialized as a
        // ResponseModel carrying a BasicSettingsFileDto.
        return await ExecutePostRequestAsync<ResponseModel<BasicSettingsFileDto>, BasicSettingsFileDto>("api/BasicSettings/CreateBasicSettingsFile",
               null, new BearerAuthentication(accessToken), nodeDto, cancellationToken);
    }

    public async Task<ResponseModel<string>> GetBasicSettingsByIdAsync(Guid id, string accessToken,
                                                      CancellationToken cancellationToken)
    {
        // The Guid goes into the query under the key "id". The settings come back as a string
        // inside the ResponseModel, not as a typed DTO.
        return await ExecuteGetRequestAsync<ResponseModel<string>>("api/BasicSettings/GetBasicSettingsFile",
                        new QueryStringParameters { { "id", id } }, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<bool>> UpdateBasicSettingsAsync(UpdateBasicSettingsDto dto, string accessToken,
        CancellationToken cancellationToken)
    {
        // This uses PATCH, not POST, with the update DTO as the body. The ResponseModel<bool>
        // reply carries the service's success flag.
        return await ExecutePatchRequestAsync<ResponseModel<bool>, UpdateBasicSettingsDto>("api/BasicSettings/UpdateBasicSettingsFile", null
            , new BearerAuthentication(accessToken), dto, cancellationToken);
    }

    public async Task<ResponseModel<List<BasicSettingsFileDto>>> GetBasicSettingsFilesAsync(string accessToken, CancellationToken cancellationToken)
    {
        // A parameterless GET, so the token and the cancellation token are the only inputs.
        return await ExecuteGetRequestAsync<ResponseModel<List<BasicSettingsFileDto>>>("api/BasicSettings/GetBasicSettingsFiles",
                                                                null, new BearerAuthentication(accessToken), cancellationToken);
    }
    #endregion

    #region ConfigurationController

    public async Task<ResponseModel<ConfigurationCategoryDto>> CreateConfigurationCategory(ConfigurationCategoryDto nodeDto,
                                                      string accessToken, CancellationToken cancellationToken)
    {
        // This follows the same POST pattern as CreateBasicSettingsFile, with the category DTO as
        // the body.
        return await ExecutePostRequestAsync<ResponseModel<ConfigurationCategoryDto>, ConfigurationCategoryDto>("api/Configuration/CreateConfigurationCategory",
               null, new BearerAuthentication(accessToken), nodeDto, cancellationToken);
    }

    public async Task<ResponseModel<ConfigurationFileDto>> CopyConfigurationFile(CopyConfigurationFileDto nodeDto,
                                                  string accessToken, CancellationToken cancellationToken)
    {
        // The request body is a CopyConfigurationFileDto, but the reply is typed as the resulting
        // ConfigurationFileDto.
        return await ExecutePostRequestAsync<ResponseModel<ConfigurationFileDto>, CopyConfigurationFileDto>("api/Configuration/CopyConfigurationFile",
               null, new BearerAuthentication(accessToken), nodeDto, cancellationToken);
    }

    public async Task<ResponseModel<ConfigurationFileDto>> CreateConfigurationFile(ConfigurationFileDto nodeDto,
                                                      string accessToken, CancellationToken cancellationToken)
    {
        // The file DTO is both the body sent and the type expected back.
        return await ExecutePostRequestAsync<ResponseModel<ConfigurationFileDto>, ConfigurationFileDto>("api/Configuration/CreateConfigurationFile",
               null, new BearerAuthentication(accessToken), nodeDto, cancellationToken);
    }

    public async Task<ResponseModel<string>> GetUserConfigAsync(Guid id, string accessToken,
                                                      CancellationToken cancellationToken)
    {
        // This matches GetMasterConfigAsync except for the route. Both send the Guid as query key
        // "id" and return the configuration as a string.
        return await ExecuteGetRequestAsync<ResponseModel<string>>("api/Configuration/GetUserConfig",
                        new QueryStringParameters { { "id", id } }, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<string>> GetMasterConfigAsync(Guid id, string accessToken,
                                                       CancellationToken cancellationToken)
    {
        // Only the route differs from GetUserConfigAsync, so the two cannot be told apart by
        // signature alone.
        return await ExecuteGetRequestAsync<ResponseModel<string>>("api/Configuration/GetMasterConfig",
                        new QueryStringParameters { { "id", id } }, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<List<ConfigurationTypeDto>>> GetAvailableConfigurationTypesAsync(string accessToken,
                                                 CancellationToken cancellationToken)
    {
        // A parameterless GET returning the list of configuration types wrapped in ResponseModel.
        return await ExecuteGetRequestAsync<ResponseModel<List<ConfigurationTypeDto>>>("api/Configuration/GetAvailableConfigurationTypes",
                                                                 null, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<bool>> UpdateUserConfigAsync(UpdateUserConfigDto dto, string accessToken,
        CancellationToken cancellationToken)
    {
        // This is a PATCH with the DTO as the body and a bool result, the same shape as
        // UpdateBasicSettingsAsync.
        return await ExecutePatchRequestAsync<ResponseModel<bool>, UpdateUserConfigDto>("api/Configuration/UpdateUserConfig", null
            , new BearerAuthentication(accessToken), dto, cancellationToken);
    }

    public async Task<ResponseModel<List<ConfigurationFileDto>>> GetConfigurationFilesAsync(string type,
                                           string version, string accessToken, CancellationToken cancellationToken)

    {
        // Both strings are sent as separate query pairs, "type" and "version", in that order.
        // Whatever values the caller passes are handed to the base helper as they are.
        return await ExecuteGetRequestAsync<ResponseModel<List<ConfigurationFileDto>>>("api/Configuration/GetConfigurationFiles",
                                        new QueryStringParameters { { "type", type }, { "version", version } },
                                                          new BearerAuthentication(accessToken), cancellationToken);
    }

    #endregion

    #region MigrationController

    public async Task<ResponseModel<MigrationPreview>> GetMigrationPreviewAsync(Guid id, string accessToken,
                                                      CancellationToken cancellationToken)
    {
        // A GET with the Guid as query key "id". The reply is a MigrationPreview.
        return await ExecuteGetRequestAsync<ResponseModel<MigrationPreview>>("api/Migration/GetMigrationPreview",
                        new QueryStringParameters { { "id", id } }, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<bool>> MigrateConfigurationAsync(MigrateConfigurationFileDto dto, string accessToken,
                                                                        CancellationToken cancellationToken)
    {
        // The migration request goes as a POST body, and only a bool comes back in the
        // ResponseModel.
        return await ExecutePostRequestAsync<ResponseModel<bool>, MigrateConfigurationFileDto>("api/Migration/MigrateConfiguration",
                                            null, new BearerAuthentication(accessToken), dto, cancellationToken);
    }

    #endregion

    #region TemplateController

    public async Task<ResponseModel<List<TemplateKeyDto>>> GetTemplateKeysAsync(string accessToken,
                                                 CancellationToken cancellationToken)
    {
        // This differs from GetAvailableTemplateKeysAsync only in its route. Both return lists of
        // TemplateKeyDto.
        return await ExecuteGetRequestAsync<ResponseModel<List<TemplateKeyDto>>>("api/Template/GetTemplateKeys",
                                                             null, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<List<TemplateKeyDto>>> GetAvailableTemplateKeysAsync(string accessToken,
                                                 CancellationToken cancellationToken)
    {
        // A parameterless GET. Its reply has the same type as GetTemplateKeysAsync, so callers
        // rely on the route to tell the two results apart.
        return await ExecuteGetRequestAsync<ResponseModel<List<TemplateKeyDto>>>("api/Template/GetAvailableTemplateKeys",
                                                               null, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel<TemplateKeyDto>> CreateTemplateKeyAsync(TemplateKeyDto dto, string accessToken,
                                                                        CancellationToken cancellationToken)
    {
        // The new key is sent as the body and echoed back as a TemplateKeyDto.
        return await ExecutePostRequestAsync<ResponseModel<TemplateKeyDto>, TemplateKeyDto>("api/Template/CreateTemplateKey",
                                                                 null, new BearerAuthentication(accessToken), dto, cancellationToken);
    }

    public async Task<ResponseModel> DeleteTemplateKeyAsync(string keyName, string accessToken,
                                                                        CancellationToken cancellationToken)
    {
        // The key is addressed by name through query key "keyName". The body type argument is
        // object and the body is null, and the reply is the non-generic ResponseModel.
        return await ExecuteDeleteRequestAsync<ResponseModel,object>("api/Template/DeleteTemplateKey",
                   new QueryStringParameters {{ "keyName", keyName } }, new BearerAuthentication(accessToken), null, cancellationToken);
    }

    public async Task<ResponseModel<TemplateValueDto>> AddTemplateValueAsync(string templateKeyName,TemplateValueDto dto,
                                                    string accessToken, CancellationToken cancellationToken)
    {
        // The route gets the parent key's name from the query key "keyName", while the value
        // itself travels in the body. Both are needed for one call.
        return await ExecutePostRequestAsync<ResponseModel<TemplateValueDto>, TemplateValueDto>("api/Template/AddTemplateValue",
          new QueryStringParameters { { "keyName", templateKeyName} } , new BearerAuthentication(accessToken), dto, cancellationToken);
    }

    public async Task<ResponseModel> RemoveTemplateValueAsync(Guid id, string accessToken, CancellationToken cancellationToken)
    {
        // Unlike DeleteTemplateKeyAsync, a template value is addressed by Guid under the query key
        // "id". The body is null, as in the other deletes.
        return await ExecuteDeleteRequestAsync<ResponseModel, object>("api/Template/RemoveTemplateValue",
                              new QueryStringParameters {{ "id", id } }, new BearerAuthentication(accessToken), null, cancellationToken);
    }
    #endregion

    #region TreeController

    public async Task<ResponseModel<List<TreeNodeDto>>> GetTreeNodesAsync(string accessToken, CancellationToken cancellationToken)
    {
        // A parameterless GET returning every tree node as a list wrapped in ResponseModel.
        return await ExecuteGetRequestAsync<ResponseModel<List<TreeNodeDto>>>("api/Tree/GetTreeNodes",
                                                                           null, new BearerAuthentication(accessToken), cancellationToken);
    }


    public async Task<TreeNodeDto> GetNodeByIdAsync(Guid id, string accessToken, CancellationToken cancellationToken)
    {
        // The result is a bare TreeNodeDto with no ResponseModel wrapper, so no status wrapper
        // comes back with it, unlike the rest of this class.
        return await ExecuteGetRequestAsync<TreeNodeDto>("api/Tree/GetNodeById",
                              new QueryStringParameters { { "id", id } }, new BearerAuthentication(accessToken), cancellationToken);
    }

    public async Task<ResponseModel> DeleteNodeByIdAsync(Guid id, string accessToken, CancellationToken cancellationToken)
    {
        // The method is named DeleteNodeByIdAsync but the route is "api/Tree/DeleteNode". The node
        // is addressed by the Guid under the query key "id", with a null body.
        return await ExecuteDeleteRequestAsync<ResponseModel, object>("api/Tree/DeleteNode",
                              new QueryStringParameters { { "id", id } }, new BearerAuthentication(accessToken), null, cancellationToken);
    }


    #endregion

}
