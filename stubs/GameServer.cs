// Stand-in for the online game server's connection: in-process, no network. It holds the seat that
// the room gave this player, keeps and prints what this player sends, and lets the host hand on what
// the other players send to whoever listens.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameServer {
    public static readonly GameServer Instance = new GameServer();
    public int seat = -1;
    public readonly List<string> sent = new List<string>();
    public Action<int> onTurn, onDice, onMove;

    public void SendDice(int dicenum) {
        Send("dice " + dicenum);
    }

    public void SendMove(int value) {
        Send("move " + value);
    }

    void Send(string message) {
        sent.Add(message);
        Debug.Log("sent to server: " + message);
    }
}
