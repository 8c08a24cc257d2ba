/*
 * Holds one player's timer, hint, win and word counters, plus references to its UI: time bar,
 * speech bubble, avatar, box and star sprites. It has no methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public float currentSeconds;
    public float hintTiming;
    public int wins;
    public float lastTurnTime;

    public Image timeBar;
    public float barWidth;

    public GameObject speechBubble;
    public Text speechBubbleText;
    public Image avatarImage;
    public Image playerBox;

    public GameObject starsContainer;

    public Sprite[] starImages;

    [Space(20)]
    public int hints;
    public int wordsFound;
    public int totalLetters;
}
