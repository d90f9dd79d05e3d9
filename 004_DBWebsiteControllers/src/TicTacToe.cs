using System;
using System.Collections.Generic;
using System.Linq;

namespace DBWebsite.Controllers
{
    /// The first player plays X.
    /// The second player plays O.    
    public class TicTacToe
    {
        /// <summary>
        /// State becomes Win only in FindWin and Tie only in FindNextOpen. Only the constructor and
        /// Clear set Continue.
        /// </summary>
        public enum STATE { Continue, Win, Tie };
        /// <summary>
        /// In GetNextMove the visitor's squares are written as O and the computer's as X. E marks
        /// an empty square.
        /// </summary>
        public static int X = -1, O = 1, E = 0;
        /// <summary>
        /// move counts GetNextMove calls and picks the strategy for each reply.
        /// </summary>
        private int rotation = 0, move = 0;
        /// <summary>
        /// This is the lookup table for IntsToIndex and StringToIndex, with key = (i + 1) * 3 + (j
        /// + 1), e.g. (0, 1) gives 5. Tuple equality is by value, so a position built elsewhere
        /// still finds its square.
        /// </summary>
        static Tuple<int, int>[] indices = new Tuple<int, int>[9]{
            new Tuple<int, int>(-1, -1), new Tuple<int, int>(-1, 0), new Tuple<int, int>(-1, 1),
            new Tuple<int, int>(0, -1), new Tuple<int, int>(0, 0), new Tuple<int, int>(0, 1),
            new Tuple<int, int>(1, -1), new Tuple<int, int>(1, 0), new Tuple<int, int>(1, 1)
        };
        private Dictionary<Tuple<int, int>, int> board = new Dictionary<Tuple<int, int>, int>();
        /// <summary>
        /// Nine squares, (-1..1, -1..1), all empty.
        /// </summary>
        public TicTacToe()
        {
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    board.Add(IntsToIndex(i, j), E);
                }
            }
            State = STATE.Continue;
        }
        public void Clear()
        {
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    board[IntsToIndex(i, j)] = E;
                }
            }
            State = STATE.Continue;
        }
        /// <param name="position">(-1,-1) to (1,1) which is 9 square tic, tac, toe board</param>
        /// <param name="value">either X, O, or E for empty</param>
        public void SetSquare(Tuple<int, int> position, int value)
        {
            // Only X or O is written, and only onto an empty square on the board. Anything else is
            // ignored, so a repeated move leaves the board unchanged.
            if(value == X || value == O)
            {
                if (board.ContainsKey(position) && board[position] == E)
                    board[position] = value;
            }
        }
        public STATE State { get; private set; }
        /// <summary>
        /// return true if position is a corner
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsCorner(Tuple<int, int> position)
        {
            bool result = false;
            if (board.ContainsKey(position))
            {
                // Corners have both coordinates non-zero. Positions that are not on the board give
                // false.
                result = position.Item1 != 0 && position.Item2 != 0;
            }

            return result;
        }
        /// <summary>
        /// return true if position is a center
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsCenter(Tuple<int, int> position)
        {
            bool result = false;
            if (board.ContainsKey(position))
            {
                result = position.Item1 == 0 && position.Item2 == 0;
            }

            return result;
        }
        /// <summary>
        /// return true if position is a side
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsSide(Tuple<int, int> position)
        {
            bool result = false;
            if (board.ContainsKey(position))
            {
                // Sides are the edge middles, such as (-1, 0) or (0, 1).
                result = !IsCenter(position) && !IsCorner(position);
            }

            return result;
        }
        /// <summary>
        /// return true if position is an empty square
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsOpen(Tuple<int, int> position)
        {
            bool result = false;
            if (board.ContainsKey(position))
            {
                result = board[position] == E;
            }

            return result;
        }
        /// <summary>
        /// converts a request string value into an int
        /// </summary>
        /// <param name="value">1,2</param>
        /// <returns>a tuple in (1,2) representing position on board</returns>
        public Tuple<int, int> StringToIndex(string value)
        {
            // Input like "-1, 0" is split on the comma and trimmed, giving key = 0 * 3 + 1 = 1,
            // i.e. (-1, 0). A part that is not an int makes int.Parse throw, and a key outside
            // 0..8 throws on the array.
            string[] temp = value.Split(',');
            string[] splits = Array.ConvertAll<string, string>(temp, (p => { return p.Trim(); }));

            int key = (int.Parse(splits[0]) + 1) * 3 + (int.Parse(splits[1]) + 1);

            return indices[key];
        }
        /// <summary>
        /// returns a tuple of indexes from  ints between -1 and 1
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        public Tuple<int, int> IntsToIndex(int i, int j)
        {
            // Both values must be -1, 0 or 1. For example, (1, 1) gives key 8.
            int key = (i + 1) * 3 + (j + 1);
            return indices[key];
        }
        /// <summary>
        /// returns the opposite corner 
        /// </summary>
        /// <param name="input">a corner position</param>
        /// <returns>either a corner or null</returns>
        public Tuple<int, int> GetOppositeCorner(Tuple<int, int> input)
        {
            // Returns null for anything but a corner. For example, (-1, 1) gives (1, -1).
            Tuple<int, int> result = null;
            if (IsCorner(input))
                result = IntsToIndex(input.Item1 * -1, input.Item2 * -1);

            return result;
        }
        /// <summary>
        /// rotate the board clockwise by 45% - think of a clock face
        /// from 12 => 1 => 2 => 3 => 4
        /// <10, 11, 12> => <1,  2,  3 >
        /// < 9, 0,  1 > => <8,  0,  4 >
        /// < 8, 7,  6 > => <7,  6,  4 >
        /// </summary>
        public void RotateClockwise()
        {
            // temp keeps (-1,-1) so that the last assignment can close the ring. Each of the eight
            // outer squares takes its neighbour's value, e.g. (-1,-1) from (-1,0), and the centre
            // never moves.
            int temp = board[IntsToIndex(-1, -1)];
            board[IntsToIndex(-1, -1)] = board[IntsToIndex(-1, 0)];
            board[IntsToIndex(-1, 0)] = board[IntsToIndex(-1, 1)];
            board[IntsToIndex(-1, 1)] = board[IntsToIndex(0, 1)];
            board[IntsToIndex(0, 1)] = board[IntsToIndex(1, 1)];
            board[IntsToIndex(1, 1)] = board[IntsToIndex(1, 0)];
            board[IntsToIndex(1, 0)] = board[IntsToIndex(1, -1)];
            board[IntsToIndex(1, -1)] = board[IntsToIndex(0, -1)];
            board[IntsToIndex(0, -1)] = temp;
            rotation++;
        }
        /// <summary>
        /// rotate the board counterclockwise by 45% - think of a clock face
        /// from 12 => 11 => 10 => 9
        /// <10, 11, 12> => <9,  10,  11 >
        /// < 9, 0,  1 > => <8,  0,   12 >
        /// < 8, 7,  6 > => <7,  6,   1 >
        /// </summary>
        public void RotateCounterClockwise()
        {
            // This is the reverse of RotateClockwise: (-1,-1) takes (0,-1), and the saved value
            // goes to (-1,0).
            int temp = board[IntsToIndex(-1, -1)];
            board[IntsToIndex(-1, -1)] = board[IntsToIndex(0, -1)];
            board[IntsToIndex(0, -1)] = board[IntsToIndex(1, -1)];
            board[IntsToIndex(1, -1)] = board[IntsToIndex(1, 0)];
            board[IntsToIndex(1, 0)] = board[IntsToIndex(1, 1)];
            board[IntsToIndex(1, 1)] = board[IntsToIndex(0, 1)];
            board[IntsToIndex(0, 1)] = board[IntsToIndex(-1, 1)];
            board[IntsToIndex(-1, 1)] = board[IntsToIndex(-1, 0)];
            board[IntsToIndex(-1, 0)] = temp;
            rotation--;
        }
        /// <summary>
        /// returns the point unchanged
        /// </summary>
        /// <param name="point"></param>
        /// <param name="direction"></param>
        /// <param name="count"></param>
        public Tuple<int, int> RotatePoint(Tuple<int, int> point, int direction, int count)
        {
            for (int i = 0; i < count; i++)
            {
            }
            return point;
        }
        /// <summary>
        /// state 0 => it is the first move - the virtual player is X
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected Tuple<int, int> State_0(Tuple<int, int> input)
        {
            // if not center go center - move to (-1,-1)
            if (IsCenter(input))
                return IntsToIndex(-1, -1);
            // else go the 0,0 position which blocks player
            return IntsToIndex(0, 0);
        }
        /// <summary>
        /// Second State - player has gone but virtual player has not played
        /// handle two winning conditions
        /// First win condition => go to block one more than corner and blocks a win easily
        /// Second win condition => if center is O and corner is P take the opposite corner
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected Tuple<int, int> State_1(Tuple<int, int> input)
        {
            // Worked case: the visitor takes the centre, so State_0 put X on (-1,-1). The visitor
            // then plays (1,1), whose opposite corner holds X, and X answers (-1,1). IsCorner is
            // tested first, so GetOppositeCorner never yields null here.
            if (IsCorner(input) && board[IntsToIndex(0, 0)] == O && board[GetOppositeCorner(input)] == X)
            {
                Tuple<int, int> oppCorner = GetOppositeCorner(input);
                return IntsToIndex(oppCorner.Item1, oppCorner.Item2 * -1);
            }
            else
                return FindBlock(input);
        }
        /// <summary>
        ///  FindBlock is the third state - find the player two in a row and blocks it
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected Tuple<int, int> FindBlock(Tuple<int, int> input)
        {
            // look for a close three in horizontal row
            for (int i = -1; i < 2; i++)
            {
                // A line needs two O and no X. The scan stops at the first X, and open ends up as
                // the one empty square. Rows, then columns, then both diagonals are tried, and the
                // first match wins.
                int count = 0;
                bool bEnd = false;
                Tuple<int, int> open = null;

                for (int j = -1; j < 2; j++)
                {
                    Tuple<int, int> index = IntsToIndex(i, j);
                    if (board[index] == E)
                        open = index;
                    else if (board[index] == O)
                        count++;
                    else
                        bEnd = true;
                    if (bEnd)
                        break;
                }
                if (count == 2 && !bEnd)
                {
                    return open;
                }
            }
            // look for a close three in vertical row
            for (int i = -1; i < 2; i++)
            {
                int count = 0;
                bool bEnd = false;
                Tuple<int, int> open = null;
                for (int j = -1; j < 2; j++)
                {
                    // The arguments are swapped, so j walks down column i.
                    Tuple<int, int> index = IntsToIndex(j, i);
                    if (board[index] == E)
                        open = index;
                    else if (board[index] == O)
                        count++;
                    else
                        bEnd = true;
                    if (bEnd)
                        break;
                }
                if (count == 2 && !bEnd)
                {
                    return open;
                }
            }
            // look for a close three in diagonal
            int count1 = 0;
            bool bEnd1 = false;
            Tuple<int, int> open1 = null;
            for (int i = -1; i < 2; i++)
            {
                // Diagonal (-1,-1), (0,0), (1,1).
                Tuple<int, int> index = IntsToIndex(i, i);
                if (board[index] == E)
                    open1 = index;
                else if (board[index] == O)
                    count1++;
                else
                    bEnd1 = true;
                if (bEnd1)
                    break;
            }
            if (count1 == 2 && !bEnd1)
            {
                return open1;
            }

            // look for a close three in diagonal
            int count2 = 0;
            bool bEnd2 = false;
            Tuple<int, int> open2 = null;
            for (int i = -1; i < 2; i++)
            {
                // Anti-diagonal (-1,1), (0,0), (1,-1).
                Tuple<int, int> index = IntsToIndex(i, -1 * i);
                if (board[index] == E)
                    open2 = index;
                else if (board[index] == O)
                    count2++;
                else
                    bEnd2 = true;
                if (bEnd2)
                    break;
            }
            if (count2 == 2 && !bEnd2)
            {
                return open2;
            }
            // No line needs blocking, so fall back to FindNextOpen.
            return FindNextOpen(input);
        }
