using UnityEngine;
using UnityEngine.UI;

namespace LorleLia
{
    /// <summary>
    /// The framework's button: a click closes the open window that holds the button, publishes
    /// ButtonPressedEvent and opens url when it is set. Ignored while input is disabled.
    /// </summary>
    public class AuroraButton : MonoBehaviour
    {
        public string url;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            if (!au.ui.inputEnabled)
                return;
            if (au.ui.openedWindow != null && transform.IsChildOf(au.ui.openedWindow.transform))
                au.ui.CloseWindow();
            au.bus.Publish(new ButtonPressedEvent { button = gameObject });
            if (!string.IsNullOrEmpty(url))
                Application.OpenURL(url);
        }
    }
}
