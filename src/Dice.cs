using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One sub dice of a player: its six faces and the value it keeps.
/// </summary>
public class Dice : MonoBehaviour {
    public GameObject[] diceIndicatorsNumbers;
    public int NumberOnDice;
    public bool isUnused;

    public void SetUnUsed(bool unused) {
        isUnused = unused;
    }

    public void SetSelected(bool select) {
        if (select) {
            GetComponent<Image>().color = Color.gray;
        }
        else {
            GetComponent<Image>().color = Color.white;
        }
    }
}
