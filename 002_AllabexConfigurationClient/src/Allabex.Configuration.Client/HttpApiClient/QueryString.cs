using System.Net;

namespace Allabex.Configuration.Client.HttpApiClient;

/// <summary>
/// QueryString.
/// </summary>
internal class QueryString
{
    /// <summary>
    /// QueryString parameters.
    /// </summary>
    public QueryStringParameters Parameters { get; }

    /// <summary>
    /// Inits QueryString.
    /// </summary>
    public QueryString()
        : this(new QueryStringParameters())
    {
    }

    /// <summary>
    /// Inits QueryString.
    /// </summary>
    /// <param name="parameters"><see cref="QueryStringParameters"/> parameters.</param>
    public QueryString(QueryStringParameters parameters)
    {
        // A null collection is rejected here, so the other members never need a null check.
        Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
    }

    /// <summary>
    /// Appends querystring to url.
    /// </summary>
    /// <param name="url">Url</param>
    /// <returns>Url with querystring</returns>
    public string AppendToUrl(string url)
    {
        var qs = ToString();

        // The joining character depends on the url's end: "a?" gives "a?k=v", "a?x=1" gives
        // "a?x=1&k=v", and "a" gives "a?k=v". With no parameters a separator is still appended, so
        // "a" becomes "a?".
        if (url.EndsWith("?"))
        {
            return url + qs;
        }
        else if (url.Contains("?"))
        {
            if (!url.EndsWith("&"))
            {
                return url + "&" + qs;
            }

            return url + qs;
        }
        else
        {
            return url + "?" + qs;
        }
    }

    /// <summary>
    /// To query string (key=value&...)
    /// </summary>
    /// <returns>Querystring (key=value&...)</returns>
    public override string ToString()
    {
        // Each value of a repeated name becomes its own pair. Only values are url-encoded; names
        // are written as they are.
        var pairs = Parameters.SelectMany(qs => qs.Values.Select(v => new { name = qs.Name, value = v }))
            .Select(p => p.name + "=" + WebUtility.UrlEncode(p.value));

        return string.Join("&", pairs);
    }
}
