using System;
using System.IO;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Static accessor for visit sequences. Uses a JSON file when present,
    /// otherwise generated sequences. Switch at startup with LoadFromGenerated()
    /// or SetProvider().
    /// </summary>
    public static class DartsSequenceData
    {
        public const string DefaultJsonFileName = "darts_sequences.json";

        /// <summary>
        /// Set JsonSequencePath explicitly, or leave null to look for
        /// DefaultJsonFileName in the application's base directory.
        /// </summary>
        public static string JsonSequencePath;

        static readonly object _lock = new object();
        static IDartsSequenceProvider _provider;

        /// <summary>
        /// The active provider, created once under a lock. Defaults to a JSON-backed
        /// provider when the JSON file exists (auto-detected on first use), falling back to
        /// GeneratedSequenceProvider otherwise. This lets you drop a JSON file in
        /// and have it picked up without any startup call.
        ///
        /// To force a specific source:
        ///   DartsSequenceData.LoadFromGenerated()  → always generated
        ///   DartsSequenceData.SetProvider(custom)  → arbitrary source
        /// </summary>
        public static IDartsSequenceProvider Provider
        {
            get
            {
                // Lock-free fast path; the lock below makes sure LoadDefault runs only once even
                // when two threads reach this at the same time.
                if (_provider != null) return _provider;
                lock (_lock) { return _provider ?? (_provider = LoadDefault()); }
            }
        }

        /// <summary>Human-readable description of which provider is active, for diagnostics.</summary>
        public static string ActiveProviderDescription { get; private set; } = "uninitialised";

        public static void SetProvider(IDartsSequenceProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            // SetProvider replaces the provider even after it has loaded, so later Pick calls see
            // the new source.
            lock (_lock)
            {
                _provider = provider;
                ActiveProviderDescription = provider.GetType().Name + " (explicit)";
            }
        }

        /// <summary>Switches to the Generated provider.</summary>
        public static void LoadFromGenerated() => SetProvider(new GeneratedSequenceProvider());

        // Called by the lazy getter the first time Provider is accessed without
        // an explicit SetProvider call. Checks for a JSON file before falling
        // back to Generated, so you don't need to call anything at startup.
        static IDartsSequenceProvider LoadDefault()
        {
            // Read only on the first load, so JsonSequencePath has to be set before Provider is
            // first used.
            string path = JsonSequencePath ?? Path.Combine(AppContext.BaseDirectory, DefaultJsonFileName);
            if (File.Exists(path))
            {
                try
                {
                    var json = JsonSequenceProvider.FromFile(path);
                    ActiveProviderDescription = "JSON (" + path + ")";
                    return json;
                }
                catch (Exception ex)
                {
                    ActiveProviderDescription =
                        "GeneratedSequenceProvider (JSON load failed: " + ex.GetType().Name + ")";
                }
            }
            else
            {
                ActiveProviderDescription = "GeneratedSequenceProvider (no JSON file at " + path + ")";
            }
            return new GeneratedSequenceProvider();
        }

        // ---- delegating helpers --------------------------------------

        public static VisitSequence PickWinner(WinnerSequenceKey key, double rng)
            => Provider.PickWinner(key, rng);

        public static VisitSequence Pick170(WinnerSequenceKey key, double rng)
            => Provider.Pick170(key, rng);

        public static VisitSequence PickLoser(LoserSequenceKey key, double rng)
            => Provider.PickLoser(key, rng);

        public static VisitSequence PickNineDart(string winnerCode, string loserCode, double rng)
            => Provider.PickNineDart(winnerCode, loserCode, rng);

        public static int WinnerKeyCount => Provider.WinnerKeyCount;
        public static int LoserKeyCount => Provider.LoserKeyCount;
        public static int NineDartCount => Provider.NineDartCount;
        public static int TotalSequences => Provider.TotalSequences;
        public static bool IsPopulated => Provider.IsPopulated;
    }
}
