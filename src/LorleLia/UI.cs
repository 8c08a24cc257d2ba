/*
 * Keeps the scene's windows, the one open window and an input flag. Refresh must run first: it
 * gathers every object under the root whose name starts with Window, including inactive ones,
 * hides them all and forgets any open window. OpenWindow first closes the current window, running
 * its onClose. It then shows the new one directly, or publishes OpenWindowMotion for a listener to
 * animate. Closing always publishes CloseWindowMotion and does not hide the window itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace LorleLia
{
    /// <summary>
    /// The windows and the input of the scene's UI; at most one window is open.
    /// </summary>
    public class UI
    {
        public GameObject openedWindow;
        public bool inputEnabled = true;

        GameObject root;
        List<GameObject> windows = new List<GameObject>();
        Action onClose;

        public void Refresh(GameObject root)
        {
            this.root = root;
            windows = root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).Where(go => go.name.StartsWith("Window")).ToList();
            windows.ForEach(HideWindow);
            openedWindow = null;
        }

        public void OpenWindow(string name, bool animate = true, Action onClose = null)
        {
            CloseWindow();
            openedWindow = windows.Find(w => w.name == name);
            this.onClose = onClose;
            if (animate)
                au.bus.Publish(new OpenWindowMotion { window = openedWindow });
            else
                ShowWindow(openedWindow);
        }

        public void CloseWindow()
        {
            if (openedWindow == null)
                return;
            au.bus.Publish(new CloseWindowMotion { window = openedWindow });
            openedWindow = null;
            // The callback is cleared before it runs. If it opens another window, that call's
            // CloseWindow returns at once and the new onClose it stores is not wiped afterwards.
            var closed = onClose;
            onClose = null;
            closed?.Invoke();
        }

        public void ShowWindow(GameObject window) => window.SetActive(true);
        public void HideWindow(GameObject window) => window.SetActive(false);
        public void DisableInput() => inputEnabled = false;
        public void EnableInput() => inputEnabled = true;

        public void HideFader(float seconds)
        {
            var fader = Child<CanvasGroup>(root, "Fader");
            // Once the fade reaches 0, the Fader object is switched off as well.
            fader.DOFade(0f, seconds).OnComplete(() => fader.gameObject.SetActive(false));
        }

        public void ShowMessage(string title, string text)
        {
            var window = windows.Find(w => w.name == "WindowMessage");
            Child<Text>(window, "title").text = title;
            Child<Text>(window, "text").text = text;
            OpenWindow(window.name);
        }

        /// <summary>
        /// Searches inactive children too and takes the first with that name; it throws when there
        /// is none.
        /// </summary>
        static T Child<T>(GameObject parent, string name) => parent.GetComponentsInChildren<T>(true).First(c => (c as Component).name == name);
    }
}
