// The rules the jobs rest on: small pure decisions, each checked over its cases.
using System.Collections.Generic;
using ElroDex.Core;
using ElroDex.Interfaces;
using ElroDex.JalveLin;
using TMPro;
using UnityEngine;
using Xunit;

namespace ElroDex.Tests
{
    /// <summary>
    /// These tests cover pure static rules and small data classes. Unlike PartsTests, this class
    /// has no GameTest base, and only the last test uses the engine host.
    /// </summary>
    public class Rules
    {
        /// <summary>
        /// This is the smallest possible ITakeButtonState, so each input of the rule can be set
        /// straight from the test data.
        /// </summary>
        private sealed class TakeState : ITakeButtonState
        {
            public long PendingWinningCoins { get; set; }
            public bool IsClaimInProgress { get; set; }
            public bool IsHiddenByLayout { get; set; }
        }

        /// <summary>
        /// Wheel 0 maps to the last slot, 9, and each other wheel number in the rows maps to slot n
        /// - 1, for example 5 to 4.
        /// </summary>
        [Theory]
        [InlineData(0, 9)]
        [InlineData(1, 0)]
        [InlineData(5, 4)]
        [InlineData(9, 8)]
        public void WheelNumberMap_maps_wheel_numbers_to_table_slots_and_back(int wheel, int slot)
        {
            Assert.True(WheelNumberMap.IsValid(wheel));
            Assert.Equal(slot, WheelNumberMap.ToUiIndex(wheel));
            Assert.Equal(wheel, WheelNumberMap.ToWheelNumber(slot));
            // Input out of range in either direction gives Invalid: wheel + 10 is past 9, and -1 -
            // slot is negative.
            Assert.Equal(WheelNumberMap.Invalid, WheelNumberMap.ToUiIndex(wheel + 10));
            Assert.Equal(WheelNumberMap.Invalid, WheelNumberMap.ToWheelNumber(-1 - slot));
            Assert.False(WheelNumberMap.IsValid(-1 - wheel));
        }

        [Fact]
        public void BetCapRule_accepts_up_to_the_cap_and_clamps()
        {
            // A bet is accepted while current plus new stays within the cap: 90 + 10 = 100 is
            // allowed, but 95 + 10 = 105 is not. Clamp cuts 250 down to 100 and leaves 40 as it
            // is.
            Assert.True(BetCapRule.CanPlace(90, 10, 100));
            Assert.False(BetCapRule.CanPlace(95, 10, 100));
            Assert.Equal(100, BetCapRule.Clamp(250, 100));
            Assert.Equal(40, BetCapRule.Clamp(40, 100));
        }

        /// <summary>
        /// Each row gives pending coins, whether a claim is in progress and whether the layout
        /// hides the button, then the expected visible and interactable flags.
        /// </summary>
        [Theory]
        [InlineData(50, false, false, true, true)]
        [InlineData(50, true, false, false, false)]
        [InlineData(50, false, true, false, true)]
        [InlineData(0, false, false, false, false)]
        public void TakeButtonRule_shows_only_an_unclaimed_win(long pending, bool claiming, bool hidden, bool visible, bool interactable)
        {
            // In row three a win hidden by layout is invisible yet still interactable. A claim in
            // progress or zero coins turns both flags off, and a null state is never visible.
            var decision = TakeButtonRule.Evaluate(new TakeState { PendingWinningCoins = pending, IsClaimInProgress = claiming, IsHiddenByLayout = hidden });
            Assert.Equal(visible, decision.IsVisible);
            Assert.Equal(interactable, decision.IsInteractable);
            Assert.False(TakeButtonRule.Evaluate(null).IsVisible);
        }

