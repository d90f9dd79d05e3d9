/*
 * Drives TicTacToe directly: each player move is a string turned into an index by StringToIndex,
 * GetNextMove returns the computer's reply as a pair or null, and State tells whether play goes
 * on.
 */
using System;
using DBWebsite.Controllers;
using Xunit;

namespace Backend.Tests
{
    public class TicTacToeTests
    {
        static Tuple<int, int> Play(TicTacToe game, string move)
        {
            return game.GetNextMove(game.StringToIndex(move));
        }

        [Fact]
        public void BlocksTwoOfThePlayersInARowThenTakesItsOwnThird()
        {
            var game = new TicTacToe();

            // The player takes -1,-1 and the computer 0,0; after -1,0 the computer blocks -1,1,
            // the third cell of the player's line.
            Assert.Equal(Tuple.Create(0, 0), Play(game, "-1,-1"));
            Assert.Equal(Tuple.Create(-1, 1), Play(game, "-1,0"));
            Assert.Equal(TicTacToe.STATE.Continue, game.State);
            // Answering 1,1 lets the computer complete -1,1, 0,0 and 1,-1, a diagonal, so the
            // state becomes Win.
            Assert.Equal(Tuple.Create(1, -1), Play(game, "1,1"));
            Assert.Equal(TicTacToe.STATE.Win, game.State);
        }

        [Fact]
        public void ReportsATieOnAFullBoard()
        {
            var game = new TicTacToe();
            foreach (var move in new[] { "-1,-1", "-1,0", "1,-1", "0,1" })
            {
                Assert.NotNull(Play(game, move));
            }

            // Four player moves and four replies fill 8 cells; the fifth player move fills the
            // ninth, so no reply comes back and the state is Tie.
            Assert.Null(Play(game, "1,1"));
            Assert.Equal(TicTacToe.STATE.Tie, game.State);
        }
    }
}
