/*
 * Holds two public float timing fields and declares no behaviour.
 */
using UnityEngine;

public class CPU : MonoBehaviour
{
    public float lastWait;
    public float turnTiming;
}
