/// <summary>
/// The outcome movePiece reports: refused, plain move, capture, or piece home.
/// </summary>
public enum MoveResults {
    ERROR,
    MOVED,
    CONSUMEDENEMY,
    COMPLETED
}
