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

        // uGUI requires a RectTransform; adding a graphic swaps the plain Transform.
        protected override void Awake() => gameObject.ToRectTransform();

        public RectTransform rectTransform => gameObject.ToRectTransform();
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {

        public Sprite sprite;
        public bool preserveAspect;
    }

    public partial class RawImage : MaskableGraphic
    {
    }
}
