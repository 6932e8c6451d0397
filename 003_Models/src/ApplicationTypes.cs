/*
 * Application-type strings, compared exactly, that decide which orchestration rule types are
 * offered.
 */
namespace Allabex.AdministrationService.Orchestration;

public static class ApplicationTypes
{
    public const string WBKS = "wBKS";
    public const string SBKS = "sBKS";
}
