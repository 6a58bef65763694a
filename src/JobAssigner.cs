/*
 * Solves the assignment problem with the Hungarian (Munkres) method on an integer cost matrix,
 * giving each agent a distinct column so that the summed cost is minimal. Compute builds a matrix
 * with one row per agent and max(agents, jobs) columns from the cost delegate, filling missing
 * jobs with zero-cost columns. Run then reduces each row, stars independent zeros, and repeatedly
 * either augments an alternating path of primed and starred zeros or shifts costs by the smallest
 * uncovered value, until every row holds a star. GetAssignments reads off each row's starred
 * column. All matrices are instance fields that are reused and only ever grown, so calls on one
 * instance share and overwrite this state.
 */
using System;
using UnityEngine;

public class JobAssigner
{
    /// <summary>
    /// Mask codes: 0 is an ordinary cell, Star marks a zero chosen for the assignment (at most one
    /// per row and column), and Prime marks a candidate zero found while searching for a path.
    /// </summary>
    private const byte Star = 1;
    private const byte Prime = 2;

    public delegate int ComputeCost(int agent, int job);

    /// <summary>
    /// Working matrix that Run rewrites in place, so after Compute it holds reduced costs rather
    /// than the values the delegate returned.
    /// </summary>
    public int[,] cost;
    public byte[,] mask;
    /// <summary>
    /// Cover flags, where 1 means covered and 0 uncovered.
    /// </summary>
    public byte[] rowCover;
    public byte[] colCover;
    /// <summary>
    /// (row, col) pairs of the current alternating path; path[0] is the prime that FindPathStart
    /// found.
    /// </summary>
    public int[,] path;
    public static int pathLength = 0;

    /// <summary>
    /// Size of the active area; the arrays may be larger from an earlier call, and cells outside
    /// nRows x nCols are ignored.
    /// </summary>
    public int nRows;
    public int nCols;

    ///      Attempts to find an assignment of size 'numAgents' of 'numJobs'
    /// given the 'costFunction' such that total cost is minimized. It
    /// returns an array of size 'numAgents' where each element contains
    /// the index of the assigned job. Currently, starvation of agents due
    /// to less jobs is not supported.
    public int[] Compute(int numAgents, int numJobs, ComputeCost costFunction)
    {
        this.nRows = numAgents;
        // With 5 agents and 4 jobs nCols is 5, and with 3 agents and 4 jobs it is 4, so rows never
        // outnumber columns and every agent can receive a star.
        this.nCols = Math.Max(numAgents, numJobs);

        // resize and resest matrices
        if (cost == null)
        {
            ResizeMatrices(nRows, nCols);
        }
        else if (nRows > cost.GetLength(0) || nCols > cost.GetLength(1))
        {
            // new size is max of the two
            ResizeMatrices(Math.Max(nRows, cost.GetLength(0)), Math.Max(nCols, cost.GetLength(1)));
        }
        else
        {
            // no need to resize, just reset mask values
            ResetMaskAndCover();
        }

        // generate matrix from function, in the case of
        // too few jobs we just leave a zero-cost padding
        for (int i = 0; i < numAgents; ++i)
        {
            for (int j = 0; j < numJobs; ++j)
            {
                cost[i, j] = costFunction(i, j);
            }
        }

        // add zero-cost padding if numAgents > numJobs
        if (numAgents > numJobs)
        {
            // An agent that lands in a padding column pays nothing, and its returned index is
            // numJobs or higher, which names no real job.
            for (int i = 0; i < nRows; ++i)
            {
                for (int j = numJobs; j < nCols; ++j)
                {
                    cost[i, j] = 0;
                }
            }
        }

        Run(); // do the deed

        return GetAssignments();
    }

