/*
 * Exposes one public flag, isTouched, and has no behaviour.
 */
using UnityEngine;

public class Touchable : MonoBehaviour
{
    public bool isTouched;
}
