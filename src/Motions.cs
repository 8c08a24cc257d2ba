/*
 * Animates windows opening and closing in response to bus events. Opening blocks input, shows the
 * window, plays a sound and bounces it from 1.1x scale down to normal over 0.2 seconds. Input
 * comes back only when that tween completes. Closing just hides the window.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;
using DG.Tweening;

using TMPro;

public class Motions : SceneController
{

    private void Start()
    {
        // subcriptions
        au.bus.Receive<OpenWindowMotion>().Subscribe(evt =>
        {
            au.ui.DisableInput();
            au.ui.ShowWindow(evt.window);
            au.sound.PlaySound("window_open");
            evt.window.transform.localScale = Vector3.one * 1.1f;
            evt.window.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBounce).OnComplete(() =>
            {
                au.ui.EnableInput();
            });
        });
        au.bus.Receive<CloseWindowMotion>().Subscribe(evt =>
        {
            au.ui.HideWindow(evt.window);
        });
    }
}
