// Пример библиотеки оркестрации: правило из JSON-файла, его проверка,
// типы правил для типа приложения и поля схемы типа правила.
// dotnet run --project 003_Models/example -- 003_Models/example/rule.json wBKS
using Allabex.AdministrationService.Orchestration.Factory;
using Allabex.AdministrationService.Orchestration.Models;
using Newtonsoft.Json;

var rule = JsonConvert.DeserializeObject<OrchestrationRule>(File.ReadAllText(args[0]))!;
Console.WriteLine($"{rule.Name}: {rule.Description}");

var factory = new OrchestrationRuleFactory();
var validation = factory.ValidateRequest(rule.Type, rule);
Console.WriteLine(validation.IsValid ? "Правило корректно" : "Ошибки: " + string.Join("; ", validation.Errors));

Console.WriteLine($"Типы правил для {args[1]}:");
foreach (var type in factory.GetAvailableRuleTypes(args[1]))
    Console.WriteLine($"  {type.Value}: {type.Text}");

Console.WriteLine($"Поля схемы {rule.Type}:");
foreach (var field in factory.GetSchema(rule.Type).Fields)
    Console.WriteLine($"  {field.Name} ({field.Type}{(field.IsRequired ? ", обязательное" : "")}): {field.Label}");
