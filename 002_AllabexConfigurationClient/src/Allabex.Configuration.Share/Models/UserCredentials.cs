/*
 * Login and password posted to the token route for an access token.
 */
namespace Allabex.Configuration.Share.Models;

public class UserCredentials
{
    public string Login { get; set; }

    public string Password { get; set; }
}
