// Stand-in for UnityEngine.UI (uGUI graphics: Graphic, Image, RawImage), written from the mod's calls.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }
}

namespace UnityEngine.UI
{
    public abstract partial class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;

        // uGUI requires a RectTransform; adding a graphic swaps the plain Transform.
        protected override void Awake() => gameObject.ToRectTransform();

        public RectTransform rectTransform => gameObject.ToRectTransform();
    }

    public abstract partial class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        public Sprite sprite;
        public bool preserveAspect;
        public Type type = Type.Simple;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount = 1f;
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }
}
