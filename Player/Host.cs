// What a player does to the running game: find an object by its path, tap it, type into it, and
// read the screen. Used by Program (typed commands) and by the tests.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ElroDex.Player
{
    public static class Host
    {
        /// <summary>
        /// The object at PATH ("Root/Child/Grandchild"), active or not. A segment "Name#2" is the
        /// second child of that name (as `show` prints same-named siblings). Live roots are searched
        /// in order; an active match wins over an inactive one.
        /// </summary>
        public static GameObject Find(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            string[] parts = path.Trim().Trim('/').Split('/');
            GameObject inactive = null;
            var seen = new Dictionary<string, int>();
            foreach (GameObject root in EngineHost.Roots())
            {
                if (root == null) continue;
                seen.TryGetValue(root.name, out int n);
                seen[root.name] = ++n;
                if (!Matches(parts[0], root.name, n)) continue;
                Transform t = root.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                    t = Child(t, parts[i]);
                if (t == null) continue;
                if (t.gameObject.activeInHierarchy) return t.gameObject;
                if (inactive == null) inactive = t.gameObject;
            }
            return inactive;
        }

        private static Transform Child(Transform parent, string segment)
        {
            var seen = new Dictionary<string, int>();
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                seen.TryGetValue(child.name, out int n);
                seen[child.name] = ++n;
                if (Matches(segment, child.name, n)) return child;
            }
            return null;
        }

        private static bool Matches(string segment, string name, int nth)
        {
            if (segment == name) return nth == 1;
            int hash = segment.LastIndexOf('#');
            return hash > 0 && segment.Substring(0, hash) == name
                && int.TryParse(segment.Substring(hash + 1), out int want) && want == nth;
        }

        /// <summary>
        /// A tap on PATH: the pointer-click handlers of the first object up from it that has one
        /// (Button's onClick among them), as Unity's event system delivers it. Null when done, else
        /// why not.
        /// </summary>
        public static string Click(string path)
        {
            GameObject go = Find(path);
            if (go == null) return "no object " + path;
            if (!go.activeInHierarchy) return path + " is not shown";

            GameObject target = go;
            while (target != null && target.GetComponents<IPointerClickHandler>().Length == 0 && target.GetComponent<Button>() == null)
                target = target.transform.parent != null ? target.transform.parent.gameObject : null;
            if (target == null) return path + " is not clickable";

            GameObject cover = CoveredBy(target);
            if (cover != null) return path + " is covered by " + PathOf(cover);
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable()) return path + " is not interactable";

            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            IPointerClickHandler[] handlers = target.GetComponents<IPointerClickHandler>();
            foreach (IPointerClickHandler handler in handlers)
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
                handler.OnPointerClick(data);
            }
            Button button = target.GetComponent<Button>();
            if (button != null && !handlers.Contains(button))
                button.onClick.Invoke();
            return null;
        }

        /// <summary>Types TEXT into the input field at PATH (replacing what it held).</summary>
        public static string Type(string path, string text)
        {
            GameObject go = Find(path);
            if (go == null) return "no object " + path;
            if (!go.activeInHierarchy) return path + " is not shown";
            InputField field = go.GetComponent<InputField>();
            if (field != null)
            {
                if (!field.IsInteractable()) return path + " is not interactable";
                field.text = text;
                return null;
            }
            return path + " is not an input field";
        }

        /// <summary>
        /// The screen: every active object that shows something, one line each, by path. Texts
        /// ("..."), inputs [input] (password shown as *), buttons [button] with their label (and
        /// "disabled" when not interactable), sliders and filled images, highlight colours of buttons,
        /// rotated objects. A row of many textless buttons (the table's bet spots) is one line.
        /// </summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (GameObject root in EngineHost.Roots().ToList())
                if (root != null && root.activeInHierarchy)
                    Describe(root, root.name, sb);
            return sb.ToString();
        }

        private static void Describe(GameObject go, string path, StringBuilder sb)
        {
            // Scaled to nothing (a popup before it opens or after it closes) shows nothing.
            Vector3 scale = go.transform.localScale;
            if (Mathf.Approximately(scale.x, 0f) || Mathf.Approximately(scale.y, 0f)) return;
            InputField input = go.GetComponent<InputField>();
            Button button = go.GetComponent<Button>();

            if (input != null)
            {
                string text = input.text;
                bool password = input.contentType == InputField.ContentType.Password;
                sb.Append(path).Append(" [input").Append(Interactable(go) ? "" : ", disabled").Append("] \"")
                  .Append(password ? new string('*', (text ?? "").Length) : text).Append("\"\n");
                return;
            }

            if (button != null)
            {
                sb.Append(path).Append(" [button").Append(button.IsInteractable() ? "" : ", disabled").Append(']');
                List<string> texts = TextsBelow(go);
                string label = texts.Count == 1 ? texts[0] : string.Join(" ", TextLabels(go));
                if (label.Length > 0) sb.Append(" \"").Append(label).Append('"');
                AppendLooks(go, sb);
                sb.Append('\n');
                // Children that are buttons themselves still get their own lines.
                foreach (Transform child in Children(go))
                    if (child.GetComponentInChildren<Button>() != null)
                        Describe(child.gameObject, path + "/" + child.name, sb);
                return;
            }

            string own = OwnText(go);
            Slider slider = go.GetComponent<Slider>();
            Image image = go.GetComponent<Image>();
            if (own != null && own.Length > 0)
            {
                sb.Append(path).Append(" \"").Append(own).Append('"');
                AppendLooks(go, sb);
                sb.Append('\n');
            }
            else if (slider != null)
            {
                sb.Append(path).Append(" [slider ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture)).Append("]\n");
            }
            else if (image != null && image.type == Image.Type.Filled)
            {
                sb.Append(path).Append(" [fill ").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)).Append("]\n");
            }
            else if (Mathf.Abs(Mathf.DeltaAngle(go.transform.localEulerAngles.z, 0f)) > 0.5f)
            {
                sb.Append(path).Append(" [angle ").Append(Mathf.RoundToInt(go.transform.localEulerAngles.z)).Append("]\n");
            }

            List<Transform> children = Children(go);
            // An opaque full-screen panel hides the siblings drawn before it.
            int lastCover = children.FindLastIndex(IsCover);
            if (lastCover > 0) children = children.Skip(lastCover).ToList();
            List<Transform> buttons = children.Where(c => c.GetComponent<Button>() != null).ToList();
            bool collapse = buttons.Count > 12;
            if (collapse)
            {
                // e.g. the table's numbers and generated bet spots: one line for the plain ones;
                // those lit up or selected keep their own line.
                int disabled = buttons.Count(c => !c.GetComponent<Button>().IsInteractable());
                var names = buttons.Select(c => c.name).ToList();
                sb.Append(path).Append("/* [").Append(buttons.Count).Append(" buttons")
                  .Append(disabled == 0 ? "" : disabled == buttons.Count ? ", disabled" : ", " + disabled + " disabled").Append("] ")
                  .Append(names.All(n => n.Length <= 3) ? string.Join(" ", names) : string.Join(" ", names.Take(4)) + " ...").Append('\n');
            }
            var seen = new Dictionary<string, int>();
            foreach (Transform child in children)
            {
                seen.TryGetValue(child.name, out int n);
                seen[child.name] = ++n;
                string childPath = path + "/" + child.name + (n > 1 ? "#" + n : "");
                if (collapse && buttons.Contains(child))
                {
                    var line = new StringBuilder();
                    Describe(child.gameObject, childPath, line);
                    string plain = line.ToString().Replace(", disabled", "");
                    if (plain == childPath + " [button]\n" || plain == childPath + " [button] \"" + child.name + "\"\n")
                        continue;
                    sb.Append(line);
                    continue;
                }
                Describe(child.gameObject, childPath, sb);
            }
        }

        /// <summary>
        /// The opaque full-screen panel drawn above GO, if any (as the login page covers the landing
        /// screen); a tap there lands on it.
        /// </summary>
        private static GameObject CoveredBy(GameObject go)
        {
            for (Transform t = go.transform; t.parent != null; t = t.parent)
                for (int i = t.GetSiblingIndex() + 1; i < t.parent.childCount; i++)
                    if (IsCover(t.parent.GetChild(i))) return t.parent.GetChild(i).gameObject;
            return null;
        }

        private static bool IsCover(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return false;
            Image image = t.GetComponent<Image>();
            if (image == null || !image.enabled || image.color.a < 0.99f) return false;
            if (Mathf.Approximately(t.localScale.x, 0f) || Mathf.Approximately(t.localScale.y, 0f)) return false;
            RectTransform rect = t as RectTransform;
            RectTransform screen = t.root as RectTransform;
            return rect != null && screen != null
                && rect.rect.width >= screen.rect.width - 1f && rect.rect.height >= screen.rect.height - 1f;
        }

        private static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        private static List<Transform> Children(GameObject go)
        {
            var list = new List<Transform>();
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Transform child = go.transform.GetChild(i);
                if (child.gameObject.activeInHierarchy) list.Add(child);
            }
            return list;
        }

        private static string OwnText(GameObject go)
        {
            Text text = go.GetComponent<Text>();
            if (text != null && text.enabled) return text.text;
            TMP_Text tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled) return tmp.text;
            return null;
        }

        /// <summary>Texts shown on an object and below it, not crossing into nested buttons.</summary>
        private static List<string> TextsBelow(GameObject go)
        {
            var list = new List<string>();
            string own = OwnText(go);
            if (!string.IsNullOrEmpty(own)) list.Add(own);
            foreach (Transform child in Children(go))
                if (child.GetComponent<Button>() == null)
                    list.AddRange(TextsBelow(child.gameObject));
            return list;
        }

        /// <summary>"Name:text" for each text of a button that shows several.</summary>
        private static List<string> TextLabels(GameObject go)
        {
            var list = new List<string>();
            foreach (Transform child in Children(go))
            {
                if (child.GetComponent<Button>() != null) continue;
                string own = OwnText(child.gameObject);
                if (!string.IsNullOrEmpty(own)) list.Add(child.name == "Text" || child.name == "Label" ? own : child.name + ":" + own);
                list.AddRange(TextLabels(child.gameObject));
            }
            return list;
        }

        private static bool Interactable(GameObject go)
        {
            Selectable s = go.GetComponent<Selectable>();
            return s == null || s.IsInteractable();
        }

        /// <summary>Sprite of a button, a colour other than white, an enabled outline.</summary>
        private static void AppendLooks(GameObject go, StringBuilder sb)
        {
            Image image = go.GetComponent<Image>();
            if (image != null && go.GetComponent<Button>() != null)
            {
                if (image.sprite != null && image.sprite.name != "Button" && image.sprite.name != "Cell")
                    sb.Append(" sprite=").Append(image.sprite.name);
                Color c = image.color;
                if (c.a > 0.01f && (c.r < 0.99f || c.g < 0.99f || c.b < 0.99f))
                    sb.Append(" color=#").Append(Hex(c.r)).Append(Hex(c.g)).Append(Hex(c.b));
            }
            Outline outline = go.GetComponent<Outline>();
            bool enlarged = go.GetComponent<Button>() != null && go.transform.localScale.x > 1.05f;
            if ((outline != null && outline.enabled) || enlarged) sb.Append(" (selected)");
        }

        private static string Hex(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
        }
    }
}
