/*
 * Tab page whose shown state is just its GameObject's own active flag.
 */
using UnityEngine;

namespace MELROREN.UI.TabSystem
{
    public class TabContentView : MonoBehaviour
    {

        public bool IsShown
        {
            get { return gameObject.activeSelf; }
        }

        public virtual void ShowContent(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
