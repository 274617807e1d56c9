// Stand-in for the missing Kick_Events backend API: turns submitted ranked fields into a score.
using System.Data;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace KickEventsApi.Services;

/// <summary>
/// The event type's scoring script is an arithmetic expression over the submitted fields, read as
/// <c>results["FieldName"]</c> (an optional leading <c>return</c> and trailing <c>;</c> are
/// allowed), e.g. <c>return results["Kills"] * 2 + results["Wins"] * 10;</c>. Without a script
/// the score is the sum of the fields.
/// </summary>
public static class RankedScoring
{
    private static readonly Regex FieldReference = new(@"results\s*\[\s*[""']([^""']+)[""']\s*\]");

    /// <summary>The submitted field values; throws FormatException when the JSON is not an object of numbers.</summary>
    public static Dictionary<string, decimal> ReadFields(string submittedResultsJson)
    {
        try
        {
            return string.IsNullOrWhiteSpace(submittedResultsJson)
                ? new Dictionary<string, decimal>()
                : JsonSerializer.Deserialize<Dictionary<string, decimal>>(submittedResultsJson) ?? new Dictionary<string, decimal>();
        }
        catch (JsonException e)
        {
            throw new FormatException("The results must be a JSON object of field names and numbers, e.g. {\"Kills\": 3}.", e);
        }
    }

    /// <summary>The score; throws FormatException when the script names a field that was not sent or cannot be computed.</summary>
    public static decimal Score(string script, Dictionary<string, decimal> fields)
    {
        if (string.IsNullOrWhiteSpace(script))
            return fields.Values.Sum();
        var expression = FieldReference.Replace(script.Trim(), m =>
            fields.TryGetValue(m.Groups[1].Value, out var value)
                ? "(" + value.ToString(CultureInfo.InvariantCulture) + ")"
                : throw new FormatException($"The field {m.Groups[1].Value} was not submitted."));
        expression = Regex.Replace(expression, @"^return\s+", "").TrimEnd(';', ' ');
        try
        {
            return Convert.ToDecimal(new DataTable { Locale = CultureInfo.InvariantCulture }.Compute(expression, null), CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is EvaluateException or SyntaxErrorException or InvalidCastException or OverflowException)
        {
            throw new FormatException("The event type's scoring script could not be computed: " + e.Message, e);
        }
    }
}