        [Fact]
        public void SafeAreaCalculator_turns_pixels_into_clamped_anchors()
        {
            // An 800x400 area at (100, 50) on a 1000x500 screen gives min (100/1000, 50/500) =
            // (0.1, 0.1) and max (900/1000, 450/500) = (0.9, 0.9).
            Assert.True(SafeAreaCalculator.TryGetAnchors(new Rect(100, 50, 800, 400), 1000, 500, out Vector2 min, out Vector2 max));
            Assert.Equal(0.1f, min.x, 4);
            Assert.Equal(0.1f, min.y, 4);
            Assert.Equal(0.9f, max.x, 4);
            Assert.Equal(0.9f, max.y, 4);

            // A rect wider than the screen gives x from -0.02 to 1.08, and these are clamped to 0
            // and 1.
            Assert.True(SafeAreaCalculator.TryGetAnchors(new Rect(-20, 0, 1100, 500), 1000, 500, out min, out max));
            Assert.Equal(0f, min.x);
            Assert.Equal(1f, max.x);

            // A screen width of zero fails and leaves the full-screen anchors 0 and 1 in the out
            // values. A rect that starts past the right edge also fails.
            Assert.False(SafeAreaCalculator.TryGetAnchors(new Rect(0, 0, 100, 100), 0, 500, out min, out max));
            Assert.Equal(Vector2.zero, min);
            Assert.Equal(Vector2.one, max);
            Assert.False(SafeAreaCalculator.TryGetAnchors(new Rect(1200, 0, 100, 500), 1000, 500, out min, out max));
            Assert.Equal(Vector2.one, max);
        }

        [Fact]
        public void GameModeConfig_TryGet_rejects_unknown_modes_and_empty_slots()
        {
            // modes holds a real entry at index 0 and an empty one at index 1. TryGet fails on the
            // empty slot, past the end and on negative indexes, and gives null settings when it
            // fails.
            GameModeConfig config = ScriptableObject.CreateInstance<GameModeConfig>();
            var lucky = new GameModeSettings();
            ElroDex.Player.Scenes.Set(config, "modes", new[] { lucky, null });

            Assert.True(config.TryGet(0, out GameModeSettings settings));
            Assert.Same(lucky, settings);
            Assert.False(config.TryGet(1, out settings));
            Assert.False(config.TryGet(2, out settings));
            Assert.False(config.TryGet(-1, out settings));
            Assert.Null(settings);
        }

        [Fact]
        public void GameAccess_FromJson_keeps_every_game_when_the_reply_has_no_flags()
        {
            var parsed = new GameAccess { lt = true, ro = false };
            // With no gameAccess object in the reply every game is allowed, whatever flags the
            // parsed object held. An empty gameAccess with no parsed object still allows game 2.
            GameAccess missing = GameAccess.FromJson("{\"coins\":5}", parsed);
            Assert.True(missing.IsAllowed(0) && missing.IsAllowed(1) && missing.IsAllowed(2));
            Assert.True(GameAccess.FromJson("{\"gameAccess\":{}}", null).IsAllowed(2));

            // When flags are present, the parsed object itself comes back. lt allows game 0, ro
            // false refuses game 1, and games 2 and 3 are refused as well.
            GameAccess given = GameAccess.FromJson("{\"gameAccess\":{\"lt\":true,\"ro\":false}}", parsed);
            Assert.Same(parsed, given);
            Assert.True(given.IsAllowed(0));
            Assert.False(given.IsAllowed(1));
            Assert.False(given.IsAllowed(2));
            Assert.False(given.IsAllowed(3));
        }

