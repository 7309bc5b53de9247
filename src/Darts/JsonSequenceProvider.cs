/*
 * Parses a JSON document of pre-built visit sequences into the same three lookup tables that
 * GeneratedSequenceProvider builds, and answers picks with the same fallback rules. FromFile and
 * FromJson deserialize the text into the private DTO classes and pass the result to Load. Load
 * fills the dictionaries in a fixed order: nine-dart entries, then the injected 170 checkout, then
 * winner entries that may overwrite it, then loser entries. The tables are only read after that,
 * and every pick maps the caller's rng value to an index through SequencePicker.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Loads a sequences JSON file and serves the sequences it contains.
/// </summary>
public class JsonSequenceProvider : IDartsSequenceProvider
{
    /// <summary>
    /// Keys are built from the DTO fields, and a key that repeats in the file keeps only the last
    /// entry read.
    /// </summary>
    private readonly Dictionary<WinnerSequenceKey, List<VisitSequence>> _winners = new();
    private readonly Dictionary<LoserSequenceKey, List<VisitSequence>> _losers = new();
    /// <summary>
    /// One sequence per thrower/opponent pair, looked up first exactly and then by thrower alone in
    /// PickNineDart.
    /// </summary>
    private readonly Dictionary<(string winner, string loser), VisitSequence> _nineDarts = new();

    // ------------------------------------------------------------------
    // JSON DTOs
    // ------------------------------------------------------------------
    private class SequenceFile
    {
        /// <summary>
        /// List properties start as empty lists, so a document that leaves them out still loads,
        /// and Load iterates with no extra checks; one_seventy stays null when absent, which turns
        /// off the 170 injection.
        /// </summary>
        [JsonPropertyName("nine_dart")]   public List<NineDartEntry> NineDart   { get; set; } = new();
        [JsonPropertyName("one_seventy")] public List<VisitJson>?    OneSeventy { get; set; }
        [JsonPropertyName("winners")]     public List<WinnerEntry>   Winners    { get; set; } = new();
        [JsonPropertyName("losers")]      public List<LoserEntry>    Losers     { get; set; } = new();
    }
    private class NineDartEntry
    {
        [JsonPropertyName("thrower")]  public string Thrower  { get; set; } = "";
        [JsonPropertyName("opponent")] public string Opponent { get; set; } = "";
        [JsonPropertyName("sequence")] public List<VisitJson> Sequence { get; set; } = new();
    }
    private class WinnerEntry
    {
        [JsonPropertyName("thrower")]               public string Thrower        { get; set; } = "";
        [JsonPropertyName("opponent")]              public string Opponent       { get; set; } = "";
        /// <summary>
        /// Bucket 1 is the bucket that Load fills with the 170 checkout for every thrower/opponent
        /// cell.
        /// </summary>
        [JsonPropertyName("bucket")]                public int    Bucket         { get; set; }
        [JsonPropertyName("first3_over_100")]       public bool   First3Over100  { get; set; }
        [JsonPropertyName("visit_count")]           public int    VisitCount     { get; set; }
        [JsonPropertyName("sequences")]             public List<List<VisitJson>> Sequences { get; set; } = new();
    }
    private class LoserEntry
    {
        [JsonPropertyName("thrower")]               public string Thrower        { get; set; } = "";
        [JsonPropertyName("opponent")]              public string Opponent       { get; set; } = "";
        [JsonPropertyName("first3_over_100")]       public bool   First3Over100  { get; set; }
        /// <summary>
        /// PickLoser steps this value between 0 and 2 when the requested count has no data.
        /// </summary>
        [JsonPropertyName("one_eighty_count")]      public int    OneEightyCount { get; set; }
        [JsonPropertyName("visit_count")]           public int    VisitCount     { get; set; }
        [JsonPropertyName("sequences")]             public List<List<VisitJson>> Sequences { get; set; } = new();
    }
    private class VisitJson
    {
        /// <summary>
        /// May be absent or null; BuildSeq substitutes an empty array.
        /// </summary>
        [JsonPropertyName("clip_ids")] public string[]?   ClipIds { get; set; }
        /// <summary>
        /// A comma-separated list of dart expressions, split by SequencePicker.BuildSequence into
        /// one part per dart.
        /// </summary>
        [JsonPropertyName("darts")]    public string      Darts   { get; set; } = "";
        /// <summary>
        /// JsonStringEnumConverter in JsonOpts lets this be written as the enum member name, such
        /// as "Checkout".
        /// </summary>
        [JsonPropertyName("type")]     public VisitType   Type    { get; set; }
        [JsonPropertyName("score")]    public int         Score   { get; set; }
        [JsonPropertyName("remaining")] public int        Remaining { get; set; }
    }
    /// <summary>
    /// A single shared options instance, so System.Text.Json can cache its type metadata between
    /// calls instead of rebuilding it.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        Converters = { new JsonStringEnumConverter() }
    };

    // ------------------------------------------------------------------
    // Factory methods
    // ------------------------------------------------------------------
    public static JsonSequenceProvider FromFile(string path) =>
        FromJson(File.ReadAllText(path));

    /// <summary>
    /// Deserialize returns null when the document is the JSON literal null, and that case throws
    /// InvalidOperationException; malformed text makes the serializer throw JsonException, and file
    /// errors from FromFile propagate to the caller.
    /// </summary>
    public static JsonSequenceProvider FromJson(string json)
    {
        var provider = new JsonSequenceProvider();
        provider.Load(JsonSerializer.Deserialize<SequenceFile>(json, JsonOpts)
                      ?? throw new InvalidOperationException("Empty / invalid sequence JSON."));
        return provider;
    }

    private void Load(SequenceFile file)
    {
        // ---- Nine-dart ----
        foreach (var e in file.NineDart)
            _nineDarts[(e.Thrower, e.Opponent)] = BuildSeq(e.Sequence);

        // ---- 170 checkout ----
        // Inject the same 170 sequence into bucket 1 of all winner cells.
        if (file.OneSeventy != null)
        {
            // One instance is shared by every injected key, and its visit count becomes the
            // VisitCount that callers must ask for (or reach through the visit fallback) to find
            // it.
            var oneSeventySeq = BuildSeq(file.OneSeventy);
            int oneSeventyVisits = oneSeventySeq.Visits.Count;

            // Cells come only from winner entries, so a pair that appears only among losers or
            // nine-dart entries gets no 170.
            var cells = file.Winners
                .Select(w => (w.Thrower, w.Opponent))
                .Distinct();
            foreach (var (thrower, opponent) in cells)
            {
                // Both flag values are injected, so either First3Over100 request reaches the 170
                // without relaxing the flag.
                foreach (bool first3Over100 in new[] { true, false })
                {
                    var k = new WinnerSequenceKey(thrower, opponent, 1, first3Over100, oneSeventyVisits);
                    _winners[k] = new List<VisitSequence> { oneSeventySeq };
                }
            }
        }

        // ---- Winners (overrides 170 injection for cells with real data) ----
        foreach (var w in file.Winners)
        {
            var key = new WinnerSequenceKey(w.Thrower, w.Opponent, w.Bucket, w.First3Over100, w.VisitCount);
            // Runs after the injection, so a winner entry keyed bucket 1 with the 170's visit
            // count replaces it; an empty sequences array stores an empty list, which PickFrom
            // treats as a miss.
            _winners[key] = w.Sequences.Select(BuildSeq).ToList();
        }

        // ---- Losers ----
        foreach (var l in file.Losers)
        {
            var key = new LoserSequenceKey(l.Thrower, l.Opponent, l.First3Over100, l.OneEightyCount, l.VisitCount);
            _losers[key] = l.Sequences.Select(BuildSeq).ToList();
        }
    }

    /// <summary>
    /// Keeps only clip ids, darts and type from each visit; visit numbering and running totals are
    /// left to BuildSequence.
    /// </summary>
    private static VisitSequence BuildSeq(List<VisitJson> visits) =>
        SequencePicker.BuildSequence(visits.Select(v => (
            Ids:  v.ClipIds ?? Array.Empty<string>(),
            Darts: v.Darts,
            Type:  v.Type)));

    // ------------------------------------------------------------------
    // IDartsSequenceProvider
    // ------------------------------------------------------------------
    public VisitSequence? PickWinner(WinnerSequenceKey key, double rng)
        => SequencePicker.PickWithVisitFallback(_winners, key, rng,
               key.VisitCount,
               (k, v) => k with { VisitCount = v },
               k => k with { First3Over100 = !k.First3Over100 });

    /// <summary>
    /// Goes through PickWinner's full fallback, so with no exact bucket-1 key it may return a real
    /// winner sequence of a nearby visit count.
    /// </summary>
    public VisitSequence? Pick170(WinnerSequenceKey key, double rng)
        => PickWinner(key, rng); // same dictionary — 170 injected above

    /// <summary>
    /// The search order is the requested 180 count first, then higher counts up to 2, then lower
    /// counts down to 0, each with visit-count and flag relaxation; a request for 2 tries 2, then
    /// 1, then 0.
    /// </summary>
    public VisitSequence? PickLoser(LoserSequenceKey key, double rng)
    {
        var result = SequencePicker.PickWithVisitFallback(_losers, key, rng,
            key.VisitCount,
            (k, v) => k with { VisitCount = v },
            k => k with { First3Over100 = !k.First3Over100 });
        if (result != null) return result;

        // Fallback: try more 180s
        for (int i = key.OneEightyCount + 1; i <= 2; i++)
        {
            var stepKey = key with { OneEightyCount = i };
            result = SequencePicker.PickWithVisitFallback(_losers, stepKey, rng,
                stepKey.VisitCount,
                (k, v) => k with { VisitCount = v },
                k => k with { First3Over100 = !k.First3Over100 });
            if (result != null) return result;
        }
        // Fallback: try fewer 180s
        for (int i = key.OneEightyCount - 1; i >= 0; i--)
        {
            var stepKey = key with { OneEightyCount = i };
            result = SequencePicker.PickWithVisitFallback(_losers, stepKey, rng,
                stepKey.VisitCount,
                (k, v) => k with { VisitCount = v },
                k => k with { First3Over100 = !k.First3Over100 });
            if (result != null) return result;
        }
        return null;
    }

    /// <summary>
    /// An exact thrower/opponent match ignores rng; otherwise rng selects among that thrower's
    /// sequences against any opponent, and the result is null if there are none.
    /// </summary>
    public VisitSequence? PickNineDart(string winnerCode, string loserCode, double rng)
    {
        if (_nineDarts.TryGetValue((winnerCode, loserCode), out var exact))
            return exact;

        var fallback = _nineDarts
            .Where(kvp => kvp.Key.winner == winnerCode)
            .Select(kvp => kvp.Value)
            .ToList();
        if (fallback.Count > 0)
        {
            // The clamp covers rng equal to 1.0: with 2 candidates, 1.0 × 2 = 2 becomes index 1.
            int idx = Math.Min((int)(rng * fallback.Count), fallback.Count - 1);
            return fallback[idx];
        }
        return null;
    }

    public int WinnerKeyCount => _winners.Count;
    public int LoserKeyCount  => _losers.Count;
    public int NineDartCount  => _nineDarts.Count;
    /// <summary>
    /// The shared 170 instance adds one to the total for each key it was injected under.
    /// </summary>
    public int TotalSequences => _winners.Values.Sum(v => v.Count)
                               + _losers.Values.Sum(v => v.Count)
                               + _nineDarts.Count;
    /// <summary>
    /// Always true, even for an instance made with the parameterless constructor, whose tables stay
    /// empty.
    /// </summary>
    public bool IsPopulated   => true;
}
