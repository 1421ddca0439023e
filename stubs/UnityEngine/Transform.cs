// Stand-in for the Unity engine (UnityEngine): Transform (the hierarchy, sibling order, plain positions:
// a child's world position is its parent's plus its local position scaled) and
// RectTransform (anchored at the centre of its parent's rect, with a pivot and a size giving its rect,
// and a screen-point hit test on it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// This stub keeps no rotation, so positions and lossyScale combine only offsets and scales.
    /// Unity's Transform also rotates local positions and scales by each parent's rotation.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPositionValue;
        private Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get { return this.parentValue; }
        }

        public int childCount
        {
            get { return this.children.Count; }
        }

        public virtual Vector3 localPosition
        {
            get { return this.localPositionValue; }
            set { this.localPositionValue = value; }
        }

        public Vector3 localScale
        {
            get { return this.localScaleValue; }
            set { this.localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return this.parentValue == null ? this.localPosition : this.parentValue.TransformPoint(this.localPosition); }
            set { this.localPosition = this.parentValue == null ? value : this.parentValue.InverseTransformPoint(value); }
        }

        public Vector3 lossyScale
        {
            get { return this.parentValue == null ? this.localScaleValue : Vector3.Scale(this.parentValue.lossyScale, this.localScaleValue); }
        }

        private Vector3 TransformPoint(Vector3 point)
        {
            return this.position + Vector3.Scale(this.lossyScale, point);
        }

        private Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = this.lossyScale;
            Vector3 offset = point - this.position;
            return new Vector3(Divide(offset.x, scale.x), Divide(offset.y, scale.y), Divide(offset.z, scale.z));
        }

        private static float Divide(float value, float by)
        {
            return by == 0f ? 0f : value / by;
        }

        /// <summary>Moves this under the parent (last sibling); activation follows the new parent.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == this.parentValue)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.parentValue)
            {
                if (t == this)
                {
                    Debug.LogError("SetParent: the new parent is this transform or one of its children.");
                    return;
                }
            }
            GameObject go = this.gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPosition = this.position;
            Vector3 worldScale = this.lossyScale;
            this.AttachRaw(parent);
            if (worldPositionStays)
            {
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                this.localScaleValue = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
                this.position = worldPosition;
            }
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive)
            {
                EngineLoop.Activate(go);
            }
            else if (wasActive && !isActive)
            {
                EngineLoop.Deactivate(go);
            }
        }

        /// <summary>Relinks without position changes or lifecycle calls.</summary>
        internal void AttachRaw(Transform parent)
        {
            this.Siblings().Remove(this);
            this.parentValue = parent;
            this.Siblings().Add(this);
        }

        internal void DetachRaw()
        {
            this.Siblings().Remove(this);
            this.parentValue = null;
        }

        private List<Transform> Siblings()
        {
            return this.parentValue == null ? SceneRegistry.Roots : this.parentValue.children;
        }

        /// <summary>Takes the place of the other transform in the hierarchy, with its local values.</summary>
        internal void TakePlaceOf(Transform old)
        {
            this.parentValue = old.parentValue;
            List<Transform> siblings = this.Siblings();
            siblings[siblings.IndexOf(old)] = this;
            foreach (Transform child in old.children)
            {
                child.parentValue = this;
                this.children.Add(child);
            }
            old.children.Clear();
            this.localPosition = old.localPosition;
            this.localScaleValue = old.localScaleValue;
        }

        internal virtual void CopyLocalValues(Transform source)
        {
            this.localPositionValue = source.localPositionValue;
            this.localScaleValue = source.localScaleValue;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= this.children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return this.children[index];
        }

        public int GetSiblingIndex()
        {
            return this.Siblings().IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = this.Siblings();
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            this.SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            this.SetSiblingIndex(int.MaxValue);
        }

        /// <summary>A child by name, or a descendant by path ("a/b"); inactive ones are found too.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }
    }

    /// <summary>
    /// This stub has no anchorMin, anchorMax or offsets, so the anchor is always the centre of the
    /// parent's rect and sizeDelta is the whole size. In Unity, anchors that are spread apart
    /// stretch the rect with the parent.
    /// </summary>
    public class RectTransform : Transform
    {
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 anchoredPositionValue;
        private float z;

        public Vector2 pivot
        {
            get { return this.pivotValue; }
            set { this.pivotValue = value; }
        }

        public Vector2 sizeDelta
        {
            get { return this.sizeDeltaValue; }
            set { this.sizeDeltaValue = value; }
        }

        /// <summary>The pivot's offset from the centre of the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get { return this.anchoredPositionValue; }
            set { this.anchoredPositionValue = value; }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 anchor = this.AnchorReference();
                return new Vector3(anchor.x + this.anchoredPositionValue.x, anchor.y + this.anchoredPositionValue.y, this.z);
            }
            set
            {
                Vector2 anchor = this.AnchorReference();
                this.anchoredPositionValue = new Vector2(value.x - anchor.x, value.y - anchor.y);
                this.z = value.z;
            }
        }

        /// <summary>The rect of sizeDelta around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = this.sizeDeltaValue;
                return new Rect(-this.pivotValue.x * size.x, -this.pivotValue.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Whether the point (screen pixels) lies in this rect placed at the world position.</summary>
        public bool ContainsScreenPoint(Vector2 screenPoint)
        {
            Vector3 origin = this.position;
            Vector3 scale = this.lossyScale;
            Rect local = this.rect;
            Rect world = new Rect(origin.x + local.x * scale.x, origin.y + local.y * scale.y, local.width * scale.x, local.height * scale.y);
            return world.Contains(screenPoint);
        }

        private Vector2 AnchorReference()
        {
            RectTransform parentRect = this.parentValue as RectTransform;
            return parentRect == null ? Vector2.zero : parentRect.rect.center;
        }

        internal override void CopyLocalValues(Transform source)
        {
            base.CopyLocalValues(source);
            RectTransform rect = source as RectTransform;
            if (rect != null)
            {
                this.pivotValue = rect.pivotValue;
                this.sizeDeltaValue = rect.sizeDeltaValue;
                this.anchoredPositionValue = rect.anchoredPositionValue;
                this.z = rect.z;
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
