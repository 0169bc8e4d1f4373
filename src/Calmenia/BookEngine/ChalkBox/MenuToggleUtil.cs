using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
    public static class MenuToggleUtil
    {
        /// <summary>
        /// Recursively shows the object and its children. The root's own AUButton is left as it is;
        /// only child buttons get enabled.
        /// </summary>
        public static void showMenu(GameObject go)
        {
            //Show the menu and enable all the button child components recursively
            if (go.GetComponent<Renderer>() != null) go.renderer.enabled = true;

            foreach (Transform child in go.transform)
            {
                showMenu(child.gameObject);

                if (child.gameObject.GetComponent<AUButton>() != null)
                {
                    child.gameObject.GetComponent<AUButton>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Mirrors showMenu: the root's own AUButton stays enabled while child buttons are
        /// disabled.
        /// </summary>
        public static void hideMenu(GameObject go)
        {
            //Hide the menu and disable all the button child components recursively
            if (go.GetComponent<Renderer>() != null) go.renderer.enabled = false;

            foreach (Transform child in go.transform)
            {
                hideMenu (child.gameObject);

                if (child.gameObject.GetComponent<AUButton>() != null)
                {
                    child.gameObject.GetComponent<AUButton>().enabled = false;
                }
            }
        }
    }
}
