/*
 * Turns two DartsPlayer records into a finished DartsLegResult. It builds a strength map keyed by
 * player Id, creates a SingleLeg501 game through DartsGameFactory, and lets
 * DartsGameFactory.DetermineResult play it out with the optional random numbers. It then projects
 * the game's visits and summary fields into result objects, mapping player number 1 to A and any
 * other number to B.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Resolves a single darts leg (501 format) for two players to completion.
    /// The game type is fixed via DartsType.SingleLeg501,
    /// so this wrapper only does clean input/output wrapping.
    /// </summary>
    public static class DartsLegRunner
    {
        /// <summary>
        /// Resolves a complete 501 leg between two players.
        /// </summary>
        /// <param name="eventId">Unique event identifier for correlation</param>
        /// <param name="playerA">First player</param>
        /// <param name="playerB">Second player</param>
        /// <param name="randomNumbers">Optional random numbers (0.0-1.0) for deterministic replay.</param>
        public static DartsLegResult ResolveLeg(long eventId, DartsPlayer playerA, DartsPlayer playerB, double[] randomNumbers = null)
        {
            if (playerA == null) throw new ArgumentNullException(nameof(playerA));
            if (playerB == null) throw new ArgumentNullException(nameof(playerB));

            // The map is keyed by Id through the indexer, so if both players share an Id the
            // second assignment overwrites the first and only playerB's strength remains.
            var strengths = new Dictionary<long, int>
            {
                [playerA.Id] = playerA.Strength,
                [playerB.Id] = playerB.Strength
            };

            var game = DartsGameFactory.CreateSimple(
                eventId,
                strengths,
                playerA.Id,
                playerB.Id,
                DartsType.SingleLeg501,
                playerA.Code,
                playerB.Code,
                null);

            // No return value is used here; the winner, visit and checkout fields read below come
            // from game after this call.
            DartsGameFactory.DetermineResult(game, randomNumbers);

            var winnerCode = game.Winner == 1 ? playerA.Code : playerB.Code;

            // Each dart is reduced to its Location string, and the visit's ClipIds array is passed
            // on as the IReadOnlyList, so a visit with no clips gives an empty list.
            var resolvedVisits = game.Visits.Select(v => new DartsResolvedVisit
            {
                VisitNumber = v.VisitNumber,
                PlayerNumber = v.PlayerNumber,
                PlayerCode = v.PlayerNumber == 1 ? playerA.Code : playerB.Code,
                Darts = v.Darts.Select(d => d.Location).ToList(),
                VisitScore = v.VisitScore,
                RunningTotal = v.RunningTotal,
                Remaining = v.Remaining,
                IsCheckout = v.IsCheckout,
                Type = v.Type,
                ClipIds = v.ClipIds
            }).ToList();

            return new DartsLegResult
            {
                EventId = eventId,
                PlayerA = playerA,
                PlayerB = playerB,
                Winner = game.Winner,
                WinnerCode = winnerCode,
                VisitsA = game.VisitOutcomeA,
                VisitsB = game.VisitOutcomeB,
                CheckoutValue = game.CheckoutValue,
                CheckoutColour = game.CheckoutColour,
                CheckoutRange = game.CheckoutRange,
                Is170Checkout = game.Is170Checkout,
                PlayerAFirst3Over100 = game.PlayerAFirst3Over100,
                PlayerBFirst3Over100 = game.PlayerBFirst3Over100,
                OneEightyCount = game.OneEightyCount,
                Visits = resolvedVisits
            };
        }
    }
}
