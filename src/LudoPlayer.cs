/*
 * Holds one seat's UI references: its pieces, its sub-die buttons and values, and its frame,
 * picture and label. hasWon reports victory once all four pieces are completed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LudoPlayer : MonoBehaviour {
    public string color;
    int numberRolled;
    public bool hasRolledSix;
    public LudoPiece[] piece;

    public Button[] diceIndicators;
    public Dice[] diceNumbers;
    public GameObject winScreen;
    public Image diceIndicatorsBg;
    public Image frame;
    public Image subDiceTapHelper;
    public Image playerPic;

    public Text statusLbl;

    public LudoPlayer(string color) {
    }

    public void rollDice() {
    }

    public LudoPiece getPiece(int pieceNumber) {
        return piece[pieceNumber];
    }

    public String getColor() {
        return color;
    }

    public int getNumberRolled() {
        return numberRolled;
    }

    public string tostring() {
        return "Player " + color;
    }
    public bool hasWon() {
        // Checks only the first four entries of piece.
        for (int i = 0; i < 4; i++) {
            if (!piece[i].isCompleted()) {
                return false;
            }
        }
        return true;
    }

}
