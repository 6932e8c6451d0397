/*
 * Tests the orchestration library. OrchestrationRuleFactory is checked for the rule types allowed
 * per application type, request validation and per-type field schemas, and rule JSON is read into
 * the class chosen by its numeric type. OrchestrationServiceFactory is checked for handing each
 * rule type to the orchestrator given for it. Recorder plays the part of an orchestrator: it keeps
 * the rule it receives and reports success with the rule's name as the message.
 */
using Allabex.AdministrationService.Orchestration;
using Allabex.AdministrationService.Orchestration.Factory;
using Allabex.AdministrationService.Orchestration.Interfaces;
using Allabex.AdministrationService.Orchestration.Models;
using Allabex.AdministrationService.Orchestration.Models.Enum;
using Newtonsoft.Json;
using Xunit;

namespace Allabex.Tests;

public class OrchestrationTests
{
    /// <summary>Stands for a caller's orchestrator: records the rule it was given.</summary>
    class Recorder<T> : IServiceOrchestrator<T> where T : OrchestrationRule
    {
        /// <summary>
        /// Null until ExecuteAsync runs; then it holds the same instance that was passed in, with
        /// no copy.
        /// </summary>
        public T? Rule;

        public Task<OperationResult> ExecuteAsync(T options, CancellationToken cancellationToken = default)
        {
            Rule = options;
            return Task.FromResult(new OperationResult { Success = true, Message = options.Name });
        }
    }

    readonly OrchestrationRuleFactory _rules = new();

    [Fact]
    public void Rule_types_depend_on_the_application_type()
    {
        // The order matters because Assert.Equal compares sequences: WBKS gets three types, and
        // SBKS gets application recovery only.
        Assert.Equal([OrchestrationRuleType.SqlCacheAutoRecovery, OrchestrationRuleType.SessionProtectionShutdown,
                OrchestrationRuleType.ApplicationAutoRecovery],
            _rules.GetAvailableRuleTypes(ApplicationTypes.WBKS).Select(t => t.Value));
        Assert.Equal([OrchestrationRuleType.ApplicationAutoRecovery],
            _rules.GetAvailableRuleTypes(ApplicationTypes.SBKS).Select(t => t.Value));
    }

    [Fact]
    public void ValidateRequest_wants_the_sql_cache_fields()
    {
        // Every required SQL cache field is set; Port keeps its default.
        var full = new SqlCacheRestart { Address = "127.0.0.1", Login = "admin", Password = "p", StopCommand = "stop", StartCommand = "start" };
        var ok = _rules.ValidateRequest(OrchestrationRuleType.SqlCacheAutoRecovery, full);
        Assert.True(ok.IsValid);
        Assert.Empty(ok.Errors);

        var empty = _rules.ValidateRequest(OrchestrationRuleType.SqlCacheAutoRecovery, new SqlCacheRestart { Login = "admin" });
        Assert.False(empty.IsValid);
        // With only Login set, four messages come back, in field order, and are compared word for
        // word.
        Assert.Equal(["Адрес сервера обязателен", "Пароль обязателен", "Команда остановки обязательна", "Команда запуска обязательна"], empty.Errors);

        // A rule of a different class checked as SqlCacheAutoRecovery gives five errors.
        Assert.Equal(5, _rules.ValidateRequest(OrchestrationRuleType.SqlCacheAutoRecovery, new SessionStorageRestart()).Errors.Count);
        // An empty application restart rule passes, because this type requires no fields.
        Assert.True(_rules.ValidateRequest(OrchestrationRuleType.ApplicationAutoRecovery, new ApplicationRestartSsh()).IsValid);
    }

    [Fact]
    public void GetSchema_gives_the_fields_of_a_rule_type()
    {
        var schema = _rules.GetSchema(OrchestrationRuleType.SqlCacheAutoRecovery);
        // Fields come in this order under camelCase names, matching the JSON keys of the rule.
        Assert.Equal(["address", "port", "login", "password", "stopCommand", "startCommand"], schema.Fields.Select(f => f.Name));
        // The port field is a number whose default is the string "22".
        Assert.Equal((FieldType.Number, "22"), (schema.Fields[1].Type, schema.Fields[1].DefaultValue));
        Assert.Empty(_rules.GetSchema(OrchestrationRuleType.SessionProtectionShutdown).Fields);
        // A value outside the enum, such as 42, makes GetSchema throw ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => _rules.GetSchema((OrchestrationRuleType)42));
    }

    [Fact]
    public void Rule_json_is_read_into_the_class_of_its_type()
    {
        // The numeric "type" picks the class: 0 gives SqlCacheRestart, 1 SessionStorageRestart, 2
        // ApplicationRestartSsh; the port 2222 from the JSON replaces the default.
        var sql = Assert.IsType<SqlCacheRestart>(JsonConvert.DeserializeObject<OrchestrationRule>(
            """{"type":0,"address":"db","port":2222,"login":"u","checkIntervalSeconds":60}"""));
        Assert.Equal(("db", 2222, "u", 60, OrchestrationRuleType.SqlCacheAutoRecovery),
            (sql.Address, sql.Port, sql.Login, sql.CheckIntervalSeconds, sql.Type));
        var session = Assert.IsType<SessionStorageRestart>(JsonConvert.DeserializeObject<OrchestrationRule>("""{"type":1,"appName":"web"}"""));
        Assert.Equal("web", session.AppName);
        Assert.IsType<ApplicationRestartSsh>(JsonConvert.DeserializeObject<OrchestrationRule>("""{"type":2}"""));

        // JSON without a type, or with an unknown type such as 7, fails with JsonException.
        Assert.Throws<JsonException>(() => JsonConvert.DeserializeObject<OrchestrationRule>("""{"address":"db"}"""));
        Assert.Throws<JsonException>(() => JsonConvert.DeserializeObject<OrchestrationRule>("""{"type":7}"""));
    }

    [Fact]
    public async Task Rules_are_routed_to_their_orchestrators()
    {
        var sql = new Recorder<SqlCacheRestart>();
        var session = new Recorder<SessionStorageRestart>();
        var app = new Recorder<ApplicationRestartSsh>();
        // Takes one orchestrator for each of the three rule types; a null argument throws
        // ArgumentNullException.
        var factory = new OrchestrationServiceFactory(sql, session, app);
        Assert.Same(sql, factory.GetOrchestrator(OrchestrationRuleType.SqlCacheAutoRecovery));
        Assert.Same(session, factory.GetOrchestrator(OrchestrationRuleType.SessionProtectionShutdown));
        Assert.Same(app, factory.GetOrchestrator(OrchestrationRuleType.ApplicationAutoRecovery));
        // GetOrchestrator gives back the exact instance passed in, and throws
        // NotSupportedException for an unknown type.
        Assert.Throws<NotSupportedException>(() => factory.GetOrchestrator((OrchestrationRuleType)42));
        Assert.Throws<ArgumentNullException>(() => new OrchestrationServiceFactory(sql, null!, app));

        // The rule is typed as the base class, as a caller holding rules of mixed types would have
        // it.
        OrchestrationRule rule = new SessionStorageRestart();
        var result = await factory.GetOrchestrator(OrchestrationRuleType.SessionProtectionShutdown).ExecuteAsync(rule);
        Assert.Same(rule, session.Rule);
        Assert.True(result.Success);
        // A rule of another class sent to the SQL cache orchestrator raises ArgumentException, so
        // the rule class must match the requested type.
        await Assert.ThrowsAsync<ArgumentException>(() =>
            factory.GetOrchestrator(OrchestrationRuleType.SqlCacheAutoRecovery).ExecuteAsync(rule));
    }
}
