using System.Collections.ObjectModel;

namespace Allabex.Configuration.Client.HttpApiClient;

/// <summary>
/// QueryString parameter.
/// </summary>
public class QueryStringParameter
{
    /// <summary>
    /// Name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Values.
    /// </summary>
    public ReadOnlyCollection<string> Values { get; }

    /// <summary>
    /// Inits QueryString parameter.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="values">Values.</param>
    public QueryStringParameter(string name, IEnumerable<string> values)
    {
        Name = name;
        // Copies the values into a list, so later changes to the source sequence don't show here.
        // A null sequence throws.
        Values = new ReadOnlyCollection<string>(values.ToList());
    }
}
