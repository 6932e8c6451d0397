using System.Collections;
using System.Collections.Specialized;
using System.Globalization;

namespace Allabex.Configuration.Client.HttpApiClient;

/// <summary>
/// QueryString parameters.
/// </summary>
public class QueryStringParameters : IEnumerable<QueryStringParameter>
{
    private readonly NameValueCollection _queryString;

    /// <summary>
    /// Inits QueryString parameters.
    /// </summary>
    public QueryStringParameters()
    {
        _queryString = new NameValueCollection();
    }

    /// <summary>
    /// Adds <see cref="IFormattable"/> value.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void Add(string name, IFormattable value)
    {
        // A null value is skipped, so the name does not appear in the query string.
        if (value == null) return;

        // Invariant culture formats numbers and dates the same way on every machine, so 1.5 never
        // becomes 1,5.
        Add(name, value.ToString(null, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Adds value.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void Add(string name, string value)
    {
        if (value == null) return;

        // The default NameValueCollection matches names case-insensitively, so "a" and "A" become
        // one key with several values.
        _queryString.Add(name, value);
    }

    /// <inheritdoc/>
    public IEnumerator<QueryStringParameter> GetEnumerator()
    {
        return _queryString.AllKeys
            .Select(k => new QueryStringParameter(k, _queryString.GetValues(k)))
            .GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
