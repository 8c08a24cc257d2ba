/*
 * Builds and removes a grid of prefab copies parented to this object. GenerateGrid places columns
 * × rows instances, and ClearGrid destroys every child transform, not only the squares it made.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridInspectorExtend : MonoBehaviour
{
    public GameObject squarePrefab;
    public int columnsToGenerate;
    public int rowsToGenerate;

    public void GenerateGrid()
    {
        Debug.Log("init grid" + rowsToGenerate);
        int count = 0;

        for (int i = 0; i < columnsToGenerate; i++)
        {
            for (int j = 0; j < rowsToGenerate; j++)
            {
                count++;

                // count starts at 1, so currentIndex is 0-based. Position comes from that index,
                // not from i and j, so squares fill row by row: with 3 columns, index 4 gives
                // column 1, row 1, at (1, -1).
                int currentIndex = (count - 1);
                int column = currentIndex % columnsToGenerate;
                int row = currentIndex / columnsToGenerate;
                // Rows go down the negative y axis one unit apart.
                GameObject square = Instantiate(squarePrefab, new Vector2(column, -row), Quaternion.identity);
                square.transform.parent = this.transform;
            }
        }
    }

    public void ClearGrid()
    {
        List<Transform> gridSquares = new List<Transform>();
        // Children are copied into a list first because destroying them while looping over the
        // transform would change the collection being walked.
        foreach (Transform square in gameObject.transform)
        {
            gridSquares.Add(square);
        }

        gridSquares.ForEach(child => DestroyImmediate(child.gameObject));
    }
}
