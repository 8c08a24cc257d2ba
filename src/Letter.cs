using UnityEngine;

public class Letter
{
    // the number of the column on the tilemap
    public int x;
    // the number of the row on the tilemap
    public int y;

    // a letter without a symbol is a placeholder
    public string symbol;

    public Word word;

    /// <summary>
    /// Leaving symbol at its default of empty makes the letter a placeholder.
    /// </summary>
    public Letter(int x, int y, string symbol = "", Word word = null)
    {
        this.x = x;
        this.y = y;
        this.symbol = symbol;

        // Back reference to the word this letter belongs to, null if none.
        this.word = word;
    }

    
}
