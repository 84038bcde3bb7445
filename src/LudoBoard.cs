using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rules that move the pieces on the 15 x 15 board, row 0 at the bottom, column 0 at the left.
/// List index 0 sits at the bottom-left corner, then clockwise. A piece's position is 0 in its base,
/// 1 to 51 on the ring, 52 to 56 in its home column and 57 home at the centre.
/// </summary>
public class LudoBoard : MonoBehaviour {
    public List<LudoPlayer> LudoPlayerList;

    const int Home = 57;
    const int LastRingPosition = 51;

    /// <summary>
    /// The cell as column * 15 + row. Index 0's path goes up column 6, round the cross clockwise to
    /// column 7, row 0, then up column 7 home; each other index's is turned a quarter turn clockwise
    /// per index about the centre (7, 7).
    /// </summary>
    static int Cell(int index, int position) {
        int column = 7;
        int row = position == Home ? 7 : position - LastRingPosition;
        if (position <= LastRingPosition) {
            // Each quarter of the ring is 13 cells: 5 up column 6, 6 left along row 6, 2 up column 0.
            int k = (position - 1) % 13;
            column = k < 5 ? 6 : k < 11 ? 10 - k : 0;
            row = k < 5 ? k + 1 : k < 11 ? 6 : k - 4;
            index += (position - 1) / 13;
        }
        for (int i = 0; i < index % 4; i++) {
            int turned = column;
            column = row;
            row = 14 - turned;
        }
        return column * 15 + row;
    }

    int Owner(LudoPiece piece) {
        return LudoPlayerList.FindIndex(player => Array.IndexOf(player.piece, piece) >= 0);
    }

    static int Target(LudoPiece piece, int n) {
        return piece.isTakenOut() ? piece.position + n : 1;
    }

    /// <summary>
    /// Whether a piece landing on the given position of the ring meets another player's piece there.
    /// </summary>
    bool Hits(LudoPiece piece, int target, LudoPiece other) {
        return target <= LastRingPosition && other.position >= 1 && other.position <= LastRingPosition
            && Owner(other) != Owner(piece) && Cell(Owner(other), other.position) == Cell(Owner(piece), target);
    }

    public bool canMovePiece(LudoPiece piece, int n) {
        if (piece.isCompleted()) {
            return false;
        }
        if (!piece.isTakenOut()) {
            return n == 6;
        }
        return piece.position + n <= Home;
    }

    public bool movesArePossible(LudoPlayer player, int n) {
        return Array.Exists(player.piece, piece => canMovePiece(piece, n));
    }

    public MoveResults movePiece(LudoPiece piece, int n) {
        if (!canMovePiece(piece, n)) {
            return MoveResults.ERROR;
        }
        int from = piece.position;
        piece.position = Target(piece, n);
        piece.setTakenOut(true);
        GameManager.Instance.isAnimating = true;
        MoveResults result = MoveResults.MOVED;
        List<LudoPiece> sentHome = new List<LudoPiece>();
        foreach (LudoPlayer player in LudoPlayerList) {
            foreach (LudoPiece other in player.piece) {
                if (Hits(piece, piece.position, other)) {
                    sentHome.Add(other);
                    StartCoroutine(other.GoHome());
                    result = MoveResults.CONSUMEDENEMY;
                }
            }
        }
        if (piece.position == Home) {
            piece.setCompleted(true);
            result = MoveResults.COMPLETED;
        }
        StartCoroutine(Walk(piece, from, sentHome));
        return result;
    }

    IEnumerator Walk(LudoPiece piece, int from, List<LudoPiece> sentHome) {
        for (int p = from + 1; p <= piece.position; p++) {
            int cell = Cell(Owner(piece), p);
            StartCoroutine(piece.setXY(cell / 15, cell % 15, 0.1f));
            while (piece.isMoveAnimating) {
                yield return null;
            }
        }
        while (sentHome.Exists(other => other.isHomeAnimating)) {
            yield return null;
        }
        GameManager.Instance.isAnimating = false;
    }

    /// <summary>
    /// The best move over the dice slots (0 where a slot is empty): a capture of the opponent's
    /// piece, then a piece home, then a piece out of its base, then the piece furthest along.
    /// </summary>
    public BestCombination GetBestBotMove(LudoPlayer bot, LudoPlayer opponent, int[] dice) {
        BestCombination best = new BestCombination(null, -1);
        int bestScore = -1;
        for (int d = 0; d < dice.Length; d++) {
            foreach (LudoPiece piece in bot.piece) {
                if (dice[d] == 0 || !canMovePiece(piece, dice[d])) {
                    continue;
                }
                int target = Target(piece, dice[d]);
                int score = piece.position;
                if (Array.Exists(opponent.piece, other => Hits(piece, target, other))) {
                    score += 300;
                } else if (target == Home) {
                    score += 200;
                } else if (!piece.isTakenOut()) {
                    score += 100;
                }
                if (score > bestScore) {
                    bestScore = score;
                    best = new BestCombination(piece, d);
                }
            }
        }
        return best;
    }
}
