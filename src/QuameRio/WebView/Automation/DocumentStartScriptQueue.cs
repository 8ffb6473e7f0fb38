namespace QuameRio.WebView.Automation;

// Per-generation queue of document-start scripts. TryTakeNext drops automation
// entries from a stale generation; non-automation entries always run, in order.
public sealed class DocumentStartScriptQueue
{
    readonly System.Collections.Generic.List<(string js, bool isAutomation, int generation)> _entries = new();

    public int Count => _entries.Count;

    public void Add(string js, bool isAutomation, int generation) => _entries.Add((js, isAutomation, generation));

    public bool TryTakeNext(int currentGeneration, out (string js, bool isAutomation, int generation) next)
    {
        while (_entries.Count > 0)
        {
            next = _entries[0];
            // The entry is removed before it is checked, so a stale automation entry is dropped
            // for good rather than left for a later generation.
            _entries.RemoveAt(0);
            // Non-automation entries are returned whatever their generation; only automation
            // entries must match currentGeneration.
            if (!next.isAutomation || next.generation == currentGeneration)
                return true;
            // stale automation entry — drop and keep scanning
        }
        // Reached only once the queue is empty, so a false result also means Count is 0.
        next = default;
        return false;
    }
}
