// Stand-in for Unity's Transform and RectTransform: parent/children, sibling order, local pose,
// world pose through the parent chain, and RectTransform anchor geometry (rect, GetWorldCorners).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public Transform parent => parentValue;
        public int childCount => children.Count;
        public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// The stub enumerates a copy of the child list taken when enumeration starts, so
        /// reparenting children inside a foreach does not skip any of them; Unity's enumerator
        /// reads the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public virtual Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        /// <summary>
        /// The localEulerAngles and eulerAngles properties are read-only in this stub, whereas
        /// Unity lets both be set to rotate the transform.
        /// </summary>
        public Vector3 localEulerAngles => _localRotation.eulerAngles;

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? _localRotation : parentValue.rotation * _localRotation; }
            set { _localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => parentValue == null ? _localScale : Vector3.Scale(parentValue.lossyScale, _localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Rotate(float x, float y, float z, Space relativeTo) { _localRotation = _localRotation * Quaternion.Euler(x, y, z); }

        // ---- tree ----
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent is null) newParent = null;
            if (ReferenceEquals(newParent, parentValue) || destroyed) return;
            for (Transform t = newParent; t != null; t = t.parentValue)
                if (ReferenceEquals(t, this)) return;
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (parentValue != null) parentValue.children.RemoveRef(this);
            else Runtime.RootRemoved(go);
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Runtime.RootAdded(go);
            if (worldPositionStays)
            {
                rotation = worldRot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                _localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                position = worldPos;
            }
            bool nowActive = go.activeInHierarchy;
            if (!wasActive && nowActive) Runtime.Wake(go);
            else if (wasActive && !nowActive) Runtime.Sleep(go);
        }

        /// <summary>Reparents keeping local values, with no lifecycle calls (Instantiate builds the copy with it).</summary>
        internal void SetParentSilently(Transform p)
        {
            if (parentValue != null) parentValue.children.RemoveRef(this);
            else Runtime.RootRemoved(gameObject);
            parentValue = p;
            p.children.Add(this);
        }

        public int GetSiblingIndex() { return parentValue == null ? Runtime.RootIndex(gameObject) : parentValue.children.IndexOfRef(this); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub, so SetSiblingIndex, SetAsFirstSibling
            // and SetAsLastSibling do nothing on it, whereas Unity reorders the scene's root
            // objects.
            if (parentValue == null) return;
            parentValue.children.RemoveRef(this);
            parentValue.children.Insert(Math.Max(0, Math.Min(index, parentValue.children.Count)), this);
        }

        /// <summary>Finds a descendant by a path of child names ("a/b/c"), inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal virtual void CopyPoseFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The parent's rect; null when there is nothing to anchor to (a root, or a plain Transform parent).</summary>
        private Rect? ParentRect()
        {
            if (parentValue is RectTransform prt) return prt.rect;
            return null;
        }

        private bool IsRootCanvas => parentValue == null && gameObject != null && gameObject.GetComponent<Canvas>() != null;

        private Vector2 Size
        {
            get
            {
                if (IsRootCanvas) return new Vector2(Screen.width, Screen.height);
                Rect? pr = ParentRect();
                if (pr == null) return sizeDelta;
                Vector2 ps = pr.Value.size;
                return new Vector2(ps.x * (anchorMax.x - anchorMin.x), ps.y * (anchorMax.y - anchorMin.y)) + sizeDelta;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        /// <summary>The point between the anchors (weighted by pivot) in the parent's space.</summary>
        private Vector2 AnchorReference()
        {
            Rect? pr = ParentRect();
            if (pr == null) return Vector2.zero;
            Rect r = pr.Value;
            Vector2 aMin = new Vector2(r.xMin + r.width * anchorMin.x, r.yMin + r.height * anchorMin.y);
            Vector2 aMax = new Vector2(r.xMin + r.width * anchorMax.x, r.yMin + r.height * anchorMax.y);
            return new Vector2(Mathf.Lerp(aMin.x, aMax.x, pivot.x), Mathf.Lerp(aMin.y, aMax.y, pivot.y));
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                Vector2 p = AnchorReference() + anchoredPosition;
                return new Vector3(p.x, p.y, localPositionValue.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
                localPositionValue.z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal override void CopyPoseFrom(Transform other)
        {
            base.CopyPoseFrom(other);
            if (other is RectTransform o)
            {
                anchorMin = o.anchorMin; anchorMax = o.anchorMax; anchoredPosition = o.anchoredPosition;
                sizeDelta = o.sizeDelta; pivot = o.pivot;
            }
            else
            {
                anchoredPosition = new Vector2(other.localPositionValue.x, other.localPositionValue.y);
            }
        }
    }
}
