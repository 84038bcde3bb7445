/*
 * Plays turns through GameScene's typed commands and checks the handler, players and pieces after
 * each. Every Start loads a fresh scene, so each test, and each second Start inside one, begins
 * from the opening position; only the GameServer and AdMedManager instances carry over. Roll gives
 * a known value through DiceRollWithdnum and runs the engine until no coroutine waits, so the
 * asserts see the settled state. Place sets positions directly to set up captures, wins and bot
 * choices without playing up to them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, as Unity's is, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the "Game" scene as the example does and plays it with its typed commands; the
// dice are given through DiceRollWithdnum so that they are known.
public class GameTests {
    /// <summary>
    /// GameScene.Start runs the engine until the load is done, so the handler returned is the new
    /// scene's.
    /// </summary>
    static LudoGameHandler Start(int players, string type = "offline", int seat = -1) {
        GameScene.Start(players, type, seat);
        return GameScene.handler;
    }

    static LudoPlayer Player(int index) {
        return GameScene.handler.LudoPlayerList[index];
    }

    /// <summary>
    /// Runs frames without ShowRoll, so nothing is printed.
    /// </summary>
    static void Roll(int dnum) {
        GameScene.handler.DiceRollWithdnum(dnum);
        Engine.Run();
    }

    /// <summary>
    /// Sets only the position and flags, marking the piece completed only at 57; no walk runs.
    /// </summary>
    static void Place(LudoPiece piece, int position) {
        piece.position = position;
        piece.setTakenOut(true);
        piece.setCompleted(position == 57);
    }

    /// <summary>
    /// With two players, seats 0 and 2 are active and seat 2's label stays hidden. With one, seat 2
    /// gets one of six names and a picture.
    /// </summary>
    [Fact]
    public void OfflineGameStartsWithSeatZeroToRoll() {
        LudoGameHandler handler = Start(2);
        Assert.True(AdMedManager.Instance.bannerShowing);
        Assert.Equal(new[] { true, false, true, false }, handler.LudoPlayerList.Select(p => p.gameObject.activeSelf));
        Assert.Equal("yellow", Player(2).piece[0].piece.sprite.name);
        Assert.Same(Player(0), handler.currentLudoPlayer);
        Assert.True(handler.DiceRollButton.interactable);
        Assert.True(handler.haath.activeSelf);
        Assert.False(Player(2).statusLbl.gameObject.activeSelf);

        Start(1);
        Assert.Contains(Player(2).statusLbl.text, new[] { "ANU", "OBAMA", "NAMO", "BHAI", "DON", "VK" });
        Assert.True(Player(2).playerPic.gameObject.activeSelf);
        Assert.NotNull(Player(2).playerPic.sprite);
    }

    /// <summary>
    /// Escape opens the confirm screen; no closes it and stays in Game, while yes loads Main Menu.
    /// </summary>
    [Fact]
    public void EscapeAsksBeforeLeaving() {
        LudoGameHandler handler = Start(2);
        GameScene.Command("esc");
        Assert.True(handler.confirmScreen.activeSelf);
        GameScene.Command("no");
        Assert.False(handler.confirmScreen.activeSelf);
        Assert.Equal("Game", Engine.scene);
        GameScene.Command("esc");
        GameScene.Command("yes");
        Assert.Equal("Main Menu", Engine.scene);
    }

    /// <summary>
    /// A 3 with every piece in base moves nothing, so the turn passes round the active seats. With
    /// three players it goes 0, 1, 2, 0.
    /// </summary>
    [Theory]
    [InlineData(2, new[] { 2, 0 })]
    [InlineData(3, new[] { 1, 2, 0 })]
    [InlineData(4, new[] { 1, 2, 3, 0 })]
    public void RollWithNothingToMovePassesTheTurn(int players, int[] order) {
        LudoGameHandler handler = Start(players);
        foreach (int next in order) {
            Roll(3);
            Assert.Same(Player(next), handler.currentLudoPlayer);
            Assert.True(handler.DiceRollButton.interactable);
        }
    }

    /// <summary>
    /// A six is kept in slot 0 and the same player rolls again. The 2 fills slot 1, unused, and the
    /// button stays off until a move.
    /// </summary>
    [Fact]
    public void SixIsKeptAndTheSamePlayerRollsAgain() {
        LudoGameHandler handler = Start(2);
        Roll(6);
        Assert.Same(Player(0), handler.currentLudoPlayer);
        Assert.True(handler.DiceRollButton.interactable);
        Assert.True(Player(0).diceIndicators[0].gameObject.activeSelf);
        Assert.Equal(6, Player(0).diceNumbers[0].NumberOnDice);
        Roll(2);
        Assert.Equal(2, Player(0).diceNumbers[1].NumberOnDice);
        Assert.True(Player(0).diceNumbers[1].isUnused);
        Assert.False(handler.DiceRollButton.interactable);
    }

    /// <summary>
    /// The first tap spends the 6 to bring the piece out at 1. The second spends the 4: 1 + 4 = 5,
    /// column 6, row 5. Both dice are spent, so yellow's turn follows.
    /// </summary>
    [Fact]
    public void PieceComesOutOnASixAndMovesOn() {
        Start(2);
        LudoPiece piece = Player(0).piece[0];
        Roll(6);
        Roll(4);
        GameScene.Command("piece 0");
        Assert.Equal(1, piece.position);
        GameScene.Command("piece 0");
        Assert.Equal(5, piece.position);
        Assert.Equal((6, 5), (piece.getY(), piece.getX()));
        Assert.Same(Player(2), GameScene.handler.currentLudoPlayer);
    }

    [Fact]
    public void CaptureSendsThePieceHomeAndGivesAnotherRoll() {
        LudoGameHandler handler = Start(2);
        // Yellow's position 31 is red's position 5, the cell (6, 5).
        Place(Player(2).piece[0], 31);
        Place(Player(0).piece[0], 1);
        Roll(4);
        GameScene.Command("piece 0");
        Assert.Equal(0, Player(2).piece[0].position);
        Assert.False(Player(2).piece[0].isTakenOut());
        Assert.Same(Player(0), handler.currentLudoPlayer);
        Assert.True(handler.DiceRollButton.interactable);
    }

    /// <summary>
    /// The rolls fill slots 0, 1 and 2. The first tap spends slot 0's six; "dice 2" picks the 3, so
    /// 1 + 3 = 4 and slot 1 stays unused.
    /// </summary>
    [Fact]
    public void StoredDiceAreChosenAmong() {
        Start(2);
        LudoPiece piece = Player(0).piece[0];
        Roll(6);
        Roll(6);
        Roll(3);
        GameScene.Command("piece 0");
        Assert.Equal(1, piece.position);
        Assert.False(Player(0).diceNumbers[0].isUnused);
        GameScene.Command("dice 2");
        GameScene.Command("piece 0");
        Assert.Equal(4, piece.position);
        Assert.False(Player(0).diceNumbers[2].isUnused);
        Assert.True(Player(0).diceNumbers[1].isUnused);
    }

    /// <summary>
    /// Rolling 3 leaves the human nothing to move. The turn is back at seat 0 after each Roll, so
    /// the bot's whole turn ran inside Engine.Run; the loop is capped at 100 rolls.
    /// </summary>
    [Fact]
    public void BotRollsAndMovesByItselfAndTheTurnComesBack() {
        LudoGameHandler handler = Start(1);
        for (int turn = 0; turn < 100 && Player(2).piece.All(p => p.position == 0); turn++) {
            Roll(3);
            Assert.Same(Player(0), handler.currentLudoPlayer);
            Assert.True(handler.DiceRollButton.interactable);
        }
        Assert.Contains(Player(2).piece, p => p.position > 0);
    }

    /// <summary>
    /// Three pieces are home, and 54 + 3 = 57 brings the last one home.
    /// </summary>
    static LudoGameHandler WinAsRed() {
        LudoGameHandler handler = Start(2);
        for (int i = 1; i < 4; i++) {
            Place(Player(0).piece[i], 57);
        }
        Place(Player(0).piece[0], 54);
        Roll(3);
        GameScene.Command("piece 0");
        Assert.True(Player(0).winScreen.activeSelf);
        Assert.True(handler.gameCompletedScreen.activeSelf);
        return handler;
    }

    /// <summary>
    /// yes reloads Game with a new handler and pieces in base; no hides the banner and loads Main
    /// Menu.
    /// </summary>
    [Fact]
    public void LastPieceHomeWinsThenPlayAgainOrLeave() {
        LudoGameHandler handler = WinAsRed();
        GameScene.Command("yes");
        Assert.Equal("Game", Engine.scene);
        Assert.NotSame(handler, GameScene.handler);
        Assert.Equal(0, Player(0).piece[1].position);

        WinAsRed();
        GameScene.Command("no");
        Assert.False(AdMedManager.Instance.bannerShowing);
        Assert.Equal("Main Menu", Engine.scene);
    }

    /// <summary>
    /// As seat 2 the board is turned 180 degrees. This player's roll and move go to sent; values
    /// handed on for the others are applied but add nothing to sent.
    /// </summary>
    [Fact]
    public void OnlineGameSendsThisPlayersPartAndPlaysTheOthers() {
        GameServer server = GameServer.Instance;
        server.sent.Clear();
        LudoGameHandler handler = Start(2, "online", 2);
        Assert.Equal(180f, handler.boardLayout.transform.rotation.eulerAngles.z);
        Assert.True(Player(2).gameObject.activeSelf);

        GameScene.Command("turn 2");
        GameScene.Command("roll");
        Assert.Matches("^dice [1-6]$", server.sent[0]);
        GameScene.Command("turn 2");
        Roll(6);
        Roll(2);
        GameScene.Command("piece 0");
        Assert.Equal("move 16", server.sent.Last());

        int sent = server.sent.Count;
        GameScene.Command("turn 0");
        Assert.Same(Player(2), handler.currentLudoPlayer);
        GameScene.Command("rolled 6");
        GameScene.Command("moved 16");
        Assert.Equal(1, Player(2).piece[0].position);
        Assert.Equal(sent, server.sent.Count);
    }

    /// <summary>
    /// From base only a six moves. From 54, 4 would reach 58, past 57, so the move is refused and
    /// the position kept. A 3 lands exactly home, after which no move is possible.
    /// </summary>
    [Fact]
    public void MovesMustBeExactAndTheBaseNeedsASix() {
        LudoBoard board = Start(2).ludoBoard;
        LudoPiece piece = Player(0).piece[0];
        Assert.Equal(MoveResults.ERROR, board.movePiece(piece, 5));
        Place(piece, 54);
        Assert.Equal(MoveResults.ERROR, board.movePiece(piece, 4));
        Assert.Equal(54, piece.position);
        Assert.False(board.movesArePossible(Player(0), 4));
        Assert.Equal(MoveResults.COMPLETED, board.movePiece(piece, 3));
        Engine.Run();
        Assert.False(board.canMovePiece(piece, 1));
    }

    /// <summary>
    /// Cell(0, 53) is row 53 - 51 = 2 in column 7. Yellow's first cell (6, 1) turned twice becomes
    /// (1, 8) and then (8, 13).
    /// </summary>
    [Fact]
    public void PathTurnsIntoTheHomeColumnAndTurnsWithTheSeat() {
        LudoBoard board = Start(2).ludoBoard;
        LudoPiece piece = Player(0).piece[0];
        Place(piece, 49);
        board.movePiece(piece, 4);
        Engine.Run();
        Assert.Equal((7, 2), (piece.getY(), piece.getX()));
        LudoPiece yellow = Player(2).piece[0];
        board.movePiece(yellow, 6);
        Engine.Run();
        Assert.Equal((8, 13), (yellow.getY(), yellow.getX()));
    }

    [Fact]
    public void BotPrefersCaptureThenHomeThenOutThenFurthest() {
        LudoBoard board = Start(1).ludoBoard;
        LudoPlayer bot = Player(2), me = Player(0);
        Place(bot.piece[0], 10);
        Place(bot.piece[1], 20);
        Place(bot.piece[2], 53);
        // Red's position 40 is the bot's 14.
        Place(me.piece[0], 40);
        int[] dice = { 4, 6, 0, 0 };
        // 10 + 4 captures for a score of 310. At 41 that capture is gone, and 53 + 4 = 57 scores
        // 253. From 50, both dice score 50, but the base six scores 100. With only a 4, the
        // furthest piece wins, and ties keep the earlier slot.
        BestCombination best = board.GetBestBotMove(bot, me, dice);
        Assert.Equal((bot.piece[0], 0), (best.piece, best.diceNumber));
        Place(me.piece[0], 41);
        best = board.GetBestBotMove(bot, me, dice);
        Assert.Equal((bot.piece[2], 0), (best.piece, best.diceNumber));
        Place(bot.piece[2], 50);
        best = board.GetBestBotMove(bot, me, dice);
        Assert.Equal((bot.piece[3], 1), (best.piece, best.diceNumber));
        best = board.GetBestBotMove(bot, me, new[] { 4, 0, 0, 0 });
        Assert.Equal((bot.piece[2], 0), (best.piece, best.diceNumber));
        Assert.Equal(-1, board.GetBestBotMove(bot, me, new int[4]).diceNumber);
    }
}
