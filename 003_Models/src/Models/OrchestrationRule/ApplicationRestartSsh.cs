/*
 * Rule subclass for application auto-restart, created by the JSON converter for type 2; it adds no
 * fields and only fixes its name and description.
 */
using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Правило перезапуска приложения через SSH
/// </summary>
public class ApplicationRestartSsh : OrchestrationRule
{
    public ApplicationRestartSsh()
    {
        Description = "Выполнение команды перезапуска приложения на удаленном сервере через SSH подключение.";
    }

    public override string Name => "Самовосстановление приложения";
}
