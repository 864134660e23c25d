/*
 * Serializable data shapes for the game's timer, phase, round, winner, previous-bet and balance
 * messages, plus helpers that normalise previous-bet replies. The helpers let callers read the
 * same data under different field names. A bet list may sit at the top level or under data, as
 * bets or bids, and a bet's number may come from the betValue text or the bidNumber field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ElroDex.JalveLin
{
    [Serializable]
    public class TimerData
    {
        public int roundNumber;
        public string phase;
        public int timeLeft;
        public string status;
        public string winningNumber;
    }

    [Serializable]
    public class PhaseChangeData
    {
        public int roundNumber;
        public string phase;
        public int duration;
        public bool isJoker;
    }

    [Serializable]
    public class WinnerPreviewData
    {
        public int roundNumber;
        public int winningNumber;
        public string phase;
        public int timeLeft;
        public string timestamp;
    }

    [Serializable]
    public class RoundResultData
    {
        public int roundNumber;
        public string winningNumber;
        public string winningColor;
        public int multiplier;
    }

    [Serializable]
    public class NewRoundData
    {
        public int roundNumber;
        public string phase;
        public int duration;
        public int[] lastTenWinners;
        public bool isCheckLastBid;
    }

    [Serializable]
    public class LastTenWinnersData
    {
        public int[] lastTenWinners;
        public string fetchedAt;
        public string currentPhase;
        public int count;
    }

    [Serializable]
    public class LastTenWinnersResponse
    {
        public bool success;
        public LastTenWinnersData data;
        public string timestamp;
    }

    [Serializable]
    public class PreviousBetRequest
    {
        public int clickCount;
    }

    [Serializable]
    public class PreviousBetEntry
    {
        public string betType;
        public string betValue;
        public float amount;
        public int? bidNumber;

        /// <summary>
        /// Prefers betValue parsed as an invariant-culture integer, so "17" gives 17, and falls
        /// back to bidNumber. It returns -1 when neither yields a number, including when betValue
        /// is non-numeric text and bidNumber is unset.
        /// </summary>
        public int ResolveNumber()
        {
            if (!string.IsNullOrEmpty(betValue) && int.TryParse(betValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
                return parsed;
            if (bidNumber.HasValue)
                return bidNumber.Value;
            return -1;
        }

        /// <summary>
        /// Rounds the float amount to a whole stake, so 25.0 gives 25 and 10.4 gives 10.
        /// </summary>
        public int ResolveAmount() => Mathf.RoundToInt(amount);

        /// <summary>
        /// A null or empty betType counts as a number bet; otherwise the comparison with NUMBER
        /// ignores case.
        /// </summary>
        public bool IsNumberBet() =>
            string.IsNullOrEmpty(betType) || betType.Equals("NUMBER", StringComparison.OrdinalIgnoreCase);
    }

    [Serializable]
    public class PreviousBetData
    {
        public List<PreviousBetEntry> bets;
        public List<PreviousBetEntry> bids;
        public bool hasLastBid;
    }

    [Serializable]
    public class PreviousBetResponse
    {
        public bool success;
        public string message;
        public List<PreviousBetEntry> bets;
        public List<PreviousBetEntry> bids;
        public bool hasLastBid;
        public PreviousBetData data;

        /// <summary>
        /// Returns the first non-empty list in the order bets, bids, data.bets, data.bids, passing
        /// over empty lists. It returns null when none has entries, so callers must check for null.
        /// </summary>
        public List<PreviousBetEntry> ResolveBets()
        {
            if (bets != null && bets.Count > 0)
                return bets;
            if (bids != null && bids.Count > 0)
                return bids;
            if (data != null)
            {
                if (data.bets != null && data.bets.Count > 0)
                    return data.bets;
                if (data.bids != null && data.bids.Count > 0)
                    return data.bids;
            }
            return null;
        }

        /// <summary>
        /// True when either the top-level flag or the nested data flag is set.
        /// </summary>
        public bool ResolveHasLastBid() => hasLastBid || (data != null && data.hasLastBid);
    }

    [Serializable]
    public class BalanceUpdateData
    {
        public bool success;
        public string message;
        public BalanceData data;
        public string timestamp;
    }

    [Serializable]
    public class BalanceData
    {
        public long coins;
        public long pendingWinningCoins;
        public long totalBalance;
        public long rewardAmount;
        public int roundWinningNumber;
        public bool isManualWinner;
        public string type;
        public long winningAmount;
        public long winningEntries;
    }
}
