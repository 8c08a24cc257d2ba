/*
 * Holds a tile's grid coordinates, start position and visual references: letter text, normal and
 * pressed sprites, shine and particle effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tile : MonoBehaviour
{
    public Text letterText;
    public Image image;

    public Sprite sprite;
    public Sprite spritePressed;
    public GameObject shine;

    public int x;
    public int y;

    public Vector3 startPos;

    public ParticleSystem snowBlast;
}
