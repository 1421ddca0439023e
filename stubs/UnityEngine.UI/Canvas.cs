// Stand-in for the Unity engine's UI (UnityEngine): the canvas components, holding their values; nothing is drawn.
namespace UnityEngine
{
    /// <summary>Draws the UI under it while enabled; sortingOrder puts a root or override-sorting canvas above lower ones.</summary>
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }
    }

    /// <summary>Fades, disables and lets raycasts through the UI under it.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float groupAlpha = 1f;

        public CanvasGroup()
        {
            this.interactable = true;
            this.blocksRaycasts = true;
        }

        public float alpha
        {
            get { return this.groupAlpha; }
            set { this.groupAlpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; }

        public bool blocksRaycasts { get; set; }

        public bool ignoreParentGroups { get; set; }
    }

    /// <summary>Holds what its Graphic would draw with.</summary>
    public sealed class CanvasRenderer : Component
    {
        /// <summary>The material its Graphic renders with.</summary>
        public Material GetMaterial()
        {
            UI.Graphic graphic = this.GetComponent<UI.Graphic>();
            return graphic != null ? graphic.materialForRendering : null;
        }
    }
}
