/*
 * Runs a pixel-scrolling shader effect on a UI Image while spinning is switched on. On first use
 * it swaps the Image's material for a runtime material built from the assigned shader, or from one
 * found by name, and keeps the earlier material so it can be restored on destroy. While spinning,
 * Update advances a texel offset by speed times frame time and pushes it to the material.
 * SetSpinning starts or stops this, and stopping resets the offset to zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElroDex.FunRoller
{
    [RequireComponent(typeof(Image))]
    public class FunRollerDiamondPixelSpin : MonoBehaviour
    {
        [SerializeField] private float pixelsPerSecond = 120f;
        [SerializeField] private float pixelBlockSize = 2f;
        [SerializeField, Range(0f, 1f)] private float effectStrength = 0.72f;
        [SerializeField] private Shader _pixelSpinShader;

        /// <summary>
        /// Property IDs are looked up once for the type, so per-frame SetFloat calls skip string
        /// lookups.
        /// </summary>
        private static readonly int PixelOffsetTexelsId = Shader.PropertyToID("_PixelOffsetTexels");
        private static readonly int PixelBlockSizeId = Shader.PropertyToID("_PixelBlockSize");
        private static readonly int EffectStrengthId = Shader.PropertyToID("_EffectStrength");
        private static readonly int SpriteUvMinMaxId = Shader.PropertyToID("_SpriteUVMinMax");

        private Image targetImage;
        private Material runtimeMaterial;
        private Material originalMaterial;
        private float pixelOffset;
        private bool isSpinning;

        private void Awake()
        {
            EnsureMaterial();
            // Starting stopped also writes a zero offset into the new material.
            SetSpinning(false);
        }

        private void OnEnable()
        {
            EnsureMaterial();
            ApplySpriteUvBounds();
        }

        private void Update()
        {
            if (!isSpinning || runtimeMaterial == null)
            {
                return;
            }

            // Example: at 120 pixels per second and a 0.016 s frame, the offset rises by 1.92
            // texels.
            pixelOffset += pixelsPerSecond * Time.deltaTime;
            runtimeMaterial.SetFloat(PixelOffsetTexelsId, pixelOffset);
        }

        private void OnDisable()
        {
            SetSpinning(false);
        }

        private void OnDestroy()
        {
            // The old material is restored only if the Image still uses ours, so a material that
            // other code assigned later is left in place.
            if (targetImage != null && targetImage.material == runtimeMaterial)
            {
                targetImage.material = originalMaterial;
            }

            if (runtimeMaterial != null)
            {
                // Materials created with new Material are not freed with the component, so the
                // runtime one is destroyed explicitly.
                Destroy(runtimeMaterial);
            }
        }

        public void SetSpinning(bool spinning)
        {
            EnsureMaterial();
            isSpinning = spinning;
            if (!isSpinning)
            {
                // Resetting here makes the next spin start from the unshifted image.
                pixelOffset = 0f;
            }

            if (runtimeMaterial != null)
            {
                runtimeMaterial.SetFloat(PixelOffsetTexelsId, pixelOffset);
            }
        }

        private void EnsureMaterial()
        {
            if (targetImage == null)
            {
                targetImage = GetComponent<Image>();
                // This is captured once, before any swap, so it holds the Image's material from
                // before this component changed it.
                originalMaterial = targetImage.material;
            }

            if (runtimeMaterial != null)
            {
                return;
            }

            Shader shader = _pixelSpinShader;
            if (shader == null)
            {
                shader = Shader.Find("UI/FunRollerDiamondPixelSpin");
            }

            // Without a shader, runtimeMaterial stays null and Update does nothing. The next
            // EnsureMaterial call tries again.
            if (shader == null)
            {
                Debug.LogWarning("[FunRollerDiamondPixelSpin] Shader UI/FunRollerDiamondPixelSpin was not found.");
                return;
            }

            runtimeMaterial = new Material(shader)
            {
                name = "FunRollerDiamondPixelSpin_Runtime",
            };
            // Block size is clamped to at least 1, so 0.5 becomes 1.
            runtimeMaterial.SetFloat(PixelBlockSizeId, Mathf.Max(1f, pixelBlockSize));
            runtimeMaterial.SetFloat(EffectStrengthId, effectStrength);
            targetImage.material = runtimeMaterial;
            ApplySpriteUvBounds();
        }

        private void ApplySpriteUvBounds()
        {
            if (runtimeMaterial == null || targetImage == null || targetImage.sprite == null)
            {
                return;
            }

            Texture texture = targetImage.sprite.texture;
            if (texture == null || texture.width <= 0 || texture.height <= 0)
            {
                return;
            }

            Rect textureRect = targetImage.sprite.textureRect;
            // Example: a 64x32 rect at (128, 0) in a 256x256 texture gives (0.5, 0, 0.75, 0.125),
            // the sprite's rectangle as fractions of the texture.
            Vector4 uvMinMax = new Vector4(
                textureRect.xMin / texture.width,
                textureRect.yMin / texture.height,
                textureRect.xMax / texture.width,
                textureRect.yMax / texture.height);

            runtimeMaterial.SetVector(SpriteUvMinMaxId, uvMinMax);
            // Re-sending these values on enable picks up field changes made while the component
            // was disabled.
            runtimeMaterial.SetFloat(PixelBlockSizeId, Mathf.Max(1f, pixelBlockSize));
            runtimeMaterial.SetFloat(EffectStrengthId, effectStrength);
        }
    }
}
