/*
 * Serializable bet entry with a bid number and a coin amount, defaulting to -1 and 0.
 */
using System;
using UnityEngine;
using TMPro;

namespace ElroDex.JalveLin
{
    [Serializable]
    public class BetData
    {
        public int bidNumber;
        public int amount;

        public BetData()
        {
            bidNumber = -1;
            amount = 0;
        }
    }
}
