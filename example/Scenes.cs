/*
 * Builds the scene whose name it is given. Build prints a loaded line, then creates the objects
 * and components for Landing or a level and fills the fields the game's scripts read. The three
 * levels share one layout made by Level. Level takes a quiz manager already added and fills its
 * fields by name through reflection, so one routine serves three manager classes. LevelSelect gets
 * only the printed line.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

/// <summary>
/// The game's scenes, built as their scene files would hold them: objects, components and the
/// inspector's values. The game's own scripts do all the rest.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Program's scene command refuses any name not listed here before Build is ever called.
    /// </summary>
    public static readonly string[] Names = { "Landing", "LevelSelect", "Level1", "Level3", "Level4" };

    public static void Build(string name)
    {
        // Tests search the log for this exact line, such as "-- scene LevelSelect loaded", to see
        // that a scene change happened.
        Console.WriteLine($"-- scene {name} loaded");
        if (name == "Landing")
        {
            // The Start button is made at the root and handed to the manager through its
            // startButton field.
            new GameObject("LandingManager").AddComponent<LandingManager>().startButton = NewButton("Start", null);
            new GameObject("Title", typeof(RectTransform)).AddComponent<ImageAnimator>();
        }
        else if (name == "Level1")
            Level(new GameObject("QuizManager").AddComponent<QuizManager>(), 1);
        else if (name == "Level3")
            Level(new GameObject("QuizManager").AddComponent<QuizManagerLevel3>(), 3);
        else if (name == "Level4")
            Level(new GameObject("QuizManager").AddComponent<QuizManager4>(), 4);
    }

    static void Level(MonoBehaviour quiz, int levelNumber)
    {
        quiz.gameObject.AddComponent<AudioSource>();

        // FindWithTag finds the bike and camera by these Player and MainCamera tags.
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<BikeController>();
        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
        mainCamera.AddComponent<Camera>();
        // The camera is parented before its local position is set, so it sits at (0, 1, -5) from
        // the bike and follows it: a bike at z 100 puts the camera at z 95.
        mainCamera.transform.parent = player.transform;
        mainCamera.transform.localPosition = new Vector3(0f, 1f, -5f);

        // This is the number the level reports on leaving, as in "Level 3 complete".
        new GameObject("GameplayManager").AddComponent<GameplayManager>().levelNumber = levelNumber;

        // The cube prefab is an asset, not an object of the scene.
        GameObject cube = new GameObject("Cube");
        // Show and the tests rely on this layout: a BoxCollider marks a cube, its child Box holds
        // the colour and its child Label holds the word.
        cube.AddComponent<BoxCollider>();
        NewChild("Box", cube).AddComponent<Renderer>();
        NewChild("Label", cube).AddComponent<TextMeshProUGUI>();
        Engine.MakePrefab(cube);

        // The three managers share these field names, so they are set by name, as the inspector does.
        GameObject notification = new GameObject("NotificationPanel");
        // Buttons and texts made under a panel follow its activity, because activeInHierarchy
        // checks every parent.
        GameObject backConfirm = new GameObject("BackConfirmPanel");
        Set(quiz, "questionText", NewText("Question", null));
        Set(quiz, "scoreText", NewText("Score", null));
        Set(quiz, "streakText", NewText("Streak", null));
        Set(quiz, "backButton", NewButton("Back", null));
        Set(quiz, "notificationPanel", notification);
        Set(quiz, "notifText", NewText("NotifText", notification));
        Set(quiz, "resumeButton", NewButton("Resume", notification));
        Set(quiz, "homeButton", NewButton("Home", notification));
        Set(quiz, "backConfirmPanel", backConfirm);
        Set(quiz, "yesButton", NewButton("Yes", backConfirm));
        Set(quiz, "noButton", NewButton("No", backConfirm));
        Set(quiz, "countdownText", NewText("Countdown", null));
        Set(quiz, "cubePrefab", cube);
        Set(quiz, "correctSound", NewClip("correct"));
        Set(quiz, "wrongSound", NewClip("wrong"));
        // Each clip is named like its field, Q0 to Q19, which is how the log shows which question
        // played.
        for (int i = 0; i < 20; i++)
            Set(quiz, "Q" + i, NewClip("Q" + i));

        // A scene gives each slot of a serialized array an object of its own.
        Type questionType = quiz.GetType().GetField("questions").FieldType.GetElementType();
        Array questions = Array.CreateInstance(questionType, 20);
        for (int i = 0; i < questions.Length; i++)
            questions.SetValue(Activator.CreateInstance(questionType), i);
        Set(quiz, "questions", questions);
    }

    /// <summary>
    /// GetField without binding flags finds only public fields. A manager lacking one of these
    /// names makes GetField return null, and the SetValue call then throws.
    /// </summary>
    static void Set(MonoBehaviour target, string field, object value) => target.GetType().GetField(field).SetValue(target, value);

    static GameObject NewChild(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        if (parent != null)
            child.transform.parent = parent.transform;
        return child;
    }

    static TextMeshProUGUI NewText(string name, GameObject parent) => NewChild(name, parent).AddComponent<TextMeshProUGUI>();

    static Button NewButton(string name, GameObject parent) => NewChild(name, parent).AddComponent<Button>();

    // Blank placeholder audio: one second of silence.
    static AudioClip NewClip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
}
