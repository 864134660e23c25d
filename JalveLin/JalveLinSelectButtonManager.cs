/*
 * Wires each spawned stake button to the bet panel: the panel calls Initialize right after
 * instantiating it, and Start later connects the click.
 */
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.JalveLin
{
    /// <summary>
    /// One stake button; it forwards its index to the owning JalveLinSelectBetManager.
    /// </summary>
    public class JalveLinSelectButtonManager : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("selectBetManager")] private JalveLinSelectBetManager _selectBetManager;
        [SerializeField, FormerlySerializedAs("btn")] private Button _btn;
        [SerializeField, FormerlySerializedAs("betAmountText")] private Text _betAmountText;
        [SerializeField, FormerlySerializedAs("index")] private int _index;

        void Start()
        {
            // The lambda reads _index at click time, so it uses the value set by Initialize, which
            // runs before Start.
            _btn.onClick.AddListener(() => selectButton(_index));
        }

        /// <summary>
        /// Sets the owner, index and label; the label is skipped when no text component is
        /// assigned.
        /// </summary>
        public void Initialize(JalveLinSelectBetManager owner, int index, string label)
        {
            _selectBetManager = owner;
            _index = index;
            if (_betAmountText != null)
            {
                _betAmountText.text = label;
            }
        }

        public void selectButton(int index)
        {
            SoundManager.instance.PlayClick();
            _selectBetManager.selectButton(index);
        }
    }
}