/// <summary>
///  We are looking for a row, column or diagonal where the
///  virtual player has two and the third square is open,
///  otherwise we block the player
/// </summary>
/// <param name="input"></param>
/// <returns></returns>
        protected Tuple<int, int> FindWin(Tuple<int, int> input)
        {
            try
            {
                // look for a close three in horizontal row
                for (int i = -1; i < 2; i++)
                {
                    // This mirrors FindBlock for the computer. A line with two X and no O has its
                    // third square empty, and taking that square wins, so State becomes Win before
                    // the square is returned.
                    int count = 0;
                    Tuple<int, int> open = null;
                    for (int j = -1; j < 2; j++)
                    {
                        Tuple<int, int> index = IntsToIndex(i, j);
                        if (board[index] == O)
                        {
                            count = 0;
                            break;
                        }
                        else if (board[index] == E)
                            open = index;
                        else
                            count++;
                    }
                    if (count == 2)
                    {
                        State = STATE.Win;
                        return open;
                    }
                }
                // look for a close three in vertical row
                for (int i = -1; i < 2; i++)
                {
                    int count = 0;
                    Tuple<int, int> open = null;
                    for (int j = -1; j < 2; j++)
                    {
                        Tuple<int, int> index = IntsToIndex(j, i);
                        if (board[index] == O)
                        {
                            count = 0;
                            break;
                        }
                        else if (board[index] == E)
                            open = index;
                        else
                            count++;
                    }
                    if (count == 2)
                    {
                        State = STATE.Win;
                        return open;
                    }
                }
                // look for a close three in diagonal
                int count1 = 0;
                Tuple<int, int> open1 = null;
                for (int i = -1; i < 2; i++)
                {
                    Tuple<int, int> index = IntsToIndex(i, i);
                    if (board[index] == O)
                    {
                        count1 = 0;
                        break;
                    }
                    else if (board[index] == E)
                        open1 = index;
                    else
                        count1++;
                }
                if (count1 == 2)
                {
                    State = STATE.Win;
                    return open1;
                }

                // look for a close three in diagonal
                int count2 = 0;
                Tuple<int, int> open2 = null;
                for (int i = -1; i < 2; i++)
                {
                    Tuple<int, int> index = IntsToIndex(i, -1 * i);
                    if (board[index] == O)
                    {
                        count2 = 0;
                        break;
                    }
                    else if (board[index] == E)
                        open2 = index;
                    else
                        count2++;
                }
                if (count2 == 2)
                {
                    State = STATE.Win;
                    return open2;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("FindWin {0}", ex.Message));
            }

            // No winning square was found, so block instead. Win is checked before block, so a
            // winning square is taken ahead of a block.
            return FindBlock(input);
        }
        /// <summary>
        ///  We are looking for less obvious opportunities
        ///  Same row wins
        ///  Same column wins
        ///  Or return the first open square
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected Tuple<int, int> FindNextOpen(Tuple<int, int> input)
        {
            // look for a same row wins
            if (board[IntsToIndex(0, input.Item2)] == E)
                return IntsToIndex(0, input.Item2);
            // look for a same column wins
            if (board[IntsToIndex(input.Item1, 0)] == E)
                return IntsToIndex(input.Item1, 0);
            // only as a last attempt second to block
            if (move == 2 && input.Item1 == 1 && input.Item2 == 0 && board[IntsToIndex(-1, -1)] == O)
                return IntsToIndex(1, -1);
            // Last resort: the first empty square in row-major order, starting at (-1,-1).
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    Tuple<int, int> index = IntsToIndex(i, j);
                    if (board[index] == E)
                        return index;
                }
            }
            // Reached only when no square is empty. GamesController sends "2,2" for this null.
            State = STATE.Tie; // board is full;
            return null;
        }
        /// <summary>
        /// GetNextMove will contain the logic for determining the next move and the state of the game
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public Tuple<int, int> GetNextMove(Tuple<int, int> input)
        {
            Tuple<int, int> output = null;
            // The visitor's square is placed before the scans so that the block and win checks see
            // it. An occupied square is ignored.
            SetSquare(input, O);
            // move++ passes the old count: 0 runs State_0, 1 runs State_1, and 2 and up run
            // FindWin. Inside those calls move already holds the next count, e.g. 2 during
            // State_1.
            switch(move++)
            {
                case 0:
                    output = State_0(input);
                    if (output != null)
                        SetSquare(output, X);
                    return output;
                case 1:
                    output = State_1(input);
                    if (output != null)
                        SetSquare(output, X);
                    return output;
                // from the third move on, look for a win, otherwise block
                default:
                    output = FindWin(input);
                    // A null output means the board was full. Nothing is written and State is Tie.
                    if (output != null)
                        SetSquare(output, X);
                    return output;
            }
        }
    }
}
