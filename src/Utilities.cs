/*
 * Passes a message to Debug.Log, which writes it to the console.
 */
using UnityEngine;

public static class Utilities {
    public static void Log(string message) {
        Debug.Log(message);
    }
}
