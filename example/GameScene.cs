// The engine's part: builds in code what the scene and the prefabs hold, plays the animation controller's part,
// and turns a player's typed commands (look, click, set, drag) into the engine's input.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class GameScene
{
    public NewNetworkManager network;
    public FlipChartController flipChart;
    public ListController listController;
    public GraphicRaycaster raycaster;

    /// <summary>
    /// Creates a named object under the parent at (x, y) relative to it, because SetParent is
    /// called with false before the local position is set. The rect gets the given size, 400 by 40
    /// unless told otherwise.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float width = 400, float height = 40)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    /// <summary>
    /// Same as Make, then adds the component T to the new object and returns that component; its
    /// object is reached through gameObject.
    /// </summary>
    static T Make<T>(string name, Transform parent, float x = 0, float y = 0, float width = 400, float height = 40) where T : Component
    {
        return Make(name, parent, x, y, width, height).AddComponent<T>();
    }

    /// <summary>
    /// A text element at (x, y) with the given width and the default height of 40.
    /// </summary>
    static TMP_Text Text(string name, Transform parent, float x, float y, string text = "", float width = 400)
    {
        TMP_Text t = Make<TMP_Text>(name, parent, x, y, width);
        t.text = text;
        return t;
    }

    /// <summary>
    /// A 200-wide button whose click calls onClick; the click command later finds it by this name.
    /// </summary>
    static Button MakeButton(string name, Transform parent, float x, float y, UnityAction onClick)
    {
        Button b = Make<Button>(name, parent, x, y, 200);
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// Builds the templates first, then the scene under an inactive root, and wires every
    /// controller's fields. It installs the animator callback and activates the root last. The
    /// returned scene carries the network manager, flip chart, list controller and raycaster that
    /// Program and the command methods use.
    /// </summary>
    public static GameScene Build(string databaseFolder)
    {
        GameScene scene = new GameScene();
        // Templates stay under this inactive object, so they do not act as scene objects; other
        // code reaches them through the Resources keys and fields set below.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject root = new GameObject("Scene");
        root.SetActive(false); // Objects wake once the whole scene is loaded

        // Prefabs, and the Resources folder
        GameObject gameStatePrefab = Make("GameStateInterface", prefabs.transform);
        gameStatePrefab.AddComponent<GameStateInterface>();
        // Registered under this key in the Resources table so the template can be looked up by
        // name.
        Resources.assets["GameStateInterface"] = gameStatePrefab;
        GameObject databasePrefab = Make("DatabaseAccessor", prefabs.transform);
        // The folder is made absolute now, against the current directory at build time.
        databasePrefab.AddComponent<DatabaseAccessor>().folder = Path.GetFullPath(databaseFolder);
        Resources.assets["DatabaseAccessor"] = databasePrefab;
        // This template becomes the network manager's player prefab further down.
        GameObject playerPrefab = Make("Player", prefabs.transform);
        playerPrefab.AddComponent<Player>();
        playerPrefab.AddComponent<Messager>();

        // Tile template for the list: tagged Tile and reorderable, with the rank at the left and
        // the item centred. It is handed to the list controller as its element prefab.
        ListElement tile = Make<ListElement>("Tile", prefabs.transform, 0, 0, 400, 50);
        tile.tag = "Tile";
        tile.gameObject.AddComponent<ReorderableListElement>();
        Make<Image>("Background", tile.transform, 0, 0, 400, 50);
        tile.rankText = Text("Rank", tile.transform, -170, 0, "", 60);
        tile.itemText = Text("Item", tile.transform, 0, 0);

        // Knob template for the scaled ranking; its Rank text is what Look reports as the knob's
        // position.
        Knob knob = Make<Knob>("Knob", prefabs.transform, 0, 0, 30, 30);
        knob.gameObject.AddComponent<Image>();
        Make<UILineRenderer>("Line", knob.transform);
        Text("Rank", knob.transform, 0, 0, "", 30);
        knob.tileOffset = new Vector3(-10, 0);
        knob.normalColor = Color.white;
        knob.selectedColor = new Color(0.5f, 0.8f, 1);
        knob.frozenColor = new Color(0.3f, 0.3f, 0.3f);

        // Scene objects
        new GameObject("Main Camera").AddComponent<Camera>().transform.SetParent(root.transform);
        // Made the current event system, so the pointer events built in Pointer refer to it.
        EventSystem.current = Make<EventSystem>("EventSystem", root.transform);
        // This single audio source is also the one the mute button controls.
        AudioSource audioSource = Make<AudioSource>("Audio Source", root.transform);
        Make<NetworkSettings>("NetworkSettings", root.transform);
        scene.network = Make<NewNetworkManager>("NetworkManager", root.transform);
        scene.network.playerPrefab = playerPrefab;

        // Look starts from the raycaster's transform, which is this canvas, so the camera and
        // network objects outside it never appear in its output.
        GameObject canvas = Make("Canvas", root.transform, 0, 0, 1920, 1080);
        scene.raycaster = canvas.AddComponent<GraphicRaycaster>();

        // The question screen starts hidden; its Animator is driven by the parameter callback
        // installed at the end of Build.
        GameObject questionScreen = Make("QuestionScreen", canvas.transform, 0, 0, 1920, 1080);
        questionScreen.SetActive(false);
        FlipChartController flipChart = scene.flipChart = questionScreen.AddComponent<FlipChartController>();
        Animator animator = questionScreen.AddComponent<Animator>();

        // The start screen is a sibling of the question screen under the canvas and is visible
        // from the start.
        StartScreenController startScreen = Make<StartScreenController>("StartScreen", canvas.transform, 0, 0, 1920, 1080);
        Text("Welcome", startScreen.transform, 0, 200, "Welcome! Type your name and click Start.", 800);
        startScreen.nameInput = Make<TMP_InputField>("Name", startScreen.transform, 0, 100);
        startScreen.flipChart = flipChart;
        MakeButton("Start", startScreen.transform, 0, 0, startScreen.StartGame);

        Transform screen = questionScreen.transform;
        // Front and back question texts share one position; the back starts hidden.
        flipChart.questionFrontText = Text("Question", screen, 0, 450, "", 1200);
        flipChart.questionBackText = Text("Question Back", screen, 0, 450, "", 1200);
        flipChart.questionBackText.gameObject.SetActive(false);
        RoundCounterController roundCounter = Make<RoundCounterController>("Round Counter", screen, -750, 450, 200);
        roundCounter.backText = Text("Round Back", roundCounter.transform, 0, 0, "", 200);
        roundCounter.backText.gameObject.SetActive(false); // Behind the front until it flips
        roundCounter.frontText = Text("Round", roundCounter.transform, 0, 0, "", 200);
        flipChart.progressBar = Make<ProgressBarController>("Progress Bar", screen, 750, 450, 200);
        flipChart.progressBar.progressText = Text("Progress", flipChart.progressBar.transform, 0, 0, "", 200);

        // A 10 by 10 holder; the buttons inside are placed relative to it, around the screen's
        // middle.
        ButtonController buttons = flipChart.buttonController = Make<ButtonController>("Buttons", screen, 0, 0, 10, 10);
        InstructionController instructions = Make<InstructionController>("Instructions", screen, 0, 350, 1200, 80);
        instructions.topInstructionText = Text("Instruction", instructions.transform, 0, 0, "", 1200);
        instructions.buttonController = buttons;

        CounterController counter = flipChart.arrowCounter = Make<CounterController>("Counter", screen, -450, -220, 300);
        counter.counterText = Text("Moves", counter.transform, 0, 0, "", 300);
        GameObject timerPanel = Make("Timer Panel", screen, -450, -300, 300);
        flipChart.timer = Make<TimerController>("Timer", timerPanel.transform, 0, 0, 300);
        flipChart.timer.timerText = Text("Time Left", flipChart.timer.transform, 0, 0, "", 300);

        // The scroll view's -500 offset under a panel at 300 puts its centre 200 below the middle
        // of the question screen.
        GameObject listPanel = Make("List Panel", screen, 0, 300, 10, 10);
        GameObject scrollView = Make("ScrollView", listPanel.transform, 0, -500, 400, 500);
        flipChart.scrollViewTransform = scrollView.transform;
        instructions.flipChartScrollView = (RectTransform)scrollView.transform;
        scrollView.AddComponent<ScrollRect>();
        ReorderableList reorderableList = scrollView.AddComponent<ReorderableList>();
        // One ListController serves the scene, the flip chart and the reorderable list, which uses
        // it as its content.
        ListController list = scene.listController = flipChart.listController = Make<ListController>("Content", scrollView.transform, 0, 0, 400, 10);
        reorderableList.ContentLayout = (RectTransform)list.transform;
        // Each drop in the reorderable list is passed on to the list controller's
        // LogMoveNextFrame.
        reorderableList.OnElementDropped.AddListener(list.LogMoveNextFrame);
        list.listElementPrefab = tile;
        list.counter = counter;

        // Show Animation and Begin sit in a Tutorial holder that the Begin parameter hides. Get
        // Started and Show Group Ranking reuse the same two positions and start hidden.
        GameObject tutorial = Make("Tutorial", buttons.transform);
        MakeButton("Show Animation", tutorial.transform, -150, 250, flipChart.ShowExampleReorder);
        buttons.beginButton = MakeButton("Begin", tutorial.transform, 150, 250, () => flipChart.LoadQuestion(0));
        buttons.getStartedButton = MakeButton("Get Started", buttons.transform, 150, 250, flipChart.GetStartedOnNewRound);
        Button showGroupRanking = MakeButton("Show Group Ranking", buttons.transform, -150, 250, flipChart.ShowGroupRanking);
        GameObject controls = Make("Controls", buttons.transform);
        buttons.submitButton = MakeButton("Submit", controls.transform, 450, -220, flipChart.SubmitRanking);
        // The list controller and the button controller share this one Undo button.
        list.undoButton = buttons.undoButton = MakeButton("Undo", controls.transform, 450, -300, list.Undo);
        buttons.getStartedButton.gameObject.SetActive(false);
        showGroupRanking.gameObject.SetActive(false);
        // Submit and Undo stay hidden until the Expand parameter shows their holder.
        controls.SetActive(false);

        flipChart.waitScreen = Make<WaitScreenController>("Wait Screen", screen, 0, 0, 1920, 1080);
        flipChart.waitScreen.waitText = Text("Waiting", flipChart.waitScreen.transform, 0, 150, "", 1000);

        // Each confidence panel holds one text and one slider, which FollowUpScreenController
        // reaches with GetComponentInChildren.
        FollowUpScreenController followUp = flipChart.followUpScreen = Make<FollowUpScreenController>("Follow Up Screen", screen, 0, 0, 10, 10);
        followUp.topQuestion = Make("Top Question", followUp.transform, 0, 0, 10, 10);
        Text("Top Confidence", followUp.topQuestion.transform, 0, 250, "", 1200);
        Make<Slider>("Top Slider", followUp.topQuestion.transform, 0, 200);
        followUp.botQuestion = Make("Bottom Question", followUp.transform, 0, 0, 10, 10);
        Text("Bottom Confidence", followUp.botQuestion.transform, 0, 150, "", 1200);
        Make<Slider>("Bottom Slider", followUp.botQuestion.transform, 0, 100);
        // The scaled ranking's 200-high rect is its scale, and it finds each item's tile through
        // the list controller.
        followUp.scaledRanking = Make<ScaledRankingController>("Scaled Ranking", followUp.transform, 300, -325, 40, 200);
        followUp.scaledRanking.knobPrefab = knob;
        followUp.scaledRanking.listController = list;
        MakeButton("Submit Answer", followUp.transform, 0, -500, flipChart.SubmitConfidencePage);
        followUp.gameObject.SetActive(false);

        // The group cursor starts at its rest position with an empty trajectory and a speed of
        // 100.
        GroupCursorController cursor = flipChart.groupCursor = Make<GroupCursorController>("Group Cursor", screen, 0, 0, 10, 10);
        Make<Image>("Cursor", cursor.transform, 0, 0, 40, 40);
        cursor.graphicRaycaster = scene.raycaster;
        cursor.restPosition = new Vector3(650, -300);
        cursor.gantryDraggingOffset = new Vector3(-40, 0);
        cursor.trajectoryQueue.speed = 100;
        cursor.trajectoryQueue.trajectory = new List<CursorTrajectoryItem>();

        flipChart.glassPane = Make<GlassPaneController>("Glass Pane", screen, 0, 0, 1920, 1080);
        flipChart.newRoundScreen = Make<NewRoundScreenController>("New Round Screen", screen, 0, 0, 10, 10);
        Text("New Round", flipChart.newRoundScreen.transform, 0, 520, "A new round begins!");
        flipChart.newRoundScreen.gameObject.SetActive(false);
        // A full-screen image that the Round ID and Submit Ranking parameters turn on.
        flipChart.disableUIScreen = Make<Image>("Disable UI Screen", screen, 0, 0, 1920, 1080).gameObject;

        // The end panel hangs from the canvas, not the question screen, so hiding the question
        // screen does not hide it.
        flipChart.endPanel = Make("End Panel", canvas.transform, 0, 0, 1920, 1080);
        Text("Thanks", flipChart.endPanel.transform, 0, 0, "Thank you! The session is over.", 800);
        flipChart.endPanel.SetActive(false);

        // Look reports this as sound off while the cross image is active.
        MuteButton mute = Make<MuteButton>("Mute", canvas.transform, 850, 500, 100);
        mute.text = Text("Sound", mute.transform, 0, 0, "Sound", 100);
        mute.bell = Make<Image>("Bell", mute.transform, 0, 0, 30, 30);
        mute.cross = Make<Image>("Cross", mute.transform, 0, 0, 30, 30);
        mute.audioSource = audioSource;
        mute.mutedColor = new Color(0.5f, 0.5f, 0.5f);
        mute.unmutedColor = Color.black;

        flipChart.useFlipsByDefault = true;
        flipChart.flipSound = new AudioClip();
        // A five-item example with a single round of four flips, and the order it should end in.
        flipChart.exampleQuestion = new QuestionSettings
        {
            text = "Example: rank these numbers from smallest to largest",
            objects = new List<string> { "Three", "One", "Five", "Two", "Four" },
            flipsPerRound = new List<int> { 4 },
        };
        flipChart.exampleQuestionDesiredOrder = new List<string> { "One", "Two", "Three", "Four", "Five" };

        // The animation controller's part: which panels each state shows
        animator.parameterSet = parameter =>
        {
            int round = animator.GetInteger("Round ID");
            switch (parameter)
            {
                case "Begin":
                    tutorial.SetActive(false);
                    break;
                // For Round ID 2, Get Started is hidden and Show Group Ranking is shown; the Show
                // Group Ranking case later swaps them back.
                case "Round ID": // A page is loaded
                    flipChart.disableUIScreen.SetActive(true);
                    buttons.getStartedButton.gameObject.SetActive(round == 0);
                    showGroupRanking.gameObject.SetActive(round > 0);
                    break;
                case "Show New Round":
                    flipChart.newRoundScreen.ShowNewRound();
                    break;
                case "Show Group Ranking":
                    flipChart.newRoundScreen.gameObject.SetActive(false);
                    showGroupRanking.gameObject.SetActive(false);
                    buttons.getStartedButton.gameObject.SetActive(true);
                    break;
                case "Expand":
                    flipChart.newRoundScreen.gameObject.SetActive(false);
                    buttons.getStartedButton.gameObject.SetActive(false);
                    controls.SetActive(true);
                    break;
                case "Submit Ranking":
                    controls.SetActive(false);
                    flipChart.disableUIScreen.SetActive(true);
                    break;
            }
        };

        // The root is activated only after every field and the callback are set; the Prefabs
        // object stays inactive.
        root.SetActive(true);
        return scene;
    }

    // A player's command; returns what it prints.
    public string Execute(string command)
    {
        // Each word is a quoted string without its quotes or a run of non-space characters, so set
        // Name "Ada Lovelace" gives set, Name and Ada Lovelace.
        List<string> words = Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
        if (words.Count == 0) { return ""; }
        switch (words[0])
        {
            case "look": return Look();
            // The rest is rejoined with single spaces, so click Show Group Ranking needs no
            // quotes.
            case "click": return Click(string.Join(" ", words.Skip(1)));
            case "set" when words.Count > 2: return Set(words[1], string.Join(" ", words.Skip(2)));
            // Drag takes exactly two names, so a name containing spaces must be quoted.
            case "drag" when words.Count == 3: return Drag(words[1], words[2]);
            // Wait and quit are handled by the caller before a command reaches Execute. Any other
            // word, or set or drag with the wrong word count, prints this help.
            default: return "Commands: look, click NAME, set NAME VALUE, drag NAME ONTO, wait SECONDS, quit\n";
        }
    }

    /// <summary>
    /// A pointer event at a world position, tied to the current event system.
    /// </summary>
    static PointerEventData Pointer(Vector3 position)
    {
        return new PointerEventData(EventSystem.current) { position = position };
    }

    static string Missing(string name)
    {
        return string.Format("There is no {0} on the screen.\n", name);
    }

    string Click(string name)
    {
        GameObject target = GameObject.Find(name);
        if (target == null) { return Missing(name); }
        // An object without a Button still receives the click event; only a Button that is not
        // interactable is refused.
        Button button = target.GetComponent<Button>();
        if (button != null && !button.interactable) { return string.Format("{0} can't be clicked now.\n", name); }
        ExecuteEvents.Execute(target, Pointer(target.transform.position), ExecuteEvents.pointerClickHandler);
        return "";
    }

    string Set(string name, string value)
    {
        GameObject target = GameObject.Find(name);
        if (target == null) { return Missing(name); }
        // An input field takes any text. A slider takes an invariant-culture number such as 0.75,
        // not 0,75. Anything else, or a number that fails to parse, returns the refusal.
        if (target.GetComponent<TMP_InputField>() is TMP_InputField input) { input.text = value; }
        else if (target.GetComponent<Slider>() is Slider slider && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) { slider.value = number; }
        else { return string.Format("{0} can't be set to {1}.\n", name, value); }
        return "";
    }

    // Drags with the pointer from the object to where the other one is: a tile onto a slot, a knob to a height.
    string Drag(string name, string onto)
    {
        GameObject target = GameObject.Find(name);
        GameObject destination = GameObject.Find(onto);
        if (target == null || destination == null) { return Missing(target == null ? name : onto); }
        Vector3 from = target.transform.position;
        Vector3 to = destination.transform.position;
        // A knob is moved through mouse messages, with the pointer going straight up or down to
        // the destination's height; the destination's x is ignored.
        if (target.GetComponent<Knob>() != null)
        {
            // The mouse is placed on the knob before the press and moved before the drag, so the
            // knob sees both positions.
            Input.mousePosition = from;
            target.SendMessage("OnMouseDown");
            Input.mousePosition = new Vector3(from.x, to.y);
            target.SendMessage("OnMouseDrag");
            target.SendMessage("OnMouseUp");
            return "";
        }
        // A tile is dragged only if the first raycast hit at its position belongs to the tile
        // itself. When something such as a full-screen panel covers it, the first hit differs and
        // the drag is refused.
        List<RaycastResult> hits = new List<RaycastResult>();
        raycaster.Raycast(Pointer(from), hits);
        if (hits.Count == 0 || hits[0].gameObject.GetComponentInParent<ReorderableListElement>() != target.GetComponent<ReorderableListElement>())
        {
            return string.Format("{0} can't be dragged now.\n", name);
        }
        // The drag begins at the tile, then takes a single drag step and ends at the destination.
        ExecuteEvents.Execute(target, Pointer(from), ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute(target, Pointer(to), ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(target, Pointer(to), ExecuteEvents.endDragHandler);
        return "";
    }

    // What the screen shows: each visible text, button, input, slider and knob, and the tiles in their order.
    public string Look()
    {
        StringBuilder screen = new StringBuilder();
        Describe(raycaster.transform, screen);
        return screen.Append('\n').ToString();
    }

    /// <summary>
    /// Walks the hierarchy depth first in child order and skips any inactive subtree.
    /// </summary>
    static void Describe(Transform t, StringBuilder screen)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy) { return; }
        // A list is summarised as its tiles in child order, for example Tiles: 1. One | 2. Two,
        // and its children are not described again.
        if (go.GetComponent<ListController>() != null)
        {
            IEnumerable<string> tiles = go.GetComponentsInChildren<ListElement>().Select(e => e.rankText.text + ". " + e.itemText.text);
            screen.AppendLine("Tiles: " + string.Join(" | ", tiles));
            return;
        }
        // Gives the knob's Rank text, with (fixed) added when freezeY is set.
        if (go.GetComponent<Knob>() is Knob knob)
        {
            screen.AppendLine(string.Format("{0}: knob at {1}{2}", go.name, go.GetComponentInChildren<TMP_Text>().text, knob.freezeY ? " (fixed)" : ""));
            return;
        }
        // Lists, knobs, buttons and mute buttons return early, so their inner texts are not listed
        // separately.
        if (go.GetComponent<Button>() is Button button)
        {
            screen.AppendLine(string.Format("[{0}]{1}", go.name, button.interactable ? "" : " (can't be clicked)"));
            return;
        }
        if (go.GetComponent<MuteButton>() is MuteButton mute)
        {
            screen.AppendLine(string.Format("[{0}] sound {1}", go.name, mute.cross.gameObject.activeSelf ? "off" : "on"));
            return;
        }
        // One object can give several lines here, since input, slider and text are each checked
        // before its children are described.
        if (go.GetComponent<TMP_InputField>() is TMP_InputField input) { screen.AppendLine(string.Format("{0}: input \"{1}\"", go.name, input.text)); }
        if (go.GetComponent<Slider>() is Slider slider) { screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: slider {1:0.00}", go.name, slider.value)); }
        // Empty texts are skipped, and tags are removed non-greedily, so <b>Hi</b> becomes Hi.
        if (go.GetComponent<TMP_Text>() is TMP_Text text && text.text != "") { screen.AppendLine(go.name + ": " + Regex.Replace(text.text, "<.*?>", "")); }
        for (int i = 0; i < t.childCount; i++) { Describe(t.GetChild(i), screen); }
    }
}
