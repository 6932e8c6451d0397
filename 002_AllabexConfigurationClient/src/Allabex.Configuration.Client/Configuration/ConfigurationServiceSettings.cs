/*
 * Settings for reaching the configuration service: its Url, a Timeout, user credentials and the
 * constant name in NAME.
 */
using Allabex.Configuration.Share.Models;

namespace Allabex.Configuration.Client.Configuration;

public class ConfigurationServiceSettings
{
    public const string NAME = "ConfigurationService";
    
    public string Url { get; set; }
    public int Timeout { get; set; }
    public UserCredentials UserCredentials { get; set; }
}
