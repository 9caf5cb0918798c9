/*
 * Holds grid generation settings for cell and checker tile prefabs, and rebuilds the neighbour
 * links among its collected cells.
 */
using UnityEngine;
using System.Collections.Generic;

public class CellGenerator : MonoBehaviour
{
    public GameObject cellPrefab;
    public GameObject checkerTilePrefab;
    public float cellSize = 1.0f;
    public int cellNumX = 10;
    public int cellNumZ = 10;

    public int checkerGenerateSizeX = 10;
    public int checkerGenerateSizeZ = 10;

    private GameObject _root;

    private List<Cell> _cells;
    private Cell[,] _cellMap;

    /// <summary>
    /// Does nothing until _root is set. Every list is cleared, then all ordered pairs are tested,
    /// which is quadratic in cell count. Each adjacent pair is visited twice, and AddNeighbour's
    /// duplicate check keeps one entry per side.
    /// </summary>
    public void FindNeighbours()
    {
        if (_root == null)
            return;

        foreach (var cell in _cells)
            cell.neighbours.Clear();

        foreach (var a in _cells)
        {
            foreach (var b in _cells)
            {
                if (b == a)
                    continue;
                if (!a.CanBeNeighbour(b))
                    continue;

                a.AddNeighbour(b);
                b.AddNeighbour(a);
            }
        }
    }

}
