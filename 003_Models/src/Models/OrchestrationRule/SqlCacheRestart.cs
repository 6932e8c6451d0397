using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Запрос управления кэшом базы данных
/// </summary>
public class SqlCacheRestart : OrchestrationRule
{
    //адрес сервера
    public string Address { get; set; } = string.Empty;
    //порт подключения к SSH-серверу
    public int Port { get; set; } = 22;
    // Логин SSH
    public string Login { get; set; } = string.Empty;
    // Пароль SSH
    public string Password { get; set; } = string.Empty;
    // Команда для остановки DBMS
    public string StopCommand { get; set; } = string.Empty;
    // Команда для запуска DBMS 
    public string StartCommand { get; set; } = string.Empty;
    
    /// <summary>
    /// Unlike the other rule types, the name is stored per instance rather than computed, but it is
    /// still read-only.
    /// </summary>
    public override string Name { get; } = "Восстановление кэша PostgreSQL";
    
    /// <summary>
    /// Empty-string defaults mean an omitted JSON property is never null, and ValidateRequest's
    /// whitespace checks still report it as missing.
    /// </summary>
    public SqlCacheRestart()
    {
        Description =
            "Осуществляет мониторинг работоспособности базы данных SqlCache. При обнаружении деградации " +
            "производительности или полной недоступности автоматически выполняет перезапуск службы базы данных. В случае " +
            "неудачного перезапуска производит остановку зависимого приложения для предотвращения каскадных сбоев в системе.";
    }
}
