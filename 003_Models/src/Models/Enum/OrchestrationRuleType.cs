namespace Allabex.AdministrationService.Orchestration.Models.Enum;

/// <summary>
/// JSON carries these as integers by declaration order, so reordering or inserting members changes
/// what stored rules mean.
/// </summary>
public enum OrchestrationRuleType
{
    /// <summary>
    /// Кэш данных: автоматическое исправление
    /// </summary>
    SqlCacheAutoRecovery,
    /// <summary>
    /// Сессии: защитное отключение
    /// </summary>
    SessionProtectionShutdown,
    /// <summary>
    /// Самовосстановление приложения
    /// </summary>
    ApplicationAutoRecovery
}
