using System.Text.RegularExpressions;

public static class ChatFilter
{
    static readonly Regex BlockedWords = new Regex(@"\b(damn|hell|crap|idiot|stupid|loser)\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// The text with each blocked word masked by asterisks, whatever its case.
    /// </summary>
    public static string Filter(string text)
    {
        return BlockedWords.Replace(text, match => new string('*', match.Length));
    }
}
