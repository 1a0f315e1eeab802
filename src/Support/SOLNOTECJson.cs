/*
 * Reads loose JSON tokens: a number from a numeric token (or, when allowText is set, from text
 * that holds one), and the text of a value token.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Support;

public static class SOLNOTECJson
{
    /// <summary>
    /// Null for a missing token, a JSON null, or a token that holds no number.
    /// </summary>
    public static double? number(JToken token, bool allowText)
    {
        if (token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float))
        {
            return (double)token;
        }
        if (allowText && token?.Type == JTokenType.String && double.TryParse((string)token, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// The token's value as invariant text, trimmed when trim is set; fallback for a missing
    /// token, a JSON null, an array or an object.
    /// </summary>
    public static string text(JToken token, string fallback, bool trim)
    {
        if (!(token is JValue { Value: not null } value))
        {
            return fallback;
        }
        string text = value.ToString(CultureInfo.InvariantCulture);
        return trim ? text.Trim() : text;
    }
}
