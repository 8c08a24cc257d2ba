/*
 * Sizes the orthographic camera so the visible width stays 768 units on any aspect ratio.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class Scaler : MonoBehaviour
{
    void Start()
    {
        Camera.main.orthographicSize = 384f / Camera.main.aspect;
    }
}
