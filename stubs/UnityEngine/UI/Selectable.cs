// Plain stand-in for UnityEngine.UI.Selectable: the interactable flag of buttons and toggles.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        // What a press needs: active in the hierarchy, enabled and interactable.
        internal bool CanPress { get { return this != null && enabled && gameObject.activeInHierarchy && interactable; } }
    }
}
