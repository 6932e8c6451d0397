/*
 * Kinds of input a schema field declares, such as Number for the SSH port.
 */
namespace Allabex.AdministrationService.Orchestration.Models.Enum;

public enum FieldType
{
    String,
    Number,
    Password
}
