/*
 * Checks the game end to end with xUnit. Each test opens a scene through Play and moves time with
 * Engine.Frame or Engine.Run. It then compares what a player would see or hear: texts and colours,
 * cube positions, bike lane and speed, clip lines in the captured log, time scale and stored
 * preferences. Most tests are theories run once per level scene, so each of the three quiz
 * managers must pass the same checks. Questions come back as dynamic because each manager has its
 * own question type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class GameTests
{
    public static TheoryData<string> Levels => new TheoryData<string> { "Level1", "Level3", "Level4" };

    /// <summary>
    /// Its presence in the log is the sign that a level or the landing screen was left.
    /// </summary>
    static string LoadedLevelSelect => "-- scene LevelSelect loaded";

    [Fact]
    public void StartButtonLoadsLevelSelect_AndWithoutButtonNothingFails()
    {
        Play.Open("Landing");
        Engine.Frame();
        Play.Press("Start");
        Assert.Contains(LoadedLevelSelect, Play.Log.ToString());

        // This second half only holds if opening a scene starts a fresh log, since the first half
        // already wrote the LevelSelect line.
        Play.Open("Landing");
        // startButton is cleared before the manager's first frame while the button itself stays.
        // Invoking its onClick must then load nothing and log no exception.
        Play.Find("LandingManager").GetComponent<LandingManager>().startButton = null;
        Engine.Frame();
        Play.Find("Start").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.DoesNotContain(LoadedLevelSelect, Play.Log.ToString());
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void TitleScaleSwingsWithTime()
    {
        Play.Open("Landing");
        Engine.Run(1f);
        // The expected scale is 1 + sin(t) * 0.2 at the current game time, so t = 1 gives about
        // 1.168. Both x and y must match to four decimals.
        float scale = 1f + (float)Math.Sin(Time.time) * 0.2f;
        Assert.Equal(scale, Play.Find("Title").transform.localScale.x, 4);
        Assert.Equal(scale, Play.Find("Title").transform.localScale.y, 4);
    }

    [Theory, MemberData(nameof(Levels))]
    public void ClickSteersBike_RightAnswerScores_NextSetComesFurtherOn(string level)
    {
        Play.Open(level);
        Engine.Frame();
        List<dynamic> questions = Play.Questions();
        List<GameObject> cubes = Play.Cubes();
        // The first set stands at z 120 with one cube per lane at x = lane * 3 - 3. The cubes are
        // coloured red, yellow and green from left to right and labelled with question 0's choices
        // in order.
        Assert.Equal(new[] { -3f, 0f, 3f }, cubes.Select(c => c.transform.position.x));
        Assert.All(cubes, c => Assert.Equal(120f, c.transform.position.z));
        Assert.Equal(new[] { Color.red, Color.yellow, Color.green }, cubes.Select(c => c.transform.Find("Box").GetComponent<Renderer>().material.color));
        Assert.Equal(new string[] { questions[0].choice1, questions[0].choice2, questions[0].choice3 }, Play.Labels());
        // The question's clip must not play in the first 0.3 s, but must play by 0.5 s.
        Engine.Run(0.3f);
        Assert.DoesNotContain("♪", Play.Log.ToString());
        Engine.Run(0.2f);
        Assert.Contains("♪ " + questions[0].audio.name, Play.Log.ToString());

        int lane = questions[0].correctIndex;
        // Clicking the correct cube moves the bike to its lane and that lane's x, so lane 2 gives
        // x 3.
        Play.Click(cubes[lane]);
        Assert.Equal(lane, Play.Bike.currentLane);
        Play.RunUntil(() => Play.Cubes().Count == 0);
        // Real time is taken once the answered set is gone, to time the gap before the next set.
        float passed = Time.realtimeSinceStartup;
        Assert.Equal(("CORRECT! +5", Color.green), (Play.Text("Question").text, Play.Text("Question").color));
        Assert.Equal(("5", "1"), (Play.Text("Score").text, Play.Text("Streak").text));
        Assert.EndsWith("♪ correct", Play.Log.ToString().TrimEnd());
        Assert.Equal(lane * 3f - 3f, Play.Bike.transform.position.x);
        Assert.True(Play.Bike.CurrentSpeed > Play.Bike.baseSpeed);

        Play.RunUntil(() => Play.Cubes().Count == 3);
        // The next set must appear 1.2 to 1.23 s of real time later, near z 160. It carries
        // question 1's choices, and the question text is back in black.
        Assert.InRange(Time.realtimeSinceStartup - passed, 1.2f, 1.23f);
        Assert.InRange(Play.Cubes()[0].transform.position.z, 159.8f, 160f);
        Assert.Equal(new string[] { questions[1].choice1, questions[1].choice2, questions[1].choice3 }, Play.Labels());
        Assert.Equal(Color.black, Play.Text("Question").color);
    }

    [Theory, MemberData(nameof(Levels))]
    public void WrongAnswer_ScoreNeverBelowZero_StreakAndSpeedReset(string level)
    {
        Play.Open(level);
        Engine.Frame();
        dynamic question = Play.Questions()[0];
        string[] choices = { question.choice1, question.choice2, question.choice3 };
        // A wrong first answer shows the correct choice in red and leaves the score at 0 rather
        // than -2.
        Play.Answer(false);
        Assert.Equal(("WRONG! -2\nCorrect: " + choices[question.correctIndex], Color.red), (Play.Text("Question").text, Play.Text("Question").color));
        Assert.Equal("0", Play.Text("Score").text);
        Assert.EndsWith("♪ wrong", Play.Log.ToString().TrimEnd());

        // Right then wrong gives 0 + 5 - 2 = 3, and the wrong answer resets the streak to 0 and
        // the speed to baseSpeed.
        Play.Answer(true);
        Play.Answer(false);
        Assert.Equal(("3", "0"), (Play.Text("Score").text, Play.Text("Streak").text));
        Assert.Equal(Play.Bike.baseSpeed, Play.Bike.CurrentSpeed);
    }

    [Theory, MemberData(nameof(Levels))]
    public void AfterTwentyQuestionsTheyComeAgainReshuffled(string level)
    {
        Play.Open(level);
        Engine.Frame();
        List<dynamic> firstOrder = Play.Questions();
        // Wrong answers keep the bike at its base speed, so no set is queued beyond the last.
        for (int set = 0; set < 20; set++)
            Play.Answer(false);
        // After the twentieth set, the test waits for the twenty-first and gives it 0.5 s, long
        // enough for its clip to play, as timed above.
        Play.RunUntil(() => Play.Cubes().Count == 3);
        Engine.Run(0.5f);

        List<string> clips = Regex.Matches(Play.Log.ToString(), @"♪ (Q\d+)").Select(m => m.Groups[1].Value).ToList();
        // The first twenty clips are Q0 to Q19 once each, so every question came once before any
        // repeat. Then exactly one more clip plays, belonging to the reshuffled first question.
        Assert.Equal(Enumerable.Range(0, 20).Select(i => "Q" + i).OrderBy(c => c), clips.Take(20).OrderBy(c => c));
        Assert.Equal(21, clips.Count);
        Assert.NotEqual(firstOrder, Play.Questions());
        Assert.Equal(Play.Questions()[0].audio.name, clips[20]);
    }

    [Theory, MemberData(nameof(Levels))]
    public void CubesSlowNearBike_AndASetIsQueuedTenBeyondTheLast(string level)
    {
        Play.Open(level);
        Engine.Frame();
        Transform cube = Play.Cubes()[0].transform;
        float z = cube.position.z;
        Engine.Frame();
        // Far from the bike a cube moves 5 units per second, so one frame moves it 5 *
        // Engine.FrameTime.
        Assert.Equal(5f * Engine.FrameTime, z - cube.position.z, 4);
        Play.RunUntil(() => cube.position.z - Play.Bike.transform.position.z <= 5f);
        z = cube.position.z;
        Engine.Frame();
        // Within 5 units of the bike the cube slows to 1.5 units per second.
        Assert.Equal(1.5f * Engine.FrameTime, z - cube.position.z, 4);

        // Placing the bike at z 130.5, more than 10 past the first set at 120, must queue exactly
        // one new set, which stands near z 160.
        Play.Bike.transform.position = new Vector3(0f, 0f, 130.5f);
        Engine.Run(0.6f);
        Assert.Equal(3, Play.Cubes().Count);
        Assert.InRange(Play.Cubes()[0].transform.position.z, 159.5f, 160f);
    }

    [Theory, MemberData(nameof(Levels))]
    public void AFastBikeScoresEverySetOnce_NoneIsLeftBehind(string level)
    {
        // Fourteen correct answers at 5 points each must total 70, so every set is scored exactly
        // once.
        Play.Open(level);
        // From a streak of about 9 the bike gets 10 beyond the last set before the feedback ends.
        for (int set = 0; set < 14; set++)
            Play.Answer(true);
        // Answer waits for exactly three cubes and then for none, so a set left behind fails it.
        Assert.Equal("70", Play.Text("Score").text);
    }

    [Theory, MemberData(nameof(Levels))]
    public void BackPauses_NoCountsDownAndResumes_YesLeaves(string level)
    {
        Play.Open(level);
        Engine.Run(1f);
        Play.Press("Back");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Play.Find("BackConfirmPanel").activeSelf);
        Transform cube = Play.Cubes()[0].transform;
        float z = cube.position.z;
        string log = Play.Log.ToString();
        // While paused, a click, the R key and a second of frames must change nothing. The cube
        // stays put, the bike keeps the middle lane 1, and the log gains no line.
        Play.Click(cube.gameObject);
        Engine.KeyDown(KeyCode.R);
        Engine.Run(1f);
        Assert.Equal((z, 1, log), (cube.position.z, Play.Bike.currentLane, Play.Log.ToString()));

        Play.Press("No");
        Assert.False(Play.Find("BackConfirmPanel").activeSelf);
        List<string> counts = new List<string>();
        // The countdown is timed in real time. It must show 3, 2 and 1, each once, over about
        // three seconds, and then the time scale returns to 1.
        float start = Time.realtimeSinceStartup;
        Play.RunUntil(() =>
        {
            if (Play.Find("Countdown").activeSelf && counts.LastOrDefault() != Play.Text("Countdown").text)
                counts.Add(Play.Text("Countdown").text);
            return Time.timeScale == 1f;
        });
        Assert.Equal(new[] { "3", "2", "1" }, counts);
        Assert.InRange(Time.realtimeSinceStartup - start, 2.95f, 3.05f);
        Assert.False(Play.Find("Countdown").activeSelf);
        // One frame after the countdown the cube must have moved on.
        Engine.Frame();
        Assert.True(cube.position.z < z);

        Play.Press("Back");
        Play.Press("Yes");
        // level[5] is the level's digit, such as '3' in "Level3". Yes must end the level, load
        // LevelSelect and restore the time scale.
        Assert.Contains($"Level {level[5]} complete", Play.Log.ToString());
        Assert.Contains(LoadedLevelSelect, Play.Log.ToString());
        Assert.Equal(1f, Time.timeScale);
    }

    [Theory, MemberData(nameof(Levels))]
    public void NotificationPanel_ResumeResumesAndHides_HomeLeaves(string level)
    {
        Play.Open(level);
        Engine.Frame();
        // Nothing in the level's scripts opens the panel: another part of the game would, pausing play.
        Play.Find("NotificationPanel").SetActive(true);
        Time.timeScale = 0f;
        // Resume must undo the pause and hide the panel, and Home, like Yes, ends the level and
        // loads LevelSelect.
        Play.Press("Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Play.Find("NotificationPanel").activeSelf);

        Play.Find("NotificationPanel").SetActive(true);
        Play.Press("Home");
        Assert.Contains($"Level {level[5]} complete", Play.Log.ToString());
        Assert.Contains(LoadedLevelSelect, Play.Log.ToString());
    }

    [Theory, MemberData(nameof(Levels))]
    public void RKeyReplaysCurrentQuestionClip(string level)
    {
        Play.Open(level);
        Engine.Run(1f);
        // The log is emptied so that only what R causes remains: the current question's clip line,
        // exactly once.
        Play.Log.GetStringBuilder().Clear();
        Engine.KeyDown(KeyCode.R);
        Engine.Frame();
        Assert.Equal("♪ " + Play.Questions()[0].audio.name, Play.Log.ToString().Trim());
    }

    [Fact]
    public void LeavingWithEnoughPointsUnlocksNextLevel_NeverLowersIt_TooFewKeepsItLocked()
    {
        // PlayerPrefs is static and outlives a single test, so it is cleared first.
        PlayerPrefs.DeleteAll();
        // Level3 with 25 points unlocks up to 4. Level1 with 25 then logs "Level 2 unlocked!", yet
        // the stored 4 must not drop.
        foreach (string level in new[] { "Level3", "Level1" })
        {
            Play.Open(level);
            for (int i = 0; i < 5; i++)
                Play.Answer(true);
            Play.Press("Back");
            Play.Press("Yes");
            Assert.Equal(4, PlayerPrefs.GetInt("UnlockedLevel", 1));
        }
        Assert.Contains("Level 2 unlocked!", Play.Log.ToString());

        Play.Open("Level4");
        // A wrong first answer scores 0 and four right ones then give 20, which is too few to
        // unlock level 5.
        for (int i = 0; i < 5; i++)
            Play.Answer(i > 0);
        Play.Press("Back");
        Play.Press("Yes");
        Assert.Contains("Level 5 stays locked", Play.Log.ToString());
        Assert.Equal(4, PlayerPrefs.GetInt("UnlockedLevel", 1));
    }

    [Theory, MemberData(nameof(Levels))]
    public void WithoutGameplayManagerTheLevelWarnsAndPlaysOn(string level)
    {
        Play.Open(level);
        // With its GameplayManager destroyed, the level must warn while scoring and leaving still
        // work.
        UnityEngine.Object.Destroy(Play.Find("GameplayManager"));
        Play.Answer(true);
        Assert.Contains("Warning: ⚠️ GameplayManager not found!", Play.Log.ToString());
        Assert.Equal("5", Play.Text("Score").text);
        Play.Press("Back");
        Play.Press("Yes");
        Assert.Contains(LoadedLevelSelect, Play.Log.ToString());
    }

    [Theory, MemberData(nameof(Levels))]
    public void SetupQuestionData_RunAgainOnTheShuffledArray_KeepsEachQuestionsClip(string level)
    {
        Play.Open(level);
        Engine.Frame();
        // Each question's choices and clip name are sorted, so the comparison ignores the shuffled
        // order.
        Func<List<string>> pairs = () => Play.Questions().Select(q => $"{q.choice1}{q.choice2}{q.choice3} {q.audio.name}").OrderBy(p => p).ToList();
        List<string> before = pairs();
        MonoBehaviour quiz = Play.Find("QuizManager").GetComponent<MonoBehaviour>();
        // Running the setup again on the shuffled array must leave each question paired with the
        // same clip.
        quiz.GetType().GetMethod("SetupQuestionData").Invoke(quiz, null);
        Assert.Equal(before, pairs());
    }

    [Theory, MemberData(nameof(Levels))]
    public void SetupQuestionData_ClipOnArraySlotWinsOverQField(string level)
    {
        Play.Open(level);
        MonoBehaviour quiz = Play.Find("QuizManager").GetComponent<MonoBehaviour>();
        dynamic slot = ((IList)quiz.GetType().GetField("questions").GetValue(quiz))[3];
        // A clip set on slot 3 before the first frame must be kept in place of the Q3 clip, and
        // all twenty clips must still be distinct.
        slot.audio = AudioClip.Create("inspector clip", 1, 1, 44100, false);
        Engine.Frame();
        List<string> clips = Play.Questions().Select(q => (string)q.audio.name).ToList();
        Assert.Contains("inspector clip", clips);
        Assert.DoesNotContain("Q3", clips);
        Assert.Equal(20, clips.Distinct().Count());
    }
}
