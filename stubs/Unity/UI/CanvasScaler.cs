// Stand-in for the Unity engine: UI CanvasScaler (the game only finds its object; nothing is scaled headless).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
    }
}
