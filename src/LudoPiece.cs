/*
 * Tracks one piece's grid cell, progress and taken-out and completed flags, and animates its UI
 * position. setXY moves it to a board cell and GoHome returns it to the spot it held at Awake.
 * Both run as coroutines that raise isMoveAnimating or isHomeAnimating until they finish. Enable
 * and Disable switch its button and border together, and SetSelected tints the border to show the
 * current choice.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LudoPiece : MonoBehaviour {
	public int pieceNumber;
	private int xCoord;
	private int yCoord;
	public string color;
	public int position;
	 bool takenOut;
	bool completed;
    Vector3 homePosition;
    public Image border;
    public Image piece;

    public bool isHomeAnimating;
    public bool isMoveAnimating;

    const int interpolateSteps = 10;

    public  LudoPiece(int pieceNumber, string color) {
		this.pieceNumber = pieceNumber+1;
		this.color = color;
        position = 0;
	}
    void Awake() {
        // The position in the scene at load becomes the home spot that GoHome returns to.
        homePosition = transform.localPosition;
    }
    public string getColor() {
        return color;
    }
    public int getPieceNumber() {
        return pieceNumber;
    }
    public int getX() {
        return xCoord; 
    }
    public int getY() {
        return yCoord;
    }

    public IEnumerator GoHome() {
        xCoord = 0;
        yCoord = 0;
        position = 0;
        takenOut = false;
        float per = 0.0f;
        float duration = 0.2f;
        Vector3 startpos = transform.localPosition;
        isHomeAnimating = true;
        // per runs from 0 to 0.9 over ten steps, so the final snap below is what lands the piece
        // exactly home.
        for (int i = 0; i < interpolateSteps; i++) {
            transform.localPosition = Vector3.Lerp(startpos, homePosition, per);
            per = per + 0.1f;
            yield return new WaitForSeconds(duration / interpolateSteps);
        }
        transform.localPosition = homePosition;
        isHomeAnimating = false;

    }

    /// <summary>
    /// The first argument is stored as yCoord, which drives local x, while the second becomes
    /// xCoord and drives local y.
    /// </summary>
    public IEnumerator setXY(int y, int x, float duration) {
        xCoord = x;
        yCoord = y;
        Vector3 trans = transform.localPosition;
        Vector3 startpos = trans;
        // Cells are about 52.467 units apart. For example, xCoord 3 gives y = -316 + 157 = -159.
        trans.y = -316 + (int)(xCoord * 52.467);
        trans.x = -368 + (int)(yCoord * 52.467);
        float per = 0.0f;
        isMoveAnimating = true;
        // A duration of 0 or less skips the tween and jumps straight to the cell.
        if (duration > 0f) {
            for (int i = 0; i < interpolateSteps; i++) {
                transform.localPosition = Vector3.Lerp(startpos, trans, per);
                per = per + 0.1f;
                yield return new WaitForSeconds(duration / interpolateSteps);
            }
        }
        transform.localPosition = trans;
        isMoveAnimating = false;
        yield return null;
    }

    public void setTakenOut(bool mode) {
        takenOut = mode;
    }
    public bool isTakenOut() {
        return takenOut;
    }
    public void setCompleted(bool mode) {
        completed = mode;
    }
    public bool isCompleted() {
        return completed;
    }
    public void Disable() {
        GetComponent<Button>().interactable = false;
        border.gameObject.SetActive(false);
    }
    public void Enable() {
        GetComponent<Button>().interactable = true;
        border.gameObject.SetActive(true);

    }
    public void SetSelected(bool select) {
        if (select) {
            border.color = Color.gray;
        }
        else {
            border.color = Color.white;
        }
    }
}
