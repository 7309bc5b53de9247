using System.Collections.Generic;

namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Converts raw game state (checkout, total, board segment) into the abstract
/// bucket identifier.
///
/// Bucket definitions (checkout mode, out=double):
///   1 = 170 out          (isOverBoundary=true,  is170=true,  colour=RED)
///   2 = RED  below boundary  (isOverBoundary=false, is170=false, colour=RED)
///   3 = RED  at/above boundary (isOverBoundary=true,  is170=false, colour=RED)
///   4 = GREEN below boundary   (isOverBoundary=false, is170=false, colour=GREEN)
///   5 = GREEN at/above boundary(isOverBoundary=true,  is170=false, colour=GREEN)
///
/// Note: bucket 1 (170) is always a RED double. The 'is170' flag takes
/// precedence over colour and represents a specific checkout case.
/// </summary>
public static class CheckoutBucketHelper
{
    /// <summary>Dartboard segments that are RED (2,3,7,8,10,12,13,14,18,20,25).</summary>
    public static readonly HashSet<int> RedSegments = new HashSet<int>
    {
        2, 3, 7, 8, 10, 12, 13, 14, 18, 20, 25
    };

    /// <summary>
    /// Derive the 5-state checkout bucket from semantic state properties.
    /// </summary>
    /// <param name="isOverBoundary">Whether the state is at or above the boundary.</param>
    /// <param name="is170">total == 170.</param>
    /// <param name="colour">"RED" or "GREEN" — which colour is currently aimed.</param>
    public static int GetBucket(bool isOverBoundary, bool is170, string colour)
    {
        // is170 wins over everything else, so GetBucket(false, true, "GREEN") returns 1, and
        // GetProperties(1) gives back (true, true, "RED") rather than the inputs.
        if (is170) return 1;
        // Colour matching is exact and case-sensitive, so "red" or null matches no branch and
        // falls back to bucket 2.
        if (colour == "RED"   && !isOverBoundary) return 2;
        if (colour == "RED"   && isOverBoundary)  return 3;
        if (colour == "GREEN" && !isOverBoundary) return 4;
        if (colour == "GREEN" && isOverBoundary)  return 5;
        // Fallback for unknown colours:
        return 2;
    }

    /// <summary>
    /// Decode a bucket back to its semantic properties.
    /// </summary>
    public static (bool isOverBoundary, bool is170, string colour) GetProperties(int bucket)
    {
        // Any bucket outside 1..5 decodes to the same properties as bucket 2, matching GetBucket's
        // fallback, so GetProperties(0) equals GetProperties(2).
        return bucket switch
        {
            1 => (true,  true,  "RED"),
            2 => (false, false, "RED"),
            3 => (true,  false, "RED"),
            4 => (false, false, "GREEN"),
            5 => (true,  false, "GREEN"),
            _ => (false, false, "RED")  // out-of-range bucket
        };
    }

    /// <summary>
    /// Given a board segment number (the actual number on the dartboard),
    /// return the colour of that segment's double.
    /// </summary>
    public static string GetColourForDouble(int segment)
    {
        // Any segment not in RedSegments, including 0, negatives or numbers above 25, is reported
        // as "GREEN".
        return RedSegments.Contains(segment) ? "RED" : "GREEN";
    }

    /// <summary>Helper for callers that want to iterate. Always returns 1..5.</summary>
    public static readonly int[] AllBuckets = { 1, 2, 3, 4, 5 };

    public const int DefaultBoundary = 60;
    public const int MinimumBoundary = 60;
}
