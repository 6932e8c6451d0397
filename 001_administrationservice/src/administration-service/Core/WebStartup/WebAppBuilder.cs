/*
 * Adds authentication before authorization middleware, so authorization sees the resolved user,
 * and then maps the controller endpoints.
 */
namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Конвейер запросов: аутентификация, авторизация, контроллеры
/// </summary>
public class WebAppBuilder
{
    private readonly WebApplication _app;

    public WebAppBuilder(WebApplication app, IConfiguration configuration)
    {
        _app = app;
    }

    public void Init()
    {
        _app.UseAuthentication();
        _app.UseAuthorization();
        _app.MapControllers();
    }
}
