/*
 * Holds scene-wide settings and game state as public inspector fields: timings, tile colours, grid
 * size, word rules, pause and turn flags, and per-language word lists. It has no logic, so other
 * components read and write these fields directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameData : MonoBehaviour
{

    public float secondsPerLife;
    public float hintAfterSeconds;
    public float pauseOnTurn;


    [Space(5)]
    public Color tileColor;
    public Color tileColorHighlighted;



    [Space(5)]
    public GameType gameType;
    public bool isPaused;
    public bool isTilesDisabled;
    public bool isSelectingTiles;
    public bool isCPUTurn;
    public bool isNextLevel;

    public float lastPlayerTurnTime;

    public OpponentListing selectedOpponent;
    [Space(5)]
    public bool preFilterWords;
    public GameObject tilePrefab;

    public int columns;
    public int rows;
    public float tileDistance;

    /// <summary>
    /// The defaults of 2 and 1 hold only until the inspector or serialized scene data sets other
    /// values.
    /// </summary>
    public int minWordLength = 2;
    public int maxCorners = 1;

    public string insertWord;

    [Space(15)]
    public bool checkDictionaryErrors;

    /// <summary>
    /// This is a separate field from langWordlists, and nothing here keeps it pointing at an entry
    /// of that list.
    /// </summary>
    public LangWordList currentLangWordList;
    public List<LangWordList> langWordlists;


}
