/*
 * Stake picker panel: it builds one button per configured amount, holds the chosen amount in
 * betValue, and saves it to PlayerPrefs on each label refresh so the choice survives restarts. The
 * plus and minus steps walk the amount list in order, treating its first entry as the minimum and
 * its last as the maximum. The list is therefore expected to be ascending and non-empty.
 */
using System.Collections.Generic;
using ElroDex.Core;
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.JalveLin
{
    public class JalveLinSelectBetManager : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("betLabel")] private Text _betLabel;
        [SerializeField, FormerlySerializedAs("betAmount")] private int[] _betAmount;
        [SerializeField, FormerlySerializedAs("wheelManager")] private JalveLinWheelManager _wheelManager;
        [SerializeField, FormerlySerializedAs("playManager")] private JalveLinManager _playManager;
        [SerializeField, FormerlySerializedAs("errorText")] private Text _errorText;
        [SerializeField, FormerlySerializedAs("greenBtn")] private Sprite _greenBtn;
        [SerializeField, FormerlySerializedAs("yellowBtn")] private Sprite _yellowBtn;
        [SerializeField, FormerlySerializedAs("selectBetButton")] private Button _selectBetButton;
        [SerializeField, FormerlySerializedAs("betButtons")] private List<Button> _betButtons = new List<Button>();
        [SerializeField, FormerlySerializedAs("buttonParent")] private Transform _buttonParent;

        internal int betValue;


        void Start()
        {
            // Each spawned button receives its array index, which it later passes back through
            // selectButton. The saved amount defaults to 1 and is not checked against the list.
            for (int i = 0; i < _betAmount.Length; i++)
            {
                Button newBetButton = Instantiate(_selectBetButton, _buttonParent);
                newBetButton.GetComponent<JalveLinSelectButtonManager>().Initialize(this, i, _betAmount[i].ToString());
                _betButtons.Add(newBetButton);
            }
            betValue = PlayerPrefs.GetInt(PrefsKeys.JalveLinChipAmount, 1);

            UpdateBetLabel();
        }

        private void OnEnable()
        {
            _errorText.text = "";
        }

        /// <summary>
        /// Resets every button to the yellow sprite, then marks the chosen index green; an index
        /// outside _betAmount throws.
        /// </summary>
        public void selectButton(int index)
        {
            Debug.Log("Selected Button Index: " + index);
            betValue = _betAmount[index];

            UpdateBetLabel();
            for (int i = 0; i < _betButtons.Count; i++)
            {
                _betButtons[i].GetComponent<Image>().sprite = _yellowBtn;
            }
            _betButtons[index].GetComponent<Image>().sprite = _greenBtn;
        }

        /// <summary>
        /// With amounts 10, 50, 100: from 50 it selects index 2 and shows 100, and from 100 it
        /// stays at 100. A saved value below 10 jumps to 10 without a highlight, and a value
        /// between entries, such as 75, jumps to the maximum.
        /// </summary>
        public void IncreaseBet()
        {
            SoundManager.instance.PlayClick();
            var minimumBet = _betAmount[0];
            var maximumBet = _betAmount[_betAmount.Length - 1];

            if (betValue < minimumBet)
            {
                betValue = minimumBet;
                UpdateBetLabel();
                return;
            }

            for (int i = 0; i < _betAmount.Length; i++)
            {
                if (betValue == _betAmount[i])
                {
                    if (i < _betAmount.Length - 1)
                    {
                        selectButton(i + 1);
                        betValue = _betAmount[i + 1];
                    }
                    else
                    {
                        betValue = maximumBet;
                    }

                    betValue = Mathf.Min(betValue, maximumBet);
                    UpdateBetLabel();
                    return;
                }
            }

            betValue = maximumBet;
            UpdateBetLabel();
        }

        /// <summary>
        /// Steps to the previous list entry and highlights it, and at or below the minimum it
        /// clamps there. A value not in the list, such as 75, leaves betValue and the label
        /// unchanged.
        /// </summary>
        public void DecreaseBet()
        {
            SoundManager.instance.PlayClick();
            var minimumBet = _betAmount[0];

            if (betValue <= minimumBet)
            {
                betValue = minimumBet;
                UpdateBetLabel();
                return;
            }

            for (int i = 0; i < _betAmount.Length; i++)
            {
                if (betValue == _betAmount[i])
                {
                    if (i > 0)
                    {
                        selectButton(i - 1);
                        betValue = Mathf.Max(_betAmount[i - 1], minimumBet);
                    }
                    else
                    {
                        betValue = minimumBet;
                    }

                    UpdateBetLabel();
                    return;
                }
            }
        }

        public void OK()
        {
            SoundManager.instance.PlayClick();

            gameObject.SetActive(false);
            _errorText.text = "";
        }

        /// <summary>
        /// Every label refresh also writes betValue to PlayerPrefs, so each change made above is
        /// persisted here.
        /// </summary>
        internal void UpdateBetLabel()
        {
            PlayerPrefs.SetInt(PrefsKeys.JalveLinChipAmount, betValue);
            _betLabel.text = betValue.ToString();
        }
    }
}
