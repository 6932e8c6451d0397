namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Правило аварийного останова приложения для защиты от сбоев сессионного хранилища.
/// </summary>
public class SessionStorageRestart : OrchestrationRule
{
    /// <summary>
    /// Description has a protected init accessor in the base, so each subclass sets its fixed text
    /// in its constructor.
    /// </summary>
    public SessionStorageRestart()
    {
        Description = "Останавливает приложение для предотвращения нестабильной работы при недоступности хранилища сессий";
    }
    
    /// <summary>
    /// Computed on every read with no setter, so a request cannot change it.
    /// </summary>
    public override string Name => "Защита от сбоев сессий";
}