    private void Run()
    {
        SubtractRowMinimum();

        StarZeros();

        // Because nCols >= nRows this equals nRows, so the loop ends once every row has a star.
        int requiredStarCount = Math.Min(nRows, nCols);

        while (true)
        {
            // Covers are clear at this point, since StarZeros and AugmentPath reset them, so the
            // covered-column count equals the number of stars.
            if (CoverStarColumns() >= requiredStarCount)
            { 
                break;
            }
            else
            {
                // FindPathStart either finds a prime with no star in its row, which AugmentPath
                // turns into one more star, or runs out of uncovered zeros; in that case
                // AddAndSubtractMinimum creates one and the search resumes with covers and primes
                // kept.
                while (true)
                {
                    if (FindPathStart())
                    {
                        AugmentPath();
                        break;
                    }
                    else
                    {
                        AddAndSubtractMinimum();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives each row at least one zero without changing the optimum, because every assignment
    /// loses the same total. For example, [3, 1, 4] becomes [2, 0, 3]. A row that has a zero
    /// padding column and no negative costs keeps its values.
    /// </summary>
    private void SubtractRowMinimum()
    {
        int minVal, k, i;

        for (i = 0; i < nRows; i++)
        {
            minVal = cost[i, 0];
            for (k = 1; k < nCols; k++)
            {
                if (cost[i, k] < minVal)
                {
                    minVal = cost[i, k];
                }
            }

            for (k = 0; k < nCols; k++)
            {
                cost[i, k] -= minVal;
            }
        }
    }

    /// <summary>
    /// Greedily stars the first zero in each row whose row and column have no star yet, using the
    /// covers as scratch markers and then clearing them. In the 5x4 example from Main, only (0,4)
    /// is starred, because column 4 is already taken for the other rows.
    /// </summary>
    private void StarZeros()
    {
        int i, j;

        for (i = 0; i < nRows; i++)
        {
            for (j = 0; j < nCols; j++)
            {
                if (cost[i, j] == 0 && rowCover[i] == 0 && colCover[j] == 0)
                {
                    mask[i, j] = Star;
                    rowCover[i] = 1;
                    colCover[j] = 1;
                }
            }
        }

        for (i = 0; i < nRows; i++)
        {
            rowCover[i] = 0;
        }

        for (j = 0; j < nCols; j++)
        {
            colCover[j] = 0;
        }
    }

    private int CoverStarColumns()
    {
        int j, i;

        for (j = 0; j < nCols; j++)
        {
            for (i = 0; i < nRows; i++)
            {
                if (mask[i, j] == Star)
                {
                    colCover[j] = 1;
                }
            }
        }

        int coveredColumns = 0;
        for (int k = 0; k < nCols; k++)
        {
            coveredColumns += colCover[k];
        }
        return coveredColumns;
    }


    /// Computes a path that augments and will be used to update masks and
    /// assignment set.
    ///
    private bool FindPathStart()
    {
        int r, c;

        while (FindNonCoveredZero(out r, out c))
        {
            // Each uncovered zero is primed. If its row already has a star, the row is covered and
            // the star's column uncovered, which makes the zeros in that column reachable, and the
            // search continues.
            mask[r, c] = Prime;

            int sCol = FindStarInRow(r);

            if (sCol > -1)
            {
                rowCover[r] = 1;
                colCover[sCol] = 0;
            }
            else
            {
                // A prime with no star in its row starts an augmenting path.
                path[0, 0] = r;
                path[0, 1] = c;

                return true;
            }
        }

        return false;
    }

    private void AugmentPath()
    {
        pathLength = 1;

        while (true)
        {
            // The walk alternates between the star in the current column and the prime in that
            // star's row, and it ends at a column with no star. The prime always exists because a
            // star's row is covered only after a zero in it has been primed.
            int star = FindStarInColumn(path[pathLength-1, 1]);

            if ( star > -1)
            {
                pathLength++;
                path[pathLength-1, 0] = star;
                path[pathLength-1, 1] = path[pathLength-2, 1];

                int prime = FindPrimeInRow(path[pathLength-1, 0]);

                pathLength++;
                path[pathLength-1, 0] = path[pathLength-2, 0];
                path[pathLength-1, 1] = prime;
            }
            else break;
        }

        // Flipping every cell on the path unstars each star and stars each prime. The path holds
        // one more prime than star, so the star count rises by one and stays at most one per row
        // and column.
        for (int i = 0; i < pathLength; i++)
        {
            if (mask[path[i, 0], path[i, 1]] == Star)
            {
                mask[path[i, 0], path[i, 1]] = 0;
            }
            else
            {
                mask[path[i, 0], path[i, 1]] = Star;
            }
        }

        // Covers and leftover primes are cleared so the next pass of Run starts from stars alone.
        ClearCover();
        ErasePrimes();
    }

    private void AddAndSubtractMinimum()
    {
        // Cells in a covered row and covered column gain min, uncovered cells lose it, and all
        // others are unchanged, so starred and primed zeros stay zero. For example, with min 2 an
        // uncovered 2 becomes 0 and a doubly covered 5 becomes 7.
        var minVal = MinUncovered();

        for (int i = 0; i < nRows; i++)
        {
            for (int j = 0; j < nCols; j++)
            {
                // add value to covered rows
                if (rowCover[i] == 1)
                {
                    cost[i, j] += minVal;
                }

                // substract from uncovered columns
                if (colCover[j] == 0)
                {
                    cost[i, j] -= minVal;
                }
            }
        }
    }

    /// <summary>
    /// New arrays start zero-filled, and path gets rows + columns + 1 entries.
    /// </summary>
    private void ResizeMatrices(int numRows, int numCols)
    {
        this.cost = new int[numRows, numCols];
        this.mask = new byte[numRows, numCols];

        this.rowCover = new byte[numRows];
        this.colCover = new byte[numCols];

        this.path = new int[numRows+numCols+1, 2];
    }

    /// <summary>
    /// Only the active area is cleared; cost needs no reset because Compute overwrites every active
    /// cell.
    /// </summary>
    private void ResetMaskAndCover()
    {
        for (var i = 0; i < nRows; ++i)
        {
            this.rowCover[i] = 0;

            for (var j = 0; j < nCols; ++j)
            {
                mask[i, j] = 0;
            }
        }

        for (var j = 0; j < nCols; ++j)
        {
            colCover[j] = 0;
        }
    }

    private int FindStarInRow(int row)
    {
        for (int j = 0; j < nCols; j++)
        {
            if (mask[row, j] == Star)
            {
                return j;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the first uncovered zero, scanning top to bottom and then left to right; on failure
    /// row equals nRows and col means nothing.
    /// </summary>
    private bool FindNonCoveredZero(out int row, out int col)
    {
        col = -1;

        for (row = 0; row < nRows; row++)
        {
            if (rowCover[row] == 0)
            {
                for (col = 0; col < nCols; col++)
                {
                    if (colCover[col] == 0)
                    {
                        if (cost[row, col] == 0)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    private int MinUncovered()
    {
        // Int32.MaxValue is returned unchanged if every cell is covered.
        int minVal = Int32.MaxValue;
        for (int i = 0; i < nRows; i++)
        {
            if (rowCover[i] == 0)
            {
                for (int j = 0; j < nCols; j++)
                {
                    if (colCover[j] == 0)
                    {
                        if (cost[i, j] < minVal)
                        {
                            minVal = cost[i, j];
                        }
                    }
                }
            }
        }

        return minVal;
    }

    private void ClearCover()
    {
        for (var i = 0; i < nRows; ++i)
        {
            rowCover[i] = 0;
        }

        for (var j = 0; j < nCols; ++j)
        {
            colCover[j] = 0;
        }
    }

    private void ErasePrimes()
    {
        for (var i = 0; i < nRows; ++i)
        {
            for (var j = 0; j < nCols; ++j)
            {
                if (mask[i, j] == Prime)
                {
                    mask[i, j] = 0;
                }
            }
        }
    }

    private int FindStarInColumn(int c)
    {
        for (int r = 0; r < nRows; r++)
        {
            if (mask[r, c] == Star)
            {
                return r;
            }
        }

        return -1;
    }

    private int FindPrimeInRow(int r)
    {
        for (int j = 0; j < nCols; j++)
        {
            if (mask[r, j] == Prime)
            {
                return j;
            }
        }

        return -1;
    }

    private int CountCoveredColumns()
    {
        int k = 0;

        for (var j = 0; j < nCols; ++j)
        {
            k += colCover[j];
        }

        return k;
    }

    private int[] GetAssignments()
    {
        // FindStarInRow yields -1 for a row without a star, but after Run every row has one.
        var assignments = new int[nRows];

        for (int i = 0; i < nRows; ++i)
        {
            assignments[i] = FindStarInRow(i);
        }

        return assignments;
    }

    private void ShowCostMatrix()
    {
        string x = "\n";
        for (int i = 0; i < nRows; i++)
        {
            x += "\n   ";
            for (int j = 0; j < nCols; j++)
            {
                x += Convert.ToString(cost[i, j]) + " ";
            }
        }
        Debug.Log(x);
    }

    private void ShowMaskMatrix()
    {
        // Logs the mask codes with colCover as a header line and each row's rowCover flag in front
        // of that row.
        string x = "\n    ";

        for (int j = 0; j < nCols; j++)
        {
            x += " " + Convert.ToString(colCover[j]);
        }

        for (int i = 0; i < nRows; i++)
        {
            x += "\n  " + Convert.ToString(rowCover[i]) + "  ";

            for (int j = 0; j < nCols; j++)
            {
                x += Convert.ToString(mask[i, j]) + " ";
            }
        }

        Debug.Log(x);
    }

    ///  Use with example
    public static void Main()
    {
        // The results are discarded. The 3x4 call fits inside the matrices left by the 5x4 call,
        // so it only resets them, while the 10x10 call grows them.
        var jA = new JobAssigner();

        // with more agents than jobs (padding with 0-cost jobs)
        jA.Compute(5, 4, (a, j) => (a + 1) * (j + 1));

        // with less agents than jobs (i.e., starvation)
        jA.Compute(3, 4, (a, j) => (a + 1) * (j + 1));

        // use to create a performance test
        var rnd = new System.Random();

        // Costs fall in 0..99, because the upper bound of Next is exclusive.
        jA.Compute(10, 10, (a, j) => rnd.Next(0, 100));
    }
}
