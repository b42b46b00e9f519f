using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The engine stand-in keeps one scene, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scenes through the engine stand-in's frames and input.
/// </summary>
static class Play
{
    public static StringWriter Log;

    public static void Open(string scene)
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        Time.timeScale = 1f;
        Engine.SceneBuilder = Scenes.Build;
        SceneManager.LoadScene(scene);
    }

    public static GameObject Find(string name) => Engine.SceneObjects.First(o => o.name == name);

    public static TMP_Text Text(string name) => Find(name).GetComponent<TMP_Text>();

    public static BikeController Bike => UnityEngine.Object.FindObjectOfType<BikeController>();

    // The questions as the level has set them up, in the order they come.
    public static List<dynamic> Questions()
    {
        MonoBehaviour quiz = Find("QuizManager").GetComponent<MonoBehaviour>();
        return ((IEnumerable)quiz.GetType().GetField("questions").GetValue(quiz)).Cast<dynamic>().ToList();
    }

    // The current set's cubes, left lane first.
    public static List<GameObject> Cubes() => Engine.SceneObjects.Where(o => o.GetComponent<BoxCollider>() != null).OrderBy(o => o.transform.position.x).ToList();

    public static string[] Labels() => Cubes().Select(c => c.GetComponentInChildren<TMP_Text>().text).ToArray();

    public static void Press(string button)
    {
        Assert.True(Find(button).activeInHierarchy, button + " is not on screen");
        Find(button).GetComponent<Button>().onClick.Invoke();
        Engine.Frame();
    }

    public static void Click(GameObject target)
    {
        Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
        Engine.Click(point.x, point.y);
        Engine.Frame();
    }

    public static void RunUntil(Func<bool> done)
    {
        for (int frame = 0; !done(); frame++)
        {
            Assert.True(frame < 3000, "waited a minute in vain");
            Engine.Frame();
        }
    }

    /// <summary>
    /// Waits for the next set, clicks the cube of the right lane or of the one after it, and runs
    /// until the set has passed.
    /// </summary>
    public static void Answer(bool right)
    {
        RunUntil(() => Cubes().Count == 3);
        string[] labels = Labels();
        dynamic question = Questions().First(q => q.choice1 == labels[0] && q.choice2 == labels[1] && q.choice3 == labels[2]);
        int lane = question.correctIndex;
        Click(Cubes()[right ? lane : (lane + 1) % 3]);
        RunUntil(() => Cubes().Count == 0);
    }
}
