using UnityEngine;

namespace ElroDex.Interfaces
{
    /// <summary>
    /// Converts a Unity <see cref="Screen.safeArea"/> rect (in device pixels) into RectTransform
    /// anchors relative to the full screen.
    /// </summary>
    public static class SafeAreaCalculator
    {
        /// <returns><c>true</c> when the computed anchors describe a usable rect.</returns>
        public static bool TryGetAnchors(Rect safeArea, float screenWidth, float screenHeight,
            out Vector2 anchorMin, out Vector2 anchorMax)
        {
            anchorMin = Vector2.zero;
            anchorMax = Vector2.one;

            // A zero or negative screen size would divide by zero, so the full-screen anchors set
            // above are kept.
            if (screenWidth <= 0f || screenHeight <= 0f)
                return false;

            // Pixel edges become 0..1 fractions, e.g. xMin 44 on a 1170-wide screen gives about
            // 0.038.
            var min = new Vector2(safeArea.xMin / screenWidth, safeArea.yMin / screenHeight);
            var max = new Vector2(safeArea.xMax / screenWidth, safeArea.yMax / screenHeight);

            // Clamping keeps anchors inside the screen even if the reported safe area pokes past
            // its edges.
            min.x = Mathf.Clamp01(min.x);
            min.y = Mathf.Clamp01(min.y);
            max.x = Mathf.Clamp01(max.x);
            max.y = Mathf.Clamp01(max.y);

            // An empty or inverted rect after clamping is rejected and the defaults stay in place.
            if (max.x <= min.x || max.y <= min.y)
                return false;

            anchorMin = min;
            anchorMax = max;
            return true;
        }
    }
}
