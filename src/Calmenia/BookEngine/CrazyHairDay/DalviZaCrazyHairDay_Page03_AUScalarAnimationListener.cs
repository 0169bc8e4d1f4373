/*
 * Forwards the stop event of a scalar animation on this GameObject to the page 3 scene controller,
 * passing its own GameObject so the controller can tell which object stopped. The controller is
 * found once in Start, on the object named "Scene"; the other listener callbacks do nothing.
 */
using Calmenia.Base.Animation;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
    public class DalviZaCrazyHairDay_Page03_AUScalarAnimationListener : MonoBehaviour, AUScalarAnimationsListener {

        private DalviZaCrazyHairDay_Page03 m_pg03;

        // Use this for initialization
        void Start() {
            m_pg03 = GameObject.Find("Scene").GetComponent<DalviZaCrazyHairDay_Page03>();
        }

        // Update is called once per frame
        void Update() {

        }

        void AUScalarAnimationsListener.OnAnimationStarted() {
            // Nothing used
        }

        void AUScalarAnimationsListener.OnAnimationStopped() {
            // This relies on Start having already cached the controller.
            m_pg03.OnScalarAnimationStopped(this.gameObject);
        }

        void AUScalarAnimationsListener.OnAnimationPaused() {
            // Nothing used
        }

        void AUScalarAnimationsListener.OnAnimationResumed() {
            // Nothing used
        }

        void AUScalarAnimationsListener.OnAnimationUpdated() {
            // Nothing used
        }

        void OnDestroy() {
            m_pg03 = null;
        }
    }
}
