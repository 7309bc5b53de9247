namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Type of darts visit.
/// </summary>
public enum VisitType
{
    /// <summary>Scoring visit.</summary>
    Scoring = 0,
    /// <summary>Strategic visit.</summary>
    Strategic = 1,
    /// <summary>Checkout visit (finishes the leg).</summary>
    Checkout = 2,
}
