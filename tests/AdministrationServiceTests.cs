/*
 * Runs the built administration service as a separate process and passes once its root URL gives
 * any HTTP answer, which must be 404 Not Found.
 */
using System.Net;
using Xunit;

namespace Allabex.Tests;

public class AdministrationServiceTests
{
    [Fact]
    public async Task The_service_starts_and_answers_http()
    {
        using var service = new Programs.Service(
            Programs.Dll("001_administrationservice/src/administration-service", "administration-service"), "Starting web host");
        using var http = new HttpClient();
        HttpResponseMessage? response = null;
        // the line is logged just before the web host starts listening
        for (var i = 0; i < 50 && response == null; i++)
        {
            // Only failed connections are retried, at most 50 times with 200 ms between them,
            // about 10 seconds; any HTTP answer ends the loop.
            try { response = await http.GetAsync(service.Url + "/"); }
            catch (HttpRequestException) { await Task.Delay(200); }
        }
        Assert.NotNull(response);
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
