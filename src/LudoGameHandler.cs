/*
 * Runs a Ludo match on a UI board: it rolls the die for the active seat, keeps a six and every
 * later roll in that turn as up to four sub-dice, lets the active human or bot choose a piece and
 * a die, and hands the move to LudoBoard. Control flows from DiceRoll to DiceRollWithdnum, then
 * SubDiceRoutine or ProcessDiceRolled, then piece and die taps, then MoveLudoPiece and
 * ProcessMoveResult, which grants another turn, re-enables pieces or passes the turn on. Online,
 * the local roll and move go to GameServer, and its callbacks replay other seats' rolls, moves and
 * turn changes through these same methods. numberOnMainDice, totalDiceinturn,
 * totalActiveDiceinturn and currentTurnPlayed are shared state across these coroutines.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class LudoGameHandler : MonoBehaviour {
    private System.Random randomNo;
    /// <summary>
    /// Number of sub-die slots a player has; GetFirstFreeSubDice and BotMovePiece size their search
    /// and arrays by it.
    /// </summary>
    private static int MaxSubDice = 4;
    public List<Sprite> PiecesType;
    public LudoPlayer currentLudoPlayer;
    public List<LudoPlayer> LudoPlayerList = new List<LudoPlayer>();
    public LudoBoard ludoBoard;

    public Image boardLayout;
    public List<Sprite> OpponentsImages;

    public GameObject haath, haathR;
    public Button DiceRollButton;
    public Transform[] diceRollPos;
    public Transform diceRoll;
    /// <summary>
    /// Value of the latest roll; it is used directly whenever at most one sub-die slot has been
    /// filled this turn.
    /// </summary>
    private int numberOnMainDice = 0;
    /// <summary>
    /// Count of sub-die slots filled this turn, a high-water mark that only TurnChanged with change
    /// set resets; slots below it are the ones loops inspect.
    /// </summary>
    private int totalDiceinturn = 0;
    /// <summary>
    /// Count of sub-dice still unspent; SubDiceRoutine adds one per roll and ProcessMoveResult
    /// takes one away per move.
    /// </summary>
    private int totalActiveDiceinturn = 0;

    private LudoPiece pieceTapped;
    private LudoPlayer playerMe;

    public GameObject gameCompletedScreen;
    public GameObject confirmScreen;

    private readonly string[] OpponentsName = { "ANU", "OBAMA", "NAMO", "BHAI", "DON", "VK" };
    public GameObject[] dice_Roll_Animation = new GameObject[6];

    /// <summary>
    /// Gate for LudoPieceClicked: true once a move is made and false only while the active side may
    /// pick a piece.
    /// </summary>
    private bool currentTurnPlayed = true;
    private int selectedDiceIndicator = -1;
    private int pieceNumberTapped = -1;
    /// <summary>
    /// Sub-die slot chosen before a piece, or -1; HandlePieceClicked moves with it when several
    /// dice are unspent.
    /// </summary>
    private int diceTapped = -1;
    /// <summary>
    /// Seat the local player sits in, 0 to 3; it sets the board rotation and the mapping in
    /// GetListId.
    /// </summary>
    private int playerSeat = 0;
    private int howManyPlayers = 1;

    void Awake() {
        // What the game server hands on from the other players reaches this board.
        GameServer.Instance.onTurn = turnId => TurnChanged(turnId);
        GameServer.Instance.onDice = DiceRollWithdnum;
        GameServer.Instance.onMove = MoveOpponent;
    }

    void Start() {
        AdMedManager.Instance.ShowBanner();
        randomNo = new System.Random();
        howManyPlayers = GameManager.Instance.howManyPlayers;
        DisableMainDice();
        playerSeat = 0;
        // The local player is always list entry 0, whatever seat the server assigns.
        playerMe = LudoPlayerList[0];
        currentLudoPlayer = LudoPlayerList[playerSeat];
       

        // Must run before ActivateOtherPlayers, which reads the playerSeat set here.
        SetUpBoard(GameManager.Instance.GetPlayerSeat());

        ActivateOtherPlayers();
        if (GameManager.Instance.GType == "offline") {
            // Offline matches start at once with turn 0; online, the first turn arrives through
            // onTurn.
            TurnChanged(0);
        }

        if (howManyPlayers == 1) {
            // One index picks both the name and the picture, so OpponentsImages needs at least six
            // entries.
            int rand = randomNo.Next(0, 6);
            LudoPlayerList[2].statusLbl.gameObject.SetActive(true);
            LudoPlayerList[2].statusLbl.text = OpponentsName[rand];

            LudoPlayerList[2].playerPic.gameObject.SetActive(true);
            LudoPlayerList[2].playerPic.sprite = OpponentsImages[rand];

        }
    }

    /// <summary>
    /// A seat of -1 leaves the default layout. Otherwise the board turns 90 degrees per seat and
    /// piece sprites shift by the seat. For example, seat 1 gives list entry 0 sprite 1 and entry 3
    /// sprite 0.
    /// </summary>
    public void SetUpBoard(int playerSeatPos) {
        if (playerSeatPos == -1) {
            return;
        }

        playerSeat = playerSeatPos;
        int angle = playerSeatPos * 90;
        boardLayout.transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
        Utilities.Log("Changing Turn to player no " + playerSeatPos + " angle " + angle);
        for (int i = 0; i < LudoPlayerList.Count; i++) {
            for (int j = 0; j < LudoPlayerList[i].piece.Length; j++) {
                LudoPlayerList[i].piece[j].piece.sprite = PiecesType[(playerSeatPos + i) % 4];
            }
        }
    }

    void Update() {
        // Escape (the Android back button) opens the leave-game confirmation rather than leaving
        // at once.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            ExitMethod();
        }
    }

    void DisableMainDice() {
        haath.SetActive(false);
        haathR.SetActive(false);
        DiceRollButton.interactable = false;
        for (int y = 0; y < dice_Roll_Animation.Length; y++) {
            dice_Roll_Animation[y].SetActive(false);
        }
    }

    /// <summary>
    /// The opposite seat is always shown; a third player adds the next seat and a fourth adds the
    /// one after that.
    /// </summary>
    void ActivateOtherPlayers() {
        LudoPlayerList[GetListId((playerSeat + 2) % 4)].gameObject.SetActive(true);
        if (howManyPlayers >= 3) {
            LudoPlayerList[GetListId((playerSeat + 1) % 4)].gameObject.SetActive(true);
        }
        if (howManyPlayers == 4) {
            LudoPlayerList[GetListId((playerSeat + 3) % 4)].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Maps a seat-based turn id to a list index. It is the identity for seat 0 and otherwise a
    /// shift by two, so applying it twice returns the input. For example, with seat 2, turn 0 maps
    /// to list 2.
    /// </summary>
    int GetListId(int turnId) {
        return playerSeat == 0 ? turnId : (turnId + 2) % 4;
    }

    public void TurnChanged(int turnId, bool change = true) {
        // These resets act on the outgoing player, because currentLudoPlayer is replaced only
        // further down.
        ResetSelection();
        DisableAllPieces();
        // With change false, as after a six, the sub-dice already shown stay in place and the turn
        // continues.
        if (change) {
            ResetAllDiceInd();
            totalDiceinturn = 0;
            totalActiveDiceinturn = 0;
        }
        numberOnMainDice = 0;

        // An id outside 0 to 3 only clears the board; DeclareWinner uses -1 this way to end play.
        if (turnId < 0 || turnId > 3) {
            return;
        }

        DisableMainDice();
        diceRoll.position = diceRollPos[GetListId(turnId)].position;
        currentLudoPlayer = LudoPlayerList[GetListId(turnId)];
        ReorderZ();

        // Only the local player, or any human seat offline, gets the roll button; online opponents
        // wait for onDice.
        if (currentLudoPlayer == playerMe) {
            Utilities.Log("Changing Turn to ME");
            ActivateHaath(GetListId(turnId));
            DiceRollButton.interactable = true;
        } else {
            Utilities.Log("Changing Turn to player no " + turnId);
            if (GameManager.Instance.GType == "offline") {
                // With a single human player, every other seat is a bot that rolls by itself.
                if (howManyPlayers == 1) {
                    StartCoroutine(BotPlay());
                } else {
                    ActivateHaath(turnId);
                    DiceRollButton.interactable = true;
                }
            }
        }
    }

    IEnumerator RepeatTurn() {
        Utilities.Log("RepeatTurn ");
        yield return new WaitForSeconds(1f);
        int cpIndex = LudoPlayerList.IndexOf(currentLudoPlayer);
        // cpIndex is a list index, and TurnChanged maps it back through GetListId. Because that
        // mapping undoes itself, the same player keeps the turn. For example, seat 2 and index 1
        // give 3, which TurnChanged maps back to 1.
        TurnChanged(GetListId(cpIndex), false);
    }

    /// <summary>
    /// Seats 1 and 2 use the right-hand hand graphic and seats 0 and 3 the left-hand one.
    /// </summary>
    public void ActivateHaath(int turnId) {
        if (turnId == 1 || turnId == 2) {
            haath.SetActive(false);
            haathR.SetActive(true);
        } else {
            haath.SetActive(true);
            haathR.SetActive(false);
        }

    }

    /// <summary>
    /// Picks the next list index by player count. One or two players alternate opposite entries
    /// (+2). Three players step by one and skip the last entry; with four entries, index 2 becomes
    /// 3 and is bumped to 4, which wraps to 0. Four players step by one. The result is passed to
    /// TurnChanged as the turn id.
    /// </summary>
    IEnumerator setNextLudoPlayer(float delay) {
        // Hides the six highlight frame before the delay, so it does not linger while the turn
        // passes.
        currentLudoPlayer.frame.gameObject.SetActive(false);
        Utilities.Log("setNextLudoPlayer ");
        yield return new WaitForSeconds(delay);
        int nextIndex = 0;
        switch (howManyPlayers) {
            case 1:
            case 2:
                nextIndex = LudoPlayerList.IndexOf(currentLudoPlayer) + 2;
                break;
            case 3:
                nextIndex = LudoPlayerList.IndexOf(currentLudoPlayer) + 1;
                if (nextIndex == LudoPlayerList.Count - 1) {
                    nextIndex = nextIndex + 1;
                }
                break;
            case 4:
                nextIndex = LudoPlayerList.IndexOf(currentLudoPlayer) + 1;
                break;
        }
        nextIndex = nextIndex % LudoPlayerList.Count;
        TurnChanged(nextIndex);
    }

    /// <summary>
    /// Biased roll: one time in three, a non-six is drawn again. This lifts the chance of a six
    /// from 1/6 to 1/6 + (1/3)(5/6)(1/6) = 23/108, about 21%.
    /// </summary>
    public void DiceRoll() {
        int diceRollNumber = randomNo.Next(1, 7);
        int chance = randomNo.Next(1, 4);
        if (chance == 1 && diceRollNumber != 6) {
            diceRollNumber = randomNo.Next(1, 7);
        }
        // With two or more unspent sub-dice, a six is redrawn from 1 to 5, so this roll cannot add
        // another repeat.
        if (totalActiveDiceinturn >= 2 && diceRollNumber == 6) {
            diceRollNumber = randomNo.Next(1, 6);
        }
        // Shown locally first and then sent, so other clients replay the same value through
        // onDice.
        DiceRollWithdnum(diceRollNumber);
        SendDiceToServer(diceRollNumber);

    }

    /// <summary>
    /// Restacks the UI so pieces lower on the board draw above those higher up, and the active
    /// player's group draws above the others.
    /// </summary>
    private void ReorderZ() {
        for (int i = 0; i < LudoPlayerList.Count; i++) {
            int[] distances = new int[4];
            RectTransform playerRect = LudoPlayerList[i].GetComponent<RectTransform>();

            if (LudoPlayerList[i] == currentLudoPlayer) {
                // The active player's group goes to sibling 3; the others keep their list order.
                playerRect.SetSiblingIndex(3);
            } else {
                playerRect.SetSiblingIndex(i);
            }

            for (int k = 0; k < 4; k++) {
                // Turns local y back into a grid row (setXY places rows 52.467 units apart from
                // -316), so distance is 15 minus the row. For example, y = -316 gives row 0 and
                // distance 15.
                float row = (316.0f + LudoPlayerList[i].piece[k].GetComponent<RectTransform>().localPosition.y) / 52.5f;
                distances[k] = 15 - Mathf.RoundToInt(row);
            }
            int counter = 0;
            // Sorting by distance puts pieces higher on the board at lower sibling indices,
            // starting at 2, so they draw first and end up underneath. A piece whose distance
            // falls outside 0 to 15 is not moved.
            for (int j = 0; j <= 15; j++) {
                for (int k = 0; k < 4; k++) {
                    if (distances[k] == j) {
                        RectTransform pieceRect = LudoPlayerList[i].piece[k].GetComponent<RectTransform>();
                        pieceRect.SetSiblingIndex(2 + counter);
                        counter++;
                    }
                }
            }

        }
        // Set again once all are placed, since the later players' moves push it down.
        currentLudoPlayer.GetComponent<RectTransform>().SetSiblingIndex(3);
    }

    /// <summary>
    /// A six, or any roll after one in the same turn, becomes a sub-die. A plain first roll is used
    /// straight from numberOnMainDice.
    /// </summary>
    public void DiceRollWithdnum(int dnum) {
        SoundManagerScript.diceAudioSource.Play();
        DisableMainDice();
        numberOnMainDice = dnum;
        dice_Roll_Animation[dnum - 1].SetActive(true);
        if (dnum == 6 || totalDiceinturn > 0) {
            StartCoroutine(SubDiceRoutine());
        } else {
            StartCoroutine(ProcessDiceRolled(0.8f));
        }
    }

    /// <summary>
    /// Hands out a new slot while fewer than four are filled. After that it reuses the first slot
    /// whose die is already spent, and returns -1 if all four are unspent.
    /// </summary>
    public int GetFirstFreeSubDice() {
        if (totalDiceinturn < MaxSubDice) {
            return totalDiceinturn;
        }
        // isUnused false here means the slot's die has been spent, so the slot can be refilled.
        for (int i = 0; i < currentLudoPlayer.diceIndicators.Length; i++) {
            if (!currentLudoPlayer.diceNumbers[i].isUnused) {
                return i;
            }
        }
        return -1;
    }
    IEnumerator SubDiceRoutine() {
        yield return new WaitForSeconds(0.8f);

        int freesubdice = GetFirstFreeSubDice();
        ShowSubDice(freesubdice, numberOnMainDice);
        // Only a freshly opened slot raises totalDiceinturn; a reused slot leaves the count as it
        // is.
        if (freesubdice == totalDiceinturn) {
            totalDiceinturn += 1;
        }
        totalActiveDiceinturn += 1;
        DisableMainDice();
        if (numberOnMainDice == 6) {
            SoundManagerScript.rolledSixAudioSource.Play();
            // Online, an opponent's extra roll arrives from the server, so only the local player
            // or an offline seat repeats the turn here.
            if (currentLudoPlayer == playerMe || GameManager.Instance.GType == "offline") {
                StartCoroutine(RepeatTurn());
            }
        } else {
            EnableSubDiceInteraction();
            StartCoroutine(ProcessDiceRolled(0.3f));
        }
    }

    /// <summary>
    /// If no die can move any piece, the turn ends: offline it passes at once, and online the local
    /// client sends the no-move code. Otherwise the bot moves or the human may pick a piece.
    /// </summary>
    IEnumerator ProcessDiceRolled(float delay) {
        yield return new WaitForSeconds(delay);
        Utilities.Log("in ProcessDiceRolled");
        if (!CheckAnyMovePossible()) {
            if (GameManager.Instance.GType == "offline") {
                StartCoroutine(setNextLudoPlayer(0.1f));
            } else {
                // Encodes as (0 + 1) * 10 - 1 = 9, which MoveOpponent decodes to piece -1 and
                // ignores.
                SendMoveToServer(0, -1);
            }
        } else {
            // With one human player, any other seat is a bot, so it moves instead of waiting for
            // taps.
            if (howManyPlayers == 1 && currentLudoPlayer != playerMe) {
                StartCoroutine(BotMovePiece(0.1f));
            } else {
                if (currentLudoPlayer == playerMe || GameManager.Instance.GType == "offline") {
                    currentTurnPlayed = false;
                    EnablePieces();
                }
            }
        }
    }

    public void ShowSubDice(int indNo, int diceNo) {
        currentLudoPlayer.diceIndicatorsBg.gameObject.SetActive(true);
        currentLudoPlayer.diceIndicators[indNo].gameObject.SetActive(true);

        currentLudoPlayer.diceIndicators[indNo].interactable = false;
        for (int i = 0; i < currentLudoPlayer.diceNumbers[indNo].diceIndicatorsNumbers.Length; i++) {
            currentLudoPlayer.diceNumbers[indNo].diceIndicatorsNumbers[i].SetActive(false);
        }
        // Shows only the face for diceNo, which must be 1 to 6, then marks the slot unspent and
        // unselected.
        currentLudoPlayer.diceNumbers[indNo].diceIndicatorsNumbers[diceNo - 1].SetActive(true);
        currentLudoPlayer.diceNumbers[indNo].NumberOnDice = diceNo;
        currentLudoPlayer.diceNumbers[indNo].SetUnUsed(true);
        currentLudoPlayer.diceNumbers[indNo].SetSelected(false);
    }

    /// <summary>
    /// Die taps are allowed only for a human seat: never for a bot, and online only on the local
    /// player's turn.
    /// </summary>
    public void EnableSubDiceInteraction() {
        if (howManyPlayers == 1 && currentLudoPlayer != playerMe) {
            return;
        }

        // Only slots below totalDiceinturn that are still unspent become tappable.
        if (GameManager.Instance.GType != "offline" && currentLudoPlayer != playerMe) {
            return;
        }

        for (int i = 0; i < totalDiceinturn; i++) {
            if (currentLudoPlayer.diceNumbers[i].isUnused) {
                currentLudoPlayer.diceIndicators[i].interactable = true;
            }
        }
    }

    /// <summary>
    /// Clears the active player's die and piece selection and hides the hint that asks for a die
    /// tap.
    /// </summary>
    public void ResetSelection() {
        DeselectAllDices();
        for (int i = 0; i < 4; i++) {
            currentLudoPlayer.piece[i].SetSelected(false);
        }
        pieceTapped = null;
        diceTapped = -1;
        currentLudoPlayer.subDiceTapHelper.gameObject.SetActive(false);
    }

    public bool CheckAnyMovePossible() {
        // With at most one slot filled, the main die decides; with more, any unspent sub-die that
        // allows a move is enough.
        if (totalDiceinturn <= 1) {
            return ludoBoard.movesArePossible(currentLudoPlayer, numberOnMainDice);
        }
        for (int i = 0; i < totalDiceinturn; i++) {
            if (currentLudoPlayer.diceNumbers[i].isUnused) {
                int diceNumber = currentLudoPlayer.diceNumbers[i].NumberOnDice;
                if (ludoBoard.movesArePossible(currentLudoPlayer, diceNumber)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Gathers the bot's unspent dice, with 0 for spent slots, and asks LudoBoard for the best
    /// piece and slot.
    /// </summary>
    IEnumerator BotMovePiece(float delay) {
        yield return new WaitForSeconds(delay);
        int[] dicenum = new int[MaxSubDice];
        // With a single roll, only slot 0 carries a value, taken from the main die.
        if (totalDiceinturn > 1) {
            for (int i = 0; i < MaxSubDice; i++) {
                dicenum[i] = 0;
                if (currentLudoPlayer.diceNumbers[i].isUnused) {
                    dicenum[i] = currentLudoPlayer.diceNumbers[i].NumberOnDice;
                }
            }
        } else {
            dicenum[0] = numberOnMainDice;
        }

        BestCombination bc = ludoBoard.GetBestBotMove(currentLudoPlayer, playerMe, dicenum);
        Utilities.Log("BestCombination " + bc.diceNumber + " " + dicenum[0] + " " + dicenum[1] + " " + dicenum[2] + " " + dicenum[3]);
        // A negative diceNumber means no move was found, so the turn passes.
        if (bc.diceNumber >= 0) {
            currentTurnPlayed = false;
            // With one die this moves at once; with several, HandlePieceClicked returns early for
            // a bot and the tap below makes the move, using diceNumber as the slot index.
            HandlePieceClicked(bc.piece);

            if (totalDiceinturn > 1) {
                DiceIndicatorTapped(bc.diceNumber);
            }
        } else {
            StartCoroutine(setNextLudoPlayer(0.1f));
        }
    }

    /// <summary>
    /// True only when the piece belongs to the active player; a piece that belongs to no player
    /// gives false.
    /// </summary>
    public bool IsValidPieceTapped(LudoPiece piece) {
        for (int i = 0; i < LudoPlayerList.Count; i++) {
            for (int j = 0; j < LudoPlayerList[i].piece.Length; j++) {
                if (LudoPlayerList[i].piece[j] == piece) {
                    if (LudoPlayerList.IndexOf(currentLudoPlayer) == i) {
                        return true;
                    } else {
                        return false;
                    }

                }
            }
        }
        return false;
    }

    /// <summary>
    /// Tapping a die with no piece chosen selects that die for the next piece tap. With a piece
    /// already chosen, it moves that piece if the die is unspent.
    /// </summary>
    public void DiceIndicatorTapped(int dnum) {
        if (GameManager.Instance.isAnimating) {
            return;
        }
        Utilities.Log("DiceIndicatorTapped");
        // Drops a remembered piece that belongs to a player other than the active one, so it is
        // never moved.
        if (pieceTapped && !IsValidPieceTapped(pieceTapped)) {
            pieceTapped = null;
        }

        if (pieceTapped == null) {
            Utilities.Log("pieceTapped is not set");
            DeselectAllDices();
            currentLudoPlayer.diceNumbers[dnum].SetSelected(true);
            diceTapped = dnum;
        } else {
            if (currentLudoPlayer.diceNumbers[dnum].isUnused) {
                int diceNumber = currentLudoPlayer.diceNumbers[dnum].NumberOnDice;
                MoveLudoPiece(pieceTapped, diceNumber, dnum);
            }
        }
    }

    public void DeselectAllDices() {
        for (int i = 0; i < totalDiceinturn; i++) {
            currentLudoPlayer.diceNumbers[i].SetSelected(false);
        }
    }

    /// <summary>
    /// Returns ERROR without sound, sending or state changes when the board refuses the move.
    /// Otherwise the move is announced, and the follow-up runs once the animation ends.
    /// </summary>
    public MoveResults MoveLudoPiece(LudoPiece piece, int howManySquares, int subdicenum = -1) {
        int pieceNumber = piece.getPieceNumber();
        MoveResults result = ludoBoard.movePiece(piece, howManySquares);
        if (result == MoveResults.ERROR) {
            return result;
        }
        SoundManagerScript.playerAudioSource.Play();
        SendMoveToServer(pieceNumber, howManySquares);
        // Blocks further piece taps until ProcessMoveResult enables pieces again.
        currentTurnPlayed = true;
        currentLudoPlayer.frame.gameObject.SetActive(false);
        StartCoroutine(ProcessMoveResult(result, subdicenum));
        return result;

    }
    IEnumerator ProcessMoveResult(MoveResults result, int subdicenum) {
        // Waits for the animation so restacking and the next decision see final positions.
        while (GameManager.Instance.isAnimating) {
            yield return new WaitForSeconds(0.1f);
        }

        ReorderZ();

        // A negative slot means the main die was used, so no indicator needs to be spent.
        if (subdicenum >= 0) {
            currentLudoPlayer.diceNumbers[subdicenum].SetUnUsed(false);
            currentLudoPlayer.diceIndicators[subdicenum].interactable = false;
            ResetSelection();
        }
        Utilities.Log("ProcessMoveResult + " + result);
        if (totalActiveDiceinturn > 0) {
            totalActiveDiceinturn -= 1;
        }
        // Reaching home or capturing gives another roll; a finished player wins instead.
        if (result == MoveResults.COMPLETED) {
            if (currentLudoPlayer.hasWon()) {
                DeclareWinner(currentLudoPlayer);
                yield break;
            }
            SoundManagerScript.safeHouseAudioSource.Play();
            StartCoroutine(RepeatTurn());
        } else if (result == MoveResults.CONSUMEDENEMY) {
            SoundManagerScript.dismissalAudioSource.Play();
            StartCoroutine(RepeatTurn());
        } else {

            // With no unspent dice the turn ends. Online, the next turn comes from the server's
            // onTurn.
            if (totalActiveDiceinturn <= 0) {
                if (GameManager.Instance.GType == "offline") {
                    StartCoroutine(setNextLudoPlayer(0.8f));
                }
            } else {
                // Dice remain: play continues with the next die if any move is possible, otherwise
                // the turn passes offline.
                if (CheckAnyMovePossible()) {
                    if (howManyPlayers == 1 && currentLudoPlayer != playerMe) {
                        StartCoroutine(BotMovePiece(0.8f));
                    } else {
                        EnablePieces();
                        currentTurnPlayed = false;
                    }
                } else {
                    if (GameManager.Instance.GType == "offline") {
                        StartCoroutine(setNextLudoPlayer(0.8f));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides and clears all four indicator slots of the active player and marks every slot spent.
    /// </summary>
    public void ResetAllDiceInd() {
        currentLudoPlayer.diceIndicatorsBg.gameObject.SetActive(false);
        for (int i = 0; i < currentLudoPlayer.diceIndicators.Length; i++) {
            currentLudoPlayer.diceIndicators[i].gameObject.SetActive(false);
            currentLudoPlayer.diceNumbers[i].isUnused = false;
            currentLudoPlayer.diceNumbers[i].NumberOnDice = 0;
            for (int j = 0; j < currentLudoPlayer.diceNumbers[i].diceIndicatorsNumbers.Length; j++) {
                currentLudoPlayer.diceNumbers[i].diceIndicatorsNumbers[j].SetActive(false);
            }
        }
    }

    /// <summary>
    /// The short pause lets the bot's roll be seen after its turn starts.
    /// </summary>
    IEnumerator BotPlay() {
        yield return new WaitForSeconds(0.8f);
        DiceRoll();
    }

    /// <summary>
    /// Makes pieces tappable when some remaining die can move them; with several dice the set is
    /// the union over unspent dice.
    /// </summary>
    public void EnablePieces() {
        bool hasInactivePiece = false;
        for (int i = 0; i < currentLudoPlayer.piece.Length; i++) {
            LudoPiece piece = currentLudoPlayer.getPiece(i);
            // Records whether any piece is still waiting to be taken out, which decides whether a
            // six shows the highlight frame.
            if (!piece.isTakenOut()) {
                hasInactivePiece = true;
                break;
            }
        }


        if (totalDiceinturn <= 1) {
            for (int i = 0; i < currentLudoPlayer.piece.Length; i++) {
                LudoPiece piece = currentLudoPlayer.getPiece(i);
                if (ludoBoard.canMovePiece(piece, numberOnMainDice)) {
                    currentLudoPlayer.piece[i].Enable();
                }
            }
        } else {
            for (int j = 0; j < totalDiceinturn; j++) {
                if (currentLudoPlayer.diceNumbers[j].isUnused) {
                    int diceNumber = currentLudoPlayer.diceNumbers[j].NumberOnDice;
                    if (hasInactivePiece && diceNumber == 6) {
                        currentLudoPlayer.frame.gameObject.SetActive(true);
                    }
                    for (int i = 0; i < currentLudoPlayer.piece.Length; i++) {
                        LudoPiece piece = currentLudoPlayer.getPiece(i);
                        if (ludoBoard.canMovePiece(piece, diceNumber)) {
                            currentLudoPlayer.piece[i].Enable();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Covers every player's pieces, so no piece stays tappable across a turn change.
    /// </summary>
    public void DisableAllPieces() {
        for (int i = 0; i < LudoPlayerList.Count; i++) {
            for (int j = 0; j < LudoPlayerList[i].piece.Length; j++) {
                LudoPlayerList[i].piece[j].SetSelected(false);
                LudoPlayerList[i].piece[j].Disable();
            }
        }
    }

    /// <summary>
    /// Ignores taps after a move has been made this step or while an animation runs.
    /// </summary>
    public void LudoPieceClicked(LudoPiece piece) {
        if (currentTurnPlayed) {
            return;
        }
        if (GameManager.Instance.isAnimating) {
            return;
        }
        Utilities.Log("LudoPieceClicked " + totalDiceinturn + "  " + totalActiveDiceinturn);
        HandlePieceClicked(piece);
    }

    public void HandlePieceClicked(LudoPiece piece) {
        int pieceno = piece.getPieceNumber();
        // Rejects piece numbers outside 0 to 3, the range SendMoveToServer's encoding carries.
        if (pieceno < 0 || pieceno > 3) {
            return;
        }
        pieceNumberTapped = pieceno;

        if (pieceTapped) {
            pieceTapped.SetSelected(false);
        }
        pieceTapped = piece;
        pieceTapped.SetSelected(true);

        // With one die there is nothing to choose, so the piece moves with the main die value.
        if (totalDiceinturn <= 1) {
            MoveLudoPiece(piece, numberOnMainDice);
        } else {
            // A bot's die choice comes afterwards through DiceIndicatorTapped.
            if (howManyPlayers == 1 && currentLudoPlayer != playerMe) {
                return;
            }
            // Several unspent dice: a piece at home tries each unspent six in slot order until one
            // move succeeds. A piece already out asks the player to tap a die. For example, with
            // 6, 6 and 3 and a piece at home, the first six slot is used.
            if (totalActiveDiceinturn > 1) {
                if (diceTapped >= 0) {
                    int diceNumber = currentLudoPlayer.diceNumbers[diceTapped].NumberOnDice;
                    MoveLudoPiece(piece, diceNumber, diceTapped);
                } else {
                    if (!piece.isTakenOut()) {
                        for (int i = 0; i < totalDiceinturn; i++) {
                            if (currentLudoPlayer.diceNumbers[i].isUnused && currentLudoPlayer.diceNumbers[i].NumberOnDice == 6) {
                                MoveResults result = MoveLudoPiece(piece, currentLudoPlayer.diceNumbers[i].NumberOnDice, i);
                                if (result != MoveResults.ERROR) {
                                    return;
                                }
                            }
                        }
                    } else {
                        currentLudoPlayer.subDiceTapHelper.gameObject.SetActive(true);
                        EnableSubDiceInteraction();
                    }
                }
            } else {
                // One unspent die left: the first unspent slot whose move the board accepts is
                // used.
                for (int i = 0; i < totalDiceinturn; i++) {
                    if (currentLudoPlayer.diceNumbers[i].isUnused) {
                        MoveResults result = MoveLudoPiece(piece, currentLudoPlayer.diceNumbers[i].NumberOnDice, i);
                        if (result != MoveResults.ERROR) {
                            return;
                        }
                    }
                }
            }
        }
    }

    public void DeclareWinner(LudoPlayer winner) {
        // Turn id -1 clears dice and selections and disables every piece without starting a new
        // turn.
        TurnChanged(-1, true);
        SoundManagerScript.winAudioSource.Play();
        winner.winScreen.SetActive(true);
        // Started by name, so the string must match the coroutine's method name.
        StartCoroutine("GameCompletedRoutine");
    }

    /// <summary>
    /// Reloading the game scene starts a fresh match.
    /// </summary>
    public void yesGameCompleted() {
        SoundManagerScript.buttonAudioSource.Play();
        SceneManager.LoadScene("Game");
    }

    public void noGameCompleted() {
        SoundManagerScript.buttonAudioSource.Play();
        AdMedManager.Instance.HideBanner();
        SceneManager.LoadScene("Main Menu");
    }

    IEnumerator GameCompletedRoutine() {
        yield return new WaitForSeconds(1.5f);
        gameCompletedScreen.SetActive(true);
    }

    /// <summary>
    /// Only opens the confirmation; yesMethod or noMethod decide.
    /// </summary>
    public void ExitMethod() {
        SoundManagerScript.buttonAudioSource.Play();
        confirmScreen.SetActive(true);
    }

    public void yesMethod() {
        SoundManagerScript.buttonAudioSource.Play();
        GameManager
            .Instance
            .BackToLobby(string.Empty);
    }
    public void noMethod() {
        SoundManagerScript.buttonAudioSource.Play();
        confirmScreen.SetActive(false);
    }

    public void SendMoveToServer(int pieceNumber, int dicenum) {
        // Only this player's moves go out; the others' come in through MoveOpponent.
        if (GameManager.Instance.GType != "offline" && currentLudoPlayer == playerMe) {
            // Packs a move into one integer. For example, piece 2 with a 5 sends (2 + 1) * 10 + 5
            // = 35.
            GameServer.Instance.SendMove((pieceNumber + 1) * 10 + dicenum);
        }
    }

    /// <summary>
    /// Offline, no roll is sent; online, every call sends the value, and DiceRoll is the caller
    /// here.
    /// </summary>
    public void SendDiceToServer(int dicenum) {
        if (GameManager.Instance.GType != "offline") {
            GameServer.Instance.SendDice(dicenum);
        }
    }

    /// <summary>
    /// Reverses SendMoveToServer's packing and moves that piece of the active player. For example,
    /// 35 gives piece 35 / 10 - 1 = 2 and die 35 % 10 = 5.
    /// </summary>
    public void MoveOpponent(int value) {
        int pieceNumber = (value / 10) - 1;
        int diceNumber = value % 10;

        // The no-move code 9 decodes to piece -1 and is skipped here.
        if (pieceNumber >= 0 && pieceNumber <= 3) {
            LudoPiece piece = currentLudoPlayer.piece[pieceNumber];
            MoveLudoPiece(piece, diceNumber);
        }
    }
}
