using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LangWordList
{
    // the ISO name of the language of the following word lists
    public string langName;
    public List<WordList> lists;


}

[System.Serializable]
public class WordList
{
    // the localized name
    public string locName;
    /// <summary>
    /// Text asset holding the words of this list.
    /// </summary>
    public TextAsset wordListAsset;
    // the sprite for the UI icon
    public Sprite sprite;
}
