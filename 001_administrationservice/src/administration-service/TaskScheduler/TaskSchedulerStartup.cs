using Quartz;

namespace Allabex.AdministrationService.TaskScheduler;

/// <summary>
/// Планировщик задач Quartz как фоновая служба
/// </summary>
public static class TaskSchedulerStartup
{
    public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddQuartz();
        services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);
    }
}
