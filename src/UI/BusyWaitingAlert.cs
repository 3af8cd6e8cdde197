/*
 * A non-cancellable alert that stays up until a given coroutine finishes, then hides itself.
 */
using System.Collections;
using IXBERO.AlertSystem;

namespace MELROREN.UI {
    public class BusyWaitingAlert : Alert {

        public override bool Cancellable {
            get { return false; }
        }

        public void HideAfter(IEnumerator enumerator) {
            StartCoroutine(Run(enumerator));
        }

        private IEnumerator Run(IEnumerator enumerator) {
            // Unity runs a yielded IEnumerator as a nested coroutine and resumes here only after
            // it completes.
            yield return enumerator;
            Hide();
        }
    }
}
