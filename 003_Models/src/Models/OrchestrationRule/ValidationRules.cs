/*
 * Optional length, numeric-range and regular-expression constraints, each nullable, plus a message
 * string to accompany the pattern.
 */
namespace Allabex.AdministrationService.Orchestration.Models;

public class ValidationRules
{
    public int? MinLength { get; set; }
    public int? MaxLength { get; set; }
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
    public string? Pattern { get; set; }
    public string? PatternMessage { get; set; }
}
