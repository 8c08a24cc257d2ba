using System.Collections.Generic;
using UnityEngine;

// Represents a single word
public class Word
{
    // the letters the word consists of
    public List<Letter> letters;
    // specifies on which layer of total found words the word was found
    public int layer;

    public Word()
    {
        letters = new List<Letter>();
    }

    // creates a string representation of this word - used to submit word from player
    public override string ToString()
    {
        string word = string.Empty;

        foreach (Letter letter in letters)
        {
            // Symbols are lowercased, and a placeholder with an empty symbol adds nothing.
            word += letter.symbol.ToLower();
        }


        return word;
    }

    // calculate corners of a word
    // a corner is an angle of 90 degree in the direction the word was laid out
    public int GetCorners()
    {
        int corners = 0;
        // Words of two letters or fewer always have 0 corners.
        if(letters.Count > 2)
        {
            for (int i = 1; i < letters.Count - 1; i++)
            {
                // A corner is where the letters before and after differ in both column and row,
                // e.g. (0,0),(1,0),(1,1) gives 1 corner.
                if (letters[i - 1].x != letters[i + 1].x &&
                    letters[i - 1].y != letters[i + 1].y)
                {
                    corners++;
                }
            }
        }

        return corners;
    }
}
