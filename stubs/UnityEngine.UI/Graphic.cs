// Stand-in for the Unity engine's UI (UnityEngine.UI): graphics that hold their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A UI element that would be drawn: its colour, material and whether the pointer can hit it.</summary>
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultGraphicMaterial;

        private Material assignedMaterial;

        private Color graphicColor = Color.white;

        private bool isRaycastTarget = true;

        public virtual Color color
        {
            get { return this.graphicColor; }
            set { this.graphicColor = value; }
        }

        public virtual bool raycastTarget
        {
            get { return this.isRaycastTarget; }
            set { this.isRaycastTarget = value; }
        }

        /// <summary>The material set on the graphic, else the shared default UI material.</summary>
        public virtual Material material
        {
            get { return this.assignedMaterial != null ? this.assignedMaterial : defaultMaterial; }
            set { this.assignedMaterial = value; }
        }

        public virtual Material materialForRendering
        {
            get { return this.material; }
        }

        public virtual Material defaultMaterial
        {
            get
            {
                if (defaultGraphicMaterial == null)
                {
                    defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }
                return defaultGraphicMaterial;
            }
        }

        public RectTransform rectTransform
        {
            get { return this.transform as RectTransform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer = this.GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : this.gameObject.AddComponent<CanvasRenderer>();
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string content = string.Empty;

        public virtual string text
        {
            get { return this.content; }
            set { this.content = value ?? string.Empty; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        private float fill = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        /// <summary>Whether the sprite keeps its proportions inside the rect.</summary>
        public bool preserveAspect { get; set; }

        /// <summary>The filled part of a Filled image, 0 to 1.</summary>
        public float fillAmount
        {
            get { return this.fill; }
            set { this.fill = Mathf.Clamp01(value); }
        }
    }
}
