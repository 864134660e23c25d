/*
 * Spins the object about its local Y axis and, while it spins, cross-fades its look between the
 * configured textures. Start clones the renderer's shared material into two materials stacked on
 * the renderer. The first shows the current texture and the second the incoming one. Each frame
 * Update advances the spin, then the switch timer, then the fade, in that order. _currentTex,
 * _nextTex and _fadeProgress link the switch step to the fade step, and StopSpin slows the spin to
 * rest before snapping back to a single texture.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ElroDex.JalveLin
{
    public class SphereBallRotate : MonoBehaviour
    {
        [Header("3 Ball Textures")]
        [SerializeField, FormerlySerializedAs("ballTextures")]
        private Texture2D[] _ballTextures = new Texture2D[3];

        /// <summary>
        /// Speeds are in degrees per second, since Rotate takes degrees; at 180 with a deceleration
        /// of 120, a stop takes 1.5 seconds.
        /// </summary>
        [Header("Spin Settings")]
        [SerializeField, FormerlySerializedAs("spinSpeed")]   private float _spinSpeed   = 180f;
        [SerializeField, FormerlySerializedAs("deceleration")] private float _deceleration = 120f;

        [Header("Texture Switch (while spinning)")]
        [SerializeField, FormerlySerializedAs("switchInterval")] private float _switchInterval = 2.5f;
        [SerializeField, FormerlySerializedAs("fadeDuration")]   private float _fadeDuration   = 0.5f;

        private Renderer _rend;
        private Material _matA;
        private Material _matB;

        private float _currentSpeed;
        private bool  _isSpinning;
        private bool  _isStopping;
        private int   _currentTex;
        /// <summary>
        /// Starts at 1 to match texture 1, which Start puts on _matB.
        /// </summary>
        private int   _nextTex = 1;

        private static readonly int TexID   = Shader.PropertyToID("_MainTex");
        private static readonly int ColorID = Shader.PropertyToID("_Color");

        private float _switchTimer;
        /// <summary>
        /// A value of 1 means no fade is running, and values from 0 up to 1 mean a fade is in
        /// progress.
        /// </summary>
        private float _fadeProgress = 1f;

        void Start()
        {
            _rend = GetComponent<Renderer>();
            _matA = new Material(_rend.sharedMaterial);
            _matB = new Material(_rend.sharedMaterial);
            _matA.SetTextureOffset(TexID, Vector2.zero); _matA.SetTextureScale(TexID, Vector2.one);
            _matB.SetTextureOffset(TexID, Vector2.zero); _matB.SetTextureScale(TexID, Vector2.one);
            SetTexToMat(_matA, 0); SetTexToMat(_matB, 1);
            _rend.materials = new[] { _matA, _matB };
            // This gives _matA full alpha and hides _matB until a fade begins.
            ApplyBlend(1f);
        }

        void Update()
        {
            SpinUpdate();
            SwitchUpdate();
            FadeUpdate();
        }

        /// <summary>
        /// Both materials were created by this component with new Material, so it destroys them
        /// itself.
        /// </summary>
        void OnDestroy()
        {
            if (_matA != null) Destroy(_matA);
            if (_matB != null) Destroy(_matB);
        }

        public void StartSpin() { _isSpinning = true; _isStopping = false; _currentSpeed = _spinSpeed; }
        public void StopSpin()  { if (!_isSpinning) return; _isStopping = true; }

        /// <summary>
        /// An out-of-range index is ignored, and setting progress to 1 cancels any running fade.
        /// </summary>
        public void ShowTexture(int index)
        {
            if (index < 0 || index >= _ballTextures.Length) return;
            _currentTex  = index;
            _fadeProgress = 1f;
            SetTexToMat(_matA, index);
            _matA.SetTextureOffset(TexID, Vector2.zero);
            _matA.SetTextureScale(TexID, Vector2.one);
            ApplyBlend(1f);
        }

        private void SpinUpdate()
        {
            if (_isSpinning && !_isStopping)
                transform.Rotate(0, _currentSpeed * Time.deltaTime, 0, Space.Self);
            else if (_isStopping) {
                _currentSpeed -= _deceleration * Time.deltaTime;
                _currentSpeed = Mathf.Max(_currentSpeed, 0f);
                transform.Rotate(0, _currentSpeed * Time.deltaTime, 0, Space.Self);
                // _currentTex only moves forward when a fade completes, so stopping mid-fade snaps
                // back to the old texture.
                if (_currentSpeed <= 0f) { _isSpinning = false; _isStopping = false; ShowTexture(_currentTex); }
            }
        }

        private void SwitchUpdate()
        {
            if (!_isSpinning) return;
            _switchTimer += Time.deltaTime;
            // The index wraps, so with 3 textures 2 goes to 0. Max(...,1) keeps the modulo from
            // dividing by zero when the array is empty.
            if (_switchTimer >= _switchInterval) { _switchTimer = 0f; StartFade((_currentTex + 1) % Mathf.Max(_ballTextures.Length, 1)); }
        }

        private void FadeUpdate()
        {
            if (_fadeProgress >= 1f) return;
            // With a duration of 0.5 and a deltaTime of 0.1, progress rises by 0.2 per frame and
            // finishes in five frames.
            _fadeProgress += Time.deltaTime / Mathf.Max(_fadeDuration, 0.01f);
            _fadeProgress  = Mathf.Clamp01(_fadeProgress);
            // _matA holds the old texture and _matB the new one, so _matA's share falls as the
            // fade runs.
            ApplyBlend(1f - _fadeProgress);
            // Once the fade finishes, _matA takes the new texture and becomes the only visible
            // layer.
            if (_fadeProgress >= 1f) { _currentTex = _nextTex; SetTexToMat(_matA, _currentTex); _matA.SetTextureOffset(TexID, Vector2.zero); _matA.SetTextureScale(TexID, Vector2.one); ApplyBlend(1f); }
        }

        private void ApplyBlend(float t)
        {
            _matA.SetColor(ColorID, new Color(1, 1, 1, t));
            _matB.SetColor(ColorID, new Color(1, 1, 1, 1f - t));
        }

        private void StartFade(int toIndex)
        {
            // With a single texture, (0+1)%1 is 0, so no fade ever starts.
            if (toIndex == _currentTex) return;
            _nextTex = toIndex;
            _fadeProgress = 0f;
            SetTexToMat(_matB, toIndex);
            _matB.SetTextureOffset(TexID, Vector2.zero);
            _matB.SetTextureScale(TexID, Vector2.one);
        }

        private void SetTexToMat(Material mat, int index)
        {
            // A null slot or a bad index leaves the material's current texture in place.
            if (_ballTextures == null || index < 0 || index >= _ballTextures.Length) return;
            if (_ballTextures[index] != null) mat.SetTexture(TexID, _ballTextures[index]);
        }
    }
}
