namespace Allabex.Configuration.Share.Models;

/// <summary>
/// Answer of the configuration service; Errors is empty when the call succeeded.
/// </summary>
public class ResponseModel
{
    public List<string> Errors { get; set; } = new();
}

public class ResponseModel<T> : ResponseModel
{
    public T Data { get; set; }
}
