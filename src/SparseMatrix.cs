namespace ExplicitRungeKuttaSolver;

/// <summary>
/// A decimal matrix that stores only the entries that are set; an entry never set is 0.
/// </summary>
public class SparseMatrix
{
    private readonly Dictionary<(int Row, int Column), decimal> pEntries = new();
    private readonly int pRows;

    public SparseMatrix(int rows, int columns)
    {
        pRows = rows;
    }

    public decimal this[int row, int column]
    {
        get => pEntries.GetValueOrDefault((row, column));
        set => pEntries[(row, column)] = value;
    }

    /// <summary>
    /// The product of the matrix and a vector, over the stored entries.
    /// </summary>
    public static decimal[] operator *(SparseMatrix matrix, decimal[] vector)
    {
        decimal[] result = new decimal[matrix.pRows];
        foreach (((int row, int column), decimal value) in matrix.pEntries)
        {
            result[row] += value * vector[column];
        }
        return result;
    }
}
