/*
 * Holds the data set on one selectable opponent: its difficulty, two images, three text ids and
 * its select button.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class OpponentListing : MonoBehaviour
{
    public float difficulty;
    public Image  picture;
    public Image  whoPicture;
    public string langNameId;
    public string langDescId;
    public string langWikiId;
    public Button selectButton;
}
