/*
 * Spins a prize wheel to a result chosen elsewhere and then plays the result effects. Spin
 * consumes the index stored in WheelResultVal and starts two Awaitables without awaiting them. One
 * turns the outer rim to the slot for that index. The other flips the center image and spins a
 * sibling "Sphere", landing it on a joker or non-joker face. When the rim stops, the code tells
 * the bet manager to blink the winning button, starts the broach, title and star blinking, reports
 * SpinCompleted, and picks the win or no-win sound from the submitted bets; the blinking stops 3.5
 * seconds later.
 */
using UnityEngine.Serialization;
using System;
using System.Threading;
using EasyUI.Toast;
using ElroDex.Core;
using ElroDex.Interfaces;
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace ElroDex.JalveLin
{
    public class JalveLinWheelManager : MonoBehaviour
    {
        [Header("Wheel Outer Rim Settings")]
        [SerializeField, FormerlySerializedAs("wheelOuterRimObject")]
        private GameObject _wheelOuterRimObject;

        [SerializeField, FormerlySerializedAs("wheelOuterRimOffset")]
        private float _wheelOuterRimOffset = 0f;

        [SerializeField, FormerlySerializedAs("wheelOuterRimSpinDuration")]
        private float _wheelOuterRimSpinDuration = 4f;

        [SerializeField, HideInInspector, FormerlySerializedAs("wheelResultVal")]
        private int _wheelResultVal = -1;

        [Header("Custom Sound")]
        [SerializeField] private AudioClip customSpinSound;
        [Tooltip("Win jingle for JalveLin / JalveLin1. Falls back to the shared SoundManager clip when empty.")]
        [SerializeField] private AudioClip winSound;

        [SerializeField, FormerlySerializedAs("broachNormalSprite")]
        private Sprite _broachNormalSprite;

        [Header("Blinking Broach Settings")]
        [SerializeField, FormerlySerializedAs("broachImage")]
        private Image _broachImage;

        [SerializeField, FormerlySerializedAs("broachBlinkSprite")]
        private Sprite _broachBlinkSprite;

        [SerializeField, FormerlySerializedAs("blinkSpeed")]
        private float _blinkSpeed = 0.2f;

        [Header("Blinking JalveLin Title")]
        [SerializeField, FormerlySerializedAs("jalveLinImage")]
        private Image _jalveLinImage;

        [SerializeField, FormerlySerializedAs("jalveLinNormal")]
        private Sprite _jalveLinNormal;

        [SerializeField, FormerlySerializedAs("jalveLinBlink")]
        private Sprite _jalveLinBlink;

        [SerializeField, FormerlySerializedAs("funBlinkSpeed")]
        private float _funBlinkSpeed = 0.4f;

        /// <summary>
        /// Current phase of each InvokeRepeating toggle; both are reset to false whenever the
        /// blinking stops, so the next blink starts by showing the blink sprite.
        /// </summary>
        private bool isBlinkOn = false;
        private bool isFunBlinkOn = false;

        [Header("Stars Blink Animation")]
        [SerializeField, FormerlySerializedAs("starsParent")]
        private Transform _starsParent;

        [SerializeField, FormerlySerializedAs("starBlinkSpeed")]
        private float _starBlinkSpeed = 1.5f;

        [SerializeField, FormerlySerializedAs("starMaxScale")]
        private float _starMaxScale = 1.4f;

        /// <summary>
        /// Cancels the star pulse loop; StopStarBlink disposes it and sets it back to null.
        /// </summary>
        private CancellationTokenSource _starBlinkCts;
        private Transform[] _stars;
        /// <summary>
        /// Per-star phase offsets in seconds, so the stars do not pulse in step.
        /// </summary>
        private float[] _starOffsets;

        [Header("Center Image Animation Settings")]
        [SerializeField, FormerlySerializedAs("centerImageComponent")]
        private Image _centerImageComponent;
        [SerializeField, FormerlySerializedAs("centerImageSpinDuration")]
        private float _centerImageSpinDuration = 4f;
        [SerializeField, FormerlySerializedAs("trunkSprite")]
        private Sprite _trunkSprite;
        [SerializeField, FormerlySerializedAs("jokerSprite")]
        private Sprite _jokerSprite;
        [SerializeField, FormerlySerializedAs("oneXSprite")]
        private Sprite _oneXSprite;

        [Header("Sphere Final Face Angles (Y axis)")]
        [SerializeField, FormerlySerializedAs("sphereJokerFinalY")]
        private float _sphereJokerFinalY = -175f;
        [SerializeField, FormerlySerializedAs("sphereOtherFinalY")]
        private float _sphereOtherFinalY = -150f;

        [SerializeField, HideInInspector, FormerlySerializedAs("isJokerRound")]
        private bool _isJokerRound = false;

        /// <summary>
        /// Set from outside before calling Spin; the value is cleared to -1 as soon as a spin
        /// starts.
        /// </summary>
        public int WheelResultVal
        {
            get => _wheelResultVal;
            set => _wheelResultVal = value;
        }

        public bool IsJokerRound
        {
            get => _isJokerRound;
            set => _isJokerRound = value;
        }
        /// <summary>
        /// Cancels the running center image animation; it is replaced on each Spin and cancelled on
        /// disable and destroy.
        /// </summary>
        private CancellationTokenSource _centerAnimationCts;

        private void OnEnable()
        {
            // Stops blink toggles left pending from before the object was disabled.
            CancelInvoke(nameof(ToggleBlink));
            CancelInvoke(nameof(ToggleJalveLinBlink));

            // Rebuilds the star list on each enable from the current children of _starsParent,
            // with a random 0–10 s phase offset for each star.
            if (_starsParent != null)
            {
                int childCount = _starsParent.childCount;
                _stars = new Transform[childCount];
                _starOffsets = new float[childCount];
                for (int i = 0; i < childCount; i++)
                {
                    _stars[i] = _starsParent.GetChild(i);
                    _starOffsets[i] = Random.Range(0f, 10f);
                }
            }
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(ToggleBlink));
            CancelInvoke(nameof(ToggleJalveLinBlink));
            // Disabling cancels the center animation and resets the stars, but the rim loop and
            // the delayed blink stop wait only on destroyCancellationToken.
            CancelAndDispose(ref _centerAnimationCts);
            StopStarBlink();
        }

        private void OnDestroy()
        {
            CancelAndDispose(ref _centerAnimationCts);
            CancelAndDispose(ref _starBlinkCts);
        }

        private bool isSpinning = false;
        /// <summary>
        /// Joker flag copied at spin start and read by RunCenterImageAnimation.
        /// </summary>
        private bool _jokerRoundCache = false;

        public void Spin()
        {
            // A spin needs a pending result and no rim spin in progress; otherwise the call does
            // nothing and the pending value is kept.
            if (_wheelResultVal >= 0 && !isSpinning)
            {
                int winningIndex = _wheelResultVal;
                // The value is consumed before the range check, so an out-of-range index is
                // discarded after the error is logged.
                _wheelResultVal = -1;

                if (winningIndex < WheelNumberMap.Min || winningIndex > WheelNumberMap.Max)
                {
                    Debug.LogError("Index must be 0-9!");
                    return;
                }

                // Stops any broach blinking left from the previous result and shows the normal
                // sprite while the wheel turns.
                CancelInvoke(nameof(ToggleBlink));
                if (_broachImage != null && _broachNormalSprite != null)
                {
                    _broachImage.sprite = _broachNormalSprite;
                }
                isBlinkOn = false;

                _jokerRoundCache = _isJokerRound;

                if (_centerImageComponent != null)
                {
                    // Cancels the previous center animation before starting a new one, so two
                    // loops never write to the same image.
                    CancelAndDispose(ref _centerAnimationCts);
                    _centerAnimationCts = NewLinkedCts();
                    SpinCenterImageAnimation(_centerAnimationCts.Token);
                }

                // Not awaited; because an async method runs until its first await, isSpinning is
                // already true when Spin returns.
                SpinWheelAnimation(winningIndex);
            }
        }

        private static void CancelAndDispose(ref CancellationTokenSource cts)
        {
            // Clears the field before cancelling, so any code that reads it afterwards sees null
            // instead of a disposed source.
            CancellationTokenSource local = cts;
            cts = null;
            if (local == null) return;

            // Cancel on a disposed source throws ObjectDisposedException, which is ignored here.
            try { local.Cancel(); }
            catch (ObjectDisposedException) { }
            local.Dispose();
        }

        private CancellationTokenSource NewLinkedCts()
        {
            // Linked to destroyCancellationToken, so destroying the object also cancels every loop
            // started with this source.
            return CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
        }

        async Awaitable SpinWheelAnimation(int winningIndex)
        {
            if (isSpinning) return;
            isSpinning = true;

            if (_wheelOuterRimObject)
            {
                // eulerAngles.z lies in [0, 360), so startZ is the rim's current angle in that
                // range.
                float startZ = _wheelOuterRimObject.transform.eulerAngles.z % 360f;
                // Each slot is 36 degrees wide; index 3 gives landingZ 108.
                float landingZ = winningIndex * 36f;

                // Five full turns below the landing angle: for index 3, targetZ is 108 - 1800 =
                // -1692, which faces the same way as 108, so the rim turns toward decreasing Z.
                float targetZ = landingZ - 1800f;
                if (targetZ > startZ) targetZ -= 360f;

                float elapsedTime = 0f;

                if (SoundManager.instance != null)
                {
                    if (customSpinSound != null)
                    {
                        SoundManager.instance.PlayCustomSpinner(customSpinSound);
                    }
                    else
                    {
                        SoundManager.instance.PlaySpinner();
                    }
                }

                try
                {
                    while (elapsedTime < _wheelOuterRimSpinDuration)
                    {
                        elapsedTime += Time.deltaTime;
                        float progress = elapsedTime / _wheelOuterRimSpinDuration;
                        // Cubic ease-out: at half the duration the rim has covered 1 - 0.5³ =
                        // 87.5% of the distance. On the last frame progress can pass 1, and
                        // Mathf.Lerp clamps the overshoot.
                        float easeProgress = 1f - Mathf.Pow(1f - progress, 3f);
                        float currentZ = Mathf.Lerp(startZ, targetZ, easeProgress);
                        _wheelOuterRimObject.transform.rotation = Quaternion.Euler(0f, 0f, currentZ);
                        await Awaitable.NextFrameAsync(destroyCancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the method returns early, skipping the sound stop, the
                    // result effects and the sound for the result.
                    isSpinning = false;
                    return;
                }

                if (SoundManager.instance != null)
                {
                    if (customSpinSound != null)
                    {
                        SoundManager.instance.StopCustomSpinner(customSpinSound);
                    }
                    else
                    {
                        SoundManager.instance.StopSpinner();
                    }
                }
                // Snaps to the exact slot angle to remove the error left by the last frame step;
                // if _wheelOuterRimObject is unset, none of the rotation runs and the result is
                // handled at once.
                _wheelOuterRimObject.transform.rotation = Quaternion.Euler(0f, 0f, landingZ);
            }

            isSpinning = false;
            Debug.Log("Wheel Result = " + winningIndex);

            if (JalveLinBetManager.instance != null)
            {
                JalveLinBetManager.instance.StartWinningButtonBlink(winningIndex);
            }

            CancelInvoke(nameof(ToggleBlink));
            CancelInvoke(nameof(ToggleJalveLinBlink));

            // Both toggles fire immediately, then every _blinkSpeed and _funBlinkSpeed seconds,
            // until StopBlinkingAfterDelay cancels them.
            InvokeRepeating(nameof(ToggleBlink), 0f, _blinkSpeed);
            InvokeRepeating(nameof(ToggleJalveLinBlink), 0f, _funBlinkSpeed);

            // Resets any earlier star loop so only one loop scales the stars at a time.
            StopStarBlink();
            if (_starsParent != null)
            {
                _starBlinkCts = NewLinkedCts();
                RunStarBlink(_starBlinkCts.Token);
            }

            StopBlinkingAfterDelay(3.5f);

            if (JalveLinManager.instance != null)
            {
                JalveLinManager.instance.SpinCompleted();
            }

            // Bets are stored by UI number, so the wheel index is mapped before it is compared
            // with bidNumber.
            int uiIndex = WheelNumberMap.ToUiIndex(winningIndex);
            bool playerWon = false;
            if (JalveLinBetManager.instance != null && JalveLinBetManager.instance.SubmittedBetData != null)
            {
                // The player counts as a winner if any submitted bet matches; with no bet manager
                // or no submitted bets, playerWon stays false and the no-win sound plays.
                playerWon = JalveLinBetManager.instance.SubmittedBetData.Exists(b => b.bidNumber == uiIndex);
            }

            if (SoundManager.instance != null)
            {
                if (playerWon)
                {
                    if (winSound != null)
                    {
                        SoundManager.instance.PlaySound(winSound);
                    }
                    else
                    {
                        SoundManager.instance.PlayRoundOverWithWin();
                    }
                }
                else
                {
                    SoundManager.instance.PlayRoundOverWithoutWin();
                }
            }
        }

        async Awaitable StopBlinkingAfterDelay(float delay)
        {
            // The delay is not tied to a particular spin; only destroying the object cancels it,
            // in which case no sprite is restored.
            try { await Awaitable.WaitForSecondsAsync(delay, destroyCancellationToken); }
            catch (OperationCanceledException) { return; }

            CancelInvoke(nameof(ToggleBlink));
            CancelInvoke(nameof(ToggleJalveLinBlink));

            if (_broachImage != null && _broachNormalSprite != null)
            {
                _broachImage.sprite = _broachNormalSprite;
            }
            if (_jalveLinImage != null && _jalveLinNormal != null)
            {
                _jalveLinImage.sprite = _jalveLinNormal;
            }
            isBlinkOn = false;
            isFunBlinkOn = false;

            StopStarBlink();
        }

        private void StopStarBlink()
        {
            CancelAndDispose(ref _starBlinkCts);
            // Scales every star back to 1 so a cancelled pulse does not leave stars enlarged.
            if (_stars != null)
            {
                for (int i = 0; i < _stars.Length; i++)
                {
                    if (_stars[i] != null)
                    {
                        _stars[i].localScale = Vector3.one;
                    }
                }
            }
        }

        async Awaitable RunStarBlink(CancellationToken token)
        {
            if (_stars == null) return;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    for (int i = 0; i < _stars.Length; i++)
                    {
                        if (_stars[i] == null) continue;
                        // PingPong over 1 makes each full rise and fall take 2 / _starBlinkSpeed
                        // seconds, about 1.33 s at 1.5. A value of 0.3 gives scale 1 + 0.4 × 0.3 =
                        // 1.12 with _starMaxScale at 1.4.
                        float pingpong = Mathf.PingPong((Time.time + _starOffsets[i]) * _starBlinkSpeed, 1f);
                        float scale = Mathf.Lerp(1f, _starMaxScale, pingpong);
                        _stars[i].localScale = new Vector3(scale, scale, scale);
                    }
                    // Cancellation throws here and is caught below, which ends the loop.
                    await Awaitable.NextFrameAsync(token);
                }
            }
            catch (OperationCanceledException) { }
        }

        async Awaitable SpinCenterImageAnimation(CancellationToken token)
        {
            // Wraps the animation so cancellation ends it quietly instead of surfacing from an
            // unawaited call.
            try { await RunCenterImageAnimation(token); }
            catch (OperationCanceledException) { }
        }

        async Awaitable RunCenterImageAnimation(CancellationToken token)
        {
            float elapsedTime = 0f;
            int spriteIndex = 0;

            bool isJoker    = _jokerRoundCache;

            // The first flip shows index 1. The non-joker sequence is therefore 1x, trunk, trunk,
            // 1x and so on, ending on trunk after the loop, while a joker round shows only the
            // joker sprite.
            Sprite[] spriteCycle = isJoker
                ? new Sprite[] { _jokerSprite, _jokerSprite, _jokerSprite }
                : new Sprite[] { _trunkSprite, _oneXSprite, _trunkSprite };

            _centerImageComponent.gameObject.transform.rotation = Quaternion.identity;
            _centerImageComponent.gameObject.transform.localScale = Vector3.one;
            _centerImageComponent.sprite = isJoker ? _jokerSprite : _trunkSprite;

            // The sphere is looked up by name among the center image's siblings; without one, only
            // the flip animation runs.
            Transform sphereTransform = _centerImageComponent.gameObject.transform.parent.Find("Sphere");
            float sphereCurrentY = 0f;

            if (sphereTransform != null)
                SetSphereY(sphereTransform, 0f);

            int   baseFlipCount     = 30;
            // With the default 4 s duration, baseFlipTime is about 0.133 s.
            float baseFlipTime      = _centerImageSpinDuration / baseFlipCount;
            float spriteDisplayElapsed = 0f;
            bool  hasSwitchedSprite    = false;

            while (elapsedTime < _centerImageSpinDuration)
            {
                elapsedTime          += Time.deltaTime;
                spriteDisplayElapsed += Time.deltaTime;

                float timeProgress = elapsedTime / _centerImageSpinDuration;

                // Each flip lasts from 0.3× to 3× baseFlipTime, about 0.04 s to 0.4 s by default.
                // The squared progress keeps the flips fast early on and slows them sharply near
                // the end.
                float currentIntervalTime = Mathf.Lerp(
                    baseFlipTime * 0.3f,
                    baseFlipTime * 3.0f,
                    Mathf.Pow(timeProgress, 2f)
                );

                float normalizedProgress = Mathf.Clamp01(
                    spriteDisplayElapsed / Mathf.Max(currentIntervalTime, 0.01f)
                );

                float scale_x;

                // The first half of each flip squeezes the image horizontally to zero, and the
                // second half widens it again. The sprite changes exactly once at the midpoint,
                // when the image is edge-on.
                if (normalizedProgress < 0.5f)
                {
                    scale_x           = Mathf.Lerp(1f, 0f, normalizedProgress * 2f);
                    // Re-arms the sprite switch for the next flip once the timer has wrapped back
                    // into the first half.
                    hasSwitchedSprite = false;
                }
                else
                {
                    scale_x = Mathf.Lerp(0f, 1f, (normalizedProgress - 0.5f) * 2f);

                    if (!hasSwitchedSprite)
                    {
                        hasSwitchedSprite = true;
                        spriteIndex++;
                        Sprite nextSprite = spriteCycle[spriteIndex % spriteCycle.Length];
                        if (nextSprite != null)
                            _centerImageComponent.sprite = nextSprite;
                    }
                }

                _centerImageComponent.gameObject.transform.localScale = new Vector3(scale_x, 1f, 1f);

                if (sphereTransform != null)
                {
                    // The sphere slows from 1200 to 15 degrees per second along the same squared
                    // curve, turning toward negative Y.
                    float sphereYSpeed = Mathf.Lerp(1200f, 15f, Mathf.Pow(timeProgress, 2f));
                    sphereCurrentY -= sphereYSpeed * Time.deltaTime;
                    SetSphereY(sphereTransform, sphereCurrentY);
                }

                // Restarts the flip timer once an interval is over; the next frame then begins a
                // new shrink phase.
                if (spriteDisplayElapsed >= currentIntervalTime)
                    spriteDisplayElapsed = 0f;

                _centerImageComponent.gameObject.transform.rotation = Quaternion.identity;

                await Awaitable.NextFrameAsync(token);
            }

            _centerImageComponent.gameObject.transform.rotation = Quaternion.identity;
            _centerImageComponent.gameObject.transform.localScale = Vector3.one;
            _centerImageComponent.sprite = isJoker ? _jokerSprite : _trunkSprite;

            if (sphereTransform != null)
            {
                float exactFinalY = isJoker ? _sphereJokerFinalY : _sphereOtherFinalY;

                // Picks a target at least one full turn past the sphere's current angle. For
                // example, at currentY -2500 the count is floor(6.94) + 1 = 7 and the target is
                // -2520 - 150 = -2670. The while loop keeps the target below the current angle.
                float fullRotations     = Mathf.Floor(Mathf.Abs(sphereCurrentY) / 360f) + 1f;
                float finalTargetY      = -(fullRotations * 360f) + exactFinalY;
                while (finalTargetY > sphereCurrentY) finalTargetY -= 360f;

                Debug.Log(
                    $"[Sphere] joker={isJoker} | " +
                    $"currentY={sphereCurrentY:F1} | " +
                    $"finalTargetY={finalTargetY:F1} | " +
                    $"exactFinalY={exactFinalY}"
                );

                await SmoothLandSphere(sphereTransform, sphereCurrentY, finalTargetY, 0.7f, exactFinalY, token);
                // After the landing, the exact angle is set again three frames later.
                await Awaitable.NextFrameAsync(token);
                await Awaitable.NextFrameAsync(token);
                await Awaitable.NextFrameAsync(token);
                SetSphereY(sphereTransform, exactFinalY);
                Debug.Log($"[Sphere] FORCE SET to exactFinalY={exactFinalY}");
            }
        }

        private void SetSphereY(Transform t, float yAngle)
        {
            // Writes the whole local rotation, so any X or Z tilt on the sphere is replaced by a
            // pure Y-axis turn.
            t.localRotation = Quaternion.AngleAxis(yAngle, Vector3.up);
        }

        async Awaitable SmoothLandSphere(
            Transform sphereTransform,
            float fromY,
            float toY,
            float duration,
            float exactFinalY,
            CancellationToken token)
        {
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float progress = Mathf.Clamp01(elapsed / duration);

                // Same cubic ease-out as the rim. Progress is clamped here, so the last step lands
                // on toY. The hard set below then replaces it with exactFinalY, which faces the
                // same way: -2670 + 7 × 360 = -150.
                float t        = 1f - Mathf.Pow(1f - progress, 3f);
                float currentY = Mathf.Lerp(fromY, toY, t);

                SetSphereY(sphereTransform, currentY);

                await Awaitable.NextFrameAsync(token);
            }

            // Leaves the angle in the -180 to 180 range instead of a large accumulated negative
            // value.
            SetSphereY(sphereTransform, exactFinalY);
            Debug.Log($"[Sphere] SmoothLand done → hard set to {exactFinalY}");
        }

        private void ToggleBlink()
        {
            if (_broachImage == null) return;
            // Alternates between the blink and normal sprites; the first call after a reset shows
            // the blink sprite.
            _broachImage.sprite = isBlinkOn ? _broachNormalSprite : _broachBlinkSprite;
            isBlinkOn = !isBlinkOn;
        }

        private void ToggleJalveLinBlink()
        {
            if (_jalveLinImage == null) return;
            // Same alternation for the title image, driven by its own timer and phase flag.
            _jalveLinImage.sprite = isFunBlinkOn ? _jalveLinNormal : _jalveLinBlink;
            isFunBlinkOn = !isFunBlinkOn;
        }
    }
}
