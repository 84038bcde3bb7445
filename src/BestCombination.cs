/// <summary>
/// The bot's chosen move: the piece and the index of the dice slot, -1 where nothing can move.
/// </summary>
public class BestCombination {
    public LudoPiece piece;
    public int diceNumber;

    public BestCombination(LudoPiece piece, int diceNumber) {
        this.piece = piece;
        this.diceNumber = diceNumber;
    }
}
