/*
 * Describes orchestration rule types without running any of them: which types each application
 * type may use, which form fields a type needs, and whether a submitted rule carries the required
 * values. GetSchema lists six required fields for the cache-recovery type, and ValidateRequest
 * checks five of them for blank text. The port is not checked because it is an int that defaults
 * to 22. The three methods share no state, so they can be called in any order.
 */
using Allabex.AdministrationService.Orchestration.Models;
using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Factory;

/// <summary>
/// Реализация фабрики правил оркестрации
/// </summary>
public class OrchestrationRuleFactory : IOrchestrationRuleFactory
{
    /// <summary>
    /// Получить список доступных типов правил для указанного приложения
    /// </summary>
    public List<RuleType> GetAvailableRuleTypes(string applicationType)
    {
        // The list is built fresh on each call, so a caller may change it without affecting later
        // results.
        var availableRules = new List<RuleType>();

        // Exact, case-sensitive comparison: only the WBKS constant gets all three types, while
        // null, empty, the same letters in other casing or any other string falls to the else
        // branch.
        if (applicationType == ApplicationTypes.WBKS)
        {
            // The collection expression adds all three rule types in enum order.
            availableRules.AddRange([
                new RuleType()
                {
                    Text = "Кэш данных: автоматическое исправление",
                    Value = OrchestrationRuleType.SqlCacheAutoRecovery
                },
                new RuleType()
                {
                    Text = "Сессии: защитное отключение",
                    Value = OrchestrationRuleType.SessionProtectionShutdown
                },
                new RuleType()
                {
                    Text = "Приложение: авто-перезапуск",
                    Value = OrchestrationRuleType.ApplicationAutoRecovery
                }
            ]);
        }
        else { 
            // Every other application type, SBKS included, is offered only the application
            // auto-restart type.
            availableRules.Add(new RuleType()
            {
                Text = "Приложение: авто-перезапуск",
                Value = OrchestrationRuleType.ApplicationAutoRecovery
            });
        };

        return availableRules;
    }

    /// <summary>
    /// Валидация запроса правила
    /// </summary>
    public ValidationResult ValidateRequest(OrchestrationRuleType ruleType, OrchestrationRule request)
    {
        // Errors accumulate instead of stopping at the first, so a request missing both address
        // and password returns both messages.
        var errors = new List<string>();

        // Only the cache-recovery type has checks; the other two types and any undefined enum
        // value always return IsValid true with an empty list.
        switch (ruleType)
        {
            case OrchestrationRuleType.SqlCacheAutoRecovery:
                // If request is null or a different rule subclass, the cast yields null, the ?.
                // makes every field read null, and all five errors are added.
                var sqlRequest = request as SqlCacheRestart;
                
                // IsNullOrWhiteSpace rejects the string.Empty defaults and values like "   ", so a
                // freshly constructed SqlCacheRestart fails all five checks.
                if (string.IsNullOrWhiteSpace(sqlRequest?.Address))
                    errors.Add("Адрес сервера обязателен");
                if (string.IsNullOrWhiteSpace(sqlRequest?.Login))
                    errors.Add("Логин обязателен");
                if (string.IsNullOrWhiteSpace(sqlRequest?.Password))
                    errors.Add("Пароль обязателен");
                if (string.IsNullOrWhiteSpace(sqlRequest?.StopCommand))
                    errors.Add("Команда остановки обязательна");
                if (string.IsNullOrWhiteSpace(sqlRequest?.StartCommand))
                    errors.Add("Команда запуска обязательна");
                break;
        }

        // IsValid is derived only from the error count, so it is true exactly when Errors is
        // empty.
        return new ValidationResult
        {
            IsValid = errors.Count == 0,
            Errors = errors
        };
    }

    /// <summary>
    /// Получить схему входных параметров для типа правила
    /// </summary>
    public RuleSchema GetSchema(OrchestrationRuleType ruleType)
    {
        // Only the cache-recovery schema fills Fields; the other two leave Fields at its default,
        // and an enum value outside the three throws ArgumentOutOfRangeException. Field names are
        // camelCase, which Newtonsoft matches case-insensitively to the SqlCacheRestart properties
        // when the converter populates them.
        return ruleType switch
        {
            OrchestrationRuleType.SqlCacheAutoRecovery => new RuleSchema
            {
                Type = ruleType,
                Name = "Восстановление базы кэша PostgreSQL",
                Description = "Автоматический перезапуск кэш-базы с эскалацией до остановки приложения при неудаче.",
                Fields = 
                [
                    new FieldSchema { Name = "address", Type = FieldType.String, IsRequired = true, 
                        Label = "Адрес сервера", Placeholder = "127.0.0.1" },
                    new FieldSchema { Name = "port", Type = FieldType.Number, IsRequired = true, 
                        Label = "Порт SSH", DefaultValue = "22" },
                    new FieldSchema { Name = "login", Type = FieldType.String, IsRequired = true, 
                        Label = "Логин SSH", Placeholder = "admin" },
                    new FieldSchema { Name = "password", Type = FieldType.Password, IsRequired = true, 
                        Label = "Пароль SSH" },
                    new FieldSchema { Name = "stopCommand", Type = FieldType.String, IsRequired = true, 
                        Label = "Команда остановки", Placeholder = "sudo systemctl stop pgsqlks-15.13_5434.service" },
                    new FieldSchema { Name = "startCommand", Type = FieldType.String, IsRequired = true, 
                        Label = "Команда запуска", Placeholder = "sudo systemctl start pgsqlks-15.13_5434.service" }
                ]
            },
            OrchestrationRuleType.SessionProtectionShutdown => new RuleSchema
            {
                Type = ruleType,
                Name = "Защита от сбоев сессий",
                Description = "Экстренная остановка приложения при проблемах с хранилищем сессий.",
            },
            OrchestrationRuleType.ApplicationAutoRecovery => new RuleSchema
            {
                Type = ruleType,
                Name = "Самовосстановление приложения",
                Description = "Автоматический перезапуск приложения при потере отклика." ,
            },
            _ => throw new ArgumentOutOfRangeException(nameof(ruleType), ruleType, null)
        };
    }
}
