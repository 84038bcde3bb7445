// The host's part of the Unity editor and player, and no more: it builds the "Game" scene as the
// editor would, reads typed commands that stand for the player's taps and keys (and, online, for what
// the game server hands on), runs the engine stand-in's loop and prints what the screen shows.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Static state shared by Main, Build and Command. Start stores players and type before the scene
/// loads, and Build reads them when the engine runs it. Build keeps handler and the four yes/no
/// buttons so that later commands can tap them.
/// </summary>
public static class GameScene {
    /// <summary>
    /// Seat order: index i gives player i's colour, its piece sprite name and the corner its base
    /// sits in.
    /// </summary>
    static readonly string[] colours = { "red", "green", "yellow", "blue" };
    static int players;
    static string type;
    public static LudoGameHandler handler;
    static Button confirmYes, confirmNo, completedYes, completedNo;
    /// <summary>
    /// The main dice face ShowRoll last saw, 0 when none shows. A roll is printed only when the
    /// face differs from this.
    /// </summary>
    static int shownFace;

    public static void Main(string[] args) {
        int count = 0;
        // Accepts 1 to 4 players; a non-number or anything out of range prints the usage and
        // stops. A missing mode becomes offline and a missing seat becomes -1, GameServer's value
        // for no seat.
        if (args.Length < 1 || !int.TryParse(args[0], out count) || count < 1 || count > 4) {
            Console.WriteLine("usage: PLAYERS (1 to 4) [online SEAT]");
            return;
        }
        Start(count, args.Length > 1 ? args[1] : "offline", args.Length > 2 ? int.Parse(args[2]) : -1);
        Console.WriteLine(Screen());
        string line;
        // Stops at end of input, on quit, or once the scene is no longer Game, as after leaving
        // for the main menu.
        while (Engine.scene == "Game" && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
            Command(line);
            Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// Loads the "Game" scene with these settings as the main menu leaves them.
    /// </summary>
    public static void Start(int howManyPlayers, string gameType, int seat) {
        // These go into statics because Build runs later, when the engine loads the scene at the
        // start of the next frame.
        players = howManyPlayers;
        type = gameType;
        GameServer.Instance.seat = seat;
        // LoadScene only sets pendingScene. Engine.Load then looks up this entry, calls Build, and
        // calls Awake and then Start on every script Build made.
        Engine.scenes["Game"] = Build;
        SceneManager.LoadScene("Game");
        // Runs frames until the load is done and no coroutine waits. ShowRoll prints any roll
        // shown during start-up.
        Engine.Run(ShowRoll);
    }

    /// <summary>
    /// Every new GameObject registers itself with the engine, so whatever is made during Build
    /// belongs to the loaded scene. An inactive object gets no Update, and Tap and Screen treat it
    /// as hidden.
    /// </summary>
    static T Make<T>(string name, bool active = true) where T : Component {
        GameObject o = new GameObject(name);
        o.SetActive(active);
        return o.AddComponent<T>();
    }

    /// <summary>
    /// Makes count inactive objects named "name 1" to "name count", each with an Image. For
    /// example, Hidden("dice face", 6) gives six faces, with index 0 for face 1.
    /// </summary>
    static GameObject[] Hidden(string name, int count) {
        return Enumerable.Range(1, count).Select(i => Make<Image>(name + " " + i, false).gameObject).ToArray();
    }

    static Button MakeButton(string name, Action onClick, bool active = true) {
        Button button = Make<Button>(name, active);
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Runs inside Engine.Load before any Awake, so every field the scripts read in Awake or Start
    /// is already set.
    /// </summary>
    static void Build() {
        GameManager manager = Make<GameManager>("GameManager");
        manager.GType = type;
        manager.howManyPlayers = players;
        // The seven sources must stay in this order, because SoundManagerScript.Awake maps indexes
        // 0 to 6 to its statics.
        Make<SoundManagerScript>("Sound").sources = new[] { "dice", "rolled six", "move", "safe house", "dismissal", "win", "button" }
            .Select(name => Make<AudioSource>(name)).ToArray();

        handler = Make<LudoGameHandler>("LudoGameHandler");
        LudoBoard board = Make<LudoBoard>("Board");
        handler.ludoBoard = board;
        // The board and the handler share one list object, so the players added to the handler's
        // list below are the board's too.
        board.LudoPlayerList = handler.LudoPlayerList;
        handler.boardLayout = Make<Image>("Board layout");
        // The sprite names are the colours; Colour later reads a player's colour back from piece
        // 0's sprite.
        handler.PiecesType = colours.Select(colour => new Sprite { name = colour }).ToList();
        handler.OpponentsImages = Enumerable.Range(1, 6).Select(i => new Sprite { name = "opponent picture " + i }).ToList();
        handler.haath = Hidden("hand", 1)[0];
        handler.haathR = Hidden("right hand", 1)[0];
        handler.DiceRollButton = MakeButton("Dice roll button", handler.DiceRoll);
        // Six hidden faces; MainDiceFace reads which one is active.
        handler.dice_Roll_Animation = Hidden("dice face", 6);
        handler.diceRoll = new GameObject("Dice").transform;
        handler.diceRollPos = Enumerable.Range(0, 4).Select(i => new GameObject("Dice position " + i).transform).ToArray();
        handler.gameCompletedScreen = Hidden("Game over screen", 1)[0];
        handler.confirmScreen = Hidden("Confirm screen", 1)[0];
        confirmYes = MakeButton("Confirm yes", handler.yesMethod);
        confirmNo = MakeButton("Confirm no", handler.noMethod);
        completedYes = MakeButton("Game over yes", handler.yesGameCompleted);
        completedNo = MakeButton("Game over no", handler.noGameCompleted);

        // All four seats are always built, and only seat 0 starts active.
        for (int i = 0; i < 4; i++) {
            LudoPlayer player = Make<LudoPlayer>(colours[i] + " player", i == 0);
            player.color = colours[i];
            player.winScreen = Hidden(colours[i] + " win screen", 1)[0];
            player.diceIndicatorsBg = Make<Image>("Sub dice background", false);
            player.frame = Make<Image>("Frame", false);
            player.subDiceTapHelper = Make<Image>("Sub dice tap helper", false);
            player.playerPic = Make<Image>("Player picture", false);
            player.statusLbl = Make<Text>("Player name", false);
            player.diceIndicators = new Button[4];
            player.diceNumbers = new Dice[4];
            for (int k = 0; k < 4; k++) {
                // Copies k so each listener keeps its own slot. A for loop's variable is shared
                // across iterations, so capturing k would give every button 4.
                int slot = k;
                player.diceIndicators[k] = MakeButton("Sub dice " + k, () => handler.DiceIndicatorTapped(slot), false);
                player.diceIndicators[k].gameObject.AddComponent<Image>();
                // The Dice sits on the same object as the button's Image, so its
                // GetComponent<Image> in SetSelected finds that Image.
                player.diceNumbers[k] = player.diceIndicators[k].gameObject.AddComponent<Dice>();
                player.diceNumbers[k].diceIndicatorsNumbers = Hidden("Sub dice face", 6);
            }
            // Each player's base is the four cells in its corner: 0 bottom-left, then clockwise.
            int baseColumn = i >= 2 ? 11 : 2;
            // For example, i = 1 gives column 2, row 11 (top-left), and i = 3 gives column 11, row
            // 2 (bottom-right).
            int baseRow = i == 1 || i == 2 ? 11 : 2;
            player.piece = new LudoPiece[4];
            for (int j = 0; j < 4; j++) {
                LudoPiece piece = Make<LudoPiece>(colours[i] + " piece " + j);
                piece.pieceNumber = j;
                piece.color = colours[i];
                piece.border = Make<Image>("Border", false);
                piece.piece = piece.gameObject.AddComponent<Image>();
                piece.piece.sprite = handler.PiecesType[i];
                Button pieceButton = piece.gameObject.AddComponent<Button>();
                pieceButton.interactable = false;
                // piece is declared inside the loop, so each listener keeps its own piece.
                pieceButton.onClick.AddListener(() => handler.LudoPieceClicked(piece));
                // Piece j takes column base + j % 2 and row base + j / 2, with cells 52.467 apart,
                // truncated. Red piece 3 is at column 3, row 3: -368 + (int)157.401 = -211 on both
                // axes.
                piece.transform.localPosition = new Vector3(-368 + (int)((baseColumn + j % 2) * 52.467), -316 + (int)((baseRow + j / 2) * 52.467), 0);
                player.piece[j] = piece;
            }
            // Players are added in colour order, so a list index equals the seat index that
            // LudoBoard's corners use.
            handler.LudoPlayerList.Add(player);
        }
    }

    // A tap reaches a button only when it is interactable and shown.
    static bool Tap(Button button, GameObject shownWith) {
        // Both the button's own object and the object it is shown with must be active. Returning
        // false lets Command try the next button, or report that nothing happened.
        if (!button.interactable || !button.gameObject.activeSelf || !shownWith.activeSelf) {
            return false;
        }
        button.onClick.Invoke();
        return true;
    }

    static bool HandOn(Action<int> received, int value) {
        // Only online games hand values on, and only when something listens.
        if (type != "online" || received == null) {
            return false;
        }
        received(value);
        return true;
    }

    /// <summary>
    /// Carries out one typed command, then runs the engine until nothing waits any more.
    /// </summary>
    public static void Command(string line) {
        // A second word must be a number; otherwise the whole command becomes the empty word,
        // which matches no case. For example, "piece x" does nothing, and "roll" leaves n at -1.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int n = -1;
        if (words.Length == 0 || words.Length > 1 && !int.TryParse(words[1], out n)) {
            words = new[] { "" };
        }
        // Read before the command runs, so piece and dice taps act on the player whose turn it is
        // now.
        LudoPlayer current = handler.currentLudoPlayer;
        GameServer server = GameServer.Instance;
        // yes and no go to the confirm screen first, and to the game-over screen only when confirm
        // is not shown. esc always counts as done.
        bool done = words[0] switch {
            "roll" => Tap(handler.DiceRollButton, handler.gameObject),
            "piece" => n >= 0 && n < 4 && Tap(current.piece[n].GetComponent<Button>(), current.gameObject),
            "dice" => n >= 0 && n < 4 && Tap(current.diceIndicators[n], current.gameObject),
            "esc" => true,
            "yes" => Tap(confirmYes, handler.confirmScreen) || Tap(completedYes, handler.gameCompletedScreen),
            "no" => Tap(confirmNo, handler.confirmScreen) || Tap(completedNo, handler.gameCompletedScreen),
            "turn" => HandOn(server.onTurn, n),
            "rolled" => n >= 1 && n <= 6 && HandOn(server.onDice, n),
            "moved" => HandOn(server.onMove, n),
            _ => false
        };
        if (words[0] == "esc") {
            // The key counts as down only during the next frame's Update, which Engine.Run below
            // runs; that frame then releases it.
            Input.Press(KeyCode.Escape);
        }
        if (!done) {
            Console.WriteLine("nothing happened (commands: roll, piece N, dice N, esc, yes, no, quit; online: turn S, rolled N, moved V)");
        }
        // Catches a face the tap showed at once, before any frame runs.
        ShowRoll();
        Engine.Run(ShowRoll);
    }

    static int MainDiceFace() {
        // FindIndex gives -1 when no face is active, so the result is 0 for none; index 0 means
        // face 1.
        return Array.FindIndex(handler.dice_Roll_Animation, o => o.activeSelf) + 1;
    }

    // The main dice shows a roll only for a moment, so each roll is printed as it shows.
    static void ShowRoll() {
        // Outside the Game scene the dice count as blank, which resets shownFace.
        int face = Engine.scene == "Game" ? MainDiceFace() : 0;
        // A face that stays shown over several frames is printed once. The same number rolled
        // again prints only if a blank frame came between.
        if (face > 0 && face != shownFace) {
            Console.WriteLine(Colour(handler.currentLudoPlayer) + " rolled " + face);
        }
        shownFace = face;
    }

    static string Colour(LudoPlayer player) {
        return player.piece[0].piece.sprite.name;
    }

    static string Tappable(Button button) {
        return button.interactable ? " (tap)" : "";
    }

    /// <summary>
    /// What the screen shows.
    /// </summary>
    public static string Screen() {
        if (Engine.scene != "Game") {
            return "scene: " + Engine.scene;
        }
        StringBuilder screen = new StringBuilder();
        int face = MainDiceFace();
        screen.AppendLine("turn: " + Colour(handler.currentLudoPlayer) + ", dice: " + (face > 0 ? face.ToString() : "-")
            + (handler.DiceRollButton.interactable ? " (roll)" : ""));
        // Only active seats are listed.
        foreach (LudoPlayer player in handler.LudoPlayerList.Where(p => p.gameObject.activeSelf)) {
            screen.Append(Colour(player) + ":");
            if (player.statusLbl.gameObject.activeSelf) {
                screen.Append(" " + player.statusLbl.text + " (" + player.playerPic.sprite.name + ")");
            }
            foreach (LudoPiece piece in player.piece) {
                // A completed piece shows home, position 0 shows base, and any other piece shows
                // its position with its getY, getX pair.
                string place = piece.isCompleted() ? "home" : piece.position == 0 ? "base"
                    : "at " + piece.position + " (" + piece.getY() + "," + piece.getX() + ")";
                screen.Append(" | piece " + piece.pieceNumber + " " + place + Tappable(piece.GetComponent<Button>()));
            }
            for (int k = 0; k < 4; k++) {
                if (player.diceIndicators[k].gameObject.activeSelf) {
                    // A slot whose value has been used is marked spent.
                    screen.Append(" | dice " + k + ": " + player.diceNumbers[k].NumberOnDice
                        + (player.diceNumbers[k].isUnused ? "" : " spent") + Tappable(player.diceIndicators[k]));
                }
            }
            // AppendLine ends each player's line, after WINS when that player's win screen shows.
            screen.AppendLine(player.winScreen.activeSelf ? " | WINS" : "");
        }
        screen.Append("banner: " + (AdMedManager.Instance.bannerShowing ? "shown" : "hidden"));
        screen.Append(handler.confirmScreen.activeSelf ? " | confirm: really leave? yes/no" : "");
        screen.Append(handler.gameCompletedScreen.activeSelf ? " | game over: play again? yes/no" : "");
        return screen.ToString();
    }
}
