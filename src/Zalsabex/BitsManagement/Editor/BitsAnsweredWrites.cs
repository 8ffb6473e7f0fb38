namespace Zalsabex.BitsManagement.Editor;

/// <summary>
/// The write acks answered for the current editor page, so an ack from an
/// earlier page cannot be counted against this one. A fixed ceiling of 32
/// answers, dropped oldest first.
/// </summary>
public sealed class BitsAnsweredWrites
{
    public const int Capacity = 32;

    private readonly List<(string WriteId, bool Applied)> _answers = new();

    /// <summary>The current page; answers are page-scoped.</summary>
    public int Page { get; private set; }

    /// <summary>The recorded answers, oldest first, at most <see cref="Capacity"/>.</summary>
    public IReadOnlyList<(string WriteId, bool Applied)> Answers => _answers;

    /// <summary>
    /// Start a new page before the refresh that reads it, so a write answered
    /// later counts against that refresh.
    /// </summary>
    public void NewPage()
    {
        Page++;
        _answers.Clear();
    }

    /// <summary>
    /// Record a write acknowledged while <see cref="Page"/> was current;
    /// <c>false</c> (nothing recorded) when the page has since moved on
    /// or the write has no identifier.
    /// </summary>
    public bool Record(int page, string writeId, bool applied)
    {
        // An empty identifier could not be matched by a later answer, and a stale page number
        // means the ack belongs to a refresh already replaced.
        if (string.IsNullOrEmpty(writeId) || page != Page)
        {
            return false;
        }

        // An identifier may answer twice; the later answer is the truth.
        _answers.RemoveAll(a => a.WriteId == writeId);
        _answers.Add((writeId, applied));
        if (_answers.Count > Capacity)
        {
            // Re-adding moves a repeated identifier to the newest end, so only one entry is
            // dropped per overflow: a 33rd answer removes index 0.
            _answers.RemoveRange(0, _answers.Count - Capacity);
        }

        return true;
    }
}