        [Fact]
        public void PreviousBet_resolves_number_amount_type_and_list()
        {
            // A numeric betValue wins over bidNumber, a word such as RED falls back to bidNumber,
            // and an empty entry gives -1.
            Assert.Equal(7, new PreviousBetEntry { betValue = "7", bidNumber = 3 }.ResolveNumber());
            Assert.Equal(3, new PreviousBetEntry { betValue = "RED", bidNumber = 3 }.ResolveNumber());
            Assert.Equal(-1, new PreviousBetEntry().ResolveNumber());
            // Amounts round half to even, so 2.5 becomes 2 and 3.5 becomes 4.
            Assert.Equal(2, new PreviousBetEntry { amount = 2.5f }.ResolveAmount());
            Assert.Equal(4, new PreviousBetEntry { amount = 3.5f }.ResolveAmount());
            // An entry with no betType counts as a number bet, as does "number"; any other type
            // does not.
            Assert.True(new PreviousBetEntry().IsNumberBet());
            Assert.True(new PreviousBetEntry { betType = "number" }.IsNumberBet());
            Assert.False(new PreviousBetEntry { betType = "RED" }.IsNumberBet());

            var top = new List<PreviousBetEntry> { new PreviousBetEntry() };
            var nested = new List<PreviousBetEntry> { new PreviousBetEntry() };
            var empty = new List<PreviousBetEntry>();
            // Empty lists are passed over. Top-level bids win over data.bets when bets is empty,
            // data.bids is used when nothing at the top level has entries, and if every list
            // present is empty the result is null.
            Assert.Same(top, new PreviousBetResponse { bets = empty, bids = top, data = new PreviousBetData { bets = nested } }.ResolveBets());
            Assert.Same(nested, new PreviousBetResponse { bets = empty, data = new PreviousBetData { bids = nested } }.ResolveBets());
            Assert.Null(new PreviousBetResponse { data = new PreviousBetData { bets = empty } }.ResolveBets());
            // hasLastBid is read from data, and a missing flag counts as false.
            Assert.True(new PreviousBetResponse { data = new PreviousBetData { hasLastBid = true } }.ResolveHasLastBid());
            Assert.False(new PreviousBetResponse { data = new PreviousBetData() }.ResolveHasLastBid());
        }

        /// <summary>
        /// 9999 is printed as it is. 12,500 becomes 12.5K, 2,500,000 becomes 2.5M, and
        /// 3,000,000,000 becomes 3B with no trailing .0.
        /// </summary>
        [Theory]
        [InlineData(9999, "9999")]
        [InlineData(12500, "12.5K")]
        [InlineData(2500000, "2.5M")]
        [InlineData(3000000000, "3B")]
        public void JalveLinUIManager_FormatNumber_shortens_large_amounts(long value, string shown)
        {
            Assert.Equal(shown, JalveLinUIManager.FormatNumber(value));
        }

        [Fact]
        public void JalveLinUIManager_UpdateLastWinRounds_skips_leading_zeros_and_bad_values()
        {
            // The host is reset before and after the test, so the objects made here don't reach
            // other tests.
            EngineHost.Reset();
            GameObject root = new GameObject("LastWins");
            var slots = new List<TMP_Text>();
            for (int i = 0; i < 4; i++)
            {
                GameObject slot = new GameObject("Win" + i);
                slot.transform.SetParent(root.transform, false);
                slots.Add(slot.AddComponent<TextMeshProUGUI>());
            }
            JalveLinUIManager ui = new GameObject("UI").AddComponent<JalveLinUIManager>();
            // The four text slots are written into the private _lastWinRounds list by its name.
            ElroDex.Player.Scenes.Set(ui, "_lastWinRounds", slots);

            // From 0, 0, 4, 12, 0, 7, 3, 8, the leading zeros are skipped and 12 is dropped as out
            // of range. The later 0 is kept, and filling stops at four slots, so 8 is never shown.
            ui.UpdateLastWinRounds(new[] { 0, 0, 4, 12, 0, 7, 3, 8 });
            Assert.Equal(new[] { "4", "0", "7", "3" }, slots.ConvertAll(t => t.text));

            // A shorter list fills the slots it can and empties the rest.
            ui.UpdateLastWinRounds(new[] { 0, 5 });
            Assert.Equal(new[] { "5", "", "", "" }, slots.ConvertAll(t => t.text));
            EngineHost.Reset();
        }
    }
}
