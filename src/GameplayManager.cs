using UnityEngine;

/// <summary>
/// Tallies the points that the level reports and, when the level is completed with enough of
/// them, unlocks the next level and keeps it in PlayerPrefs.
/// </summary>
public class GameplayManager : MonoBehaviour
{
    [Header("Level")]
    public int levelNumber = 1;
    public int pointsToUnlockNext = 25;

    // The highest unlocked level number is kept under this key.
    const string UnlockedLevelKey = "UnlockedLevel";

    int levelPoints;
    int correctAnswers;
    int answeredQuestions;

    public void OnQuestionAnswered(bool correct, int points)
    {
        levelPoints += points;
        answeredQuestions++;
        if (correct) correctAnswers++;
    }

    public void OnLevelComplete()
    {
        int nextLevel = levelNumber + 1;
        string result = $"Level {levelNumber} complete: {levelPoints} points, {correctAnswers} of {answeredQuestions} right.";
        if (levelPoints < pointsToUnlockNext)
        {
            Debug.Log($"{result} Level {nextLevel} stays locked ({pointsToUnlockNext} points needed).");
            return;
        }

        if (nextLevel > PlayerPrefs.GetInt(UnlockedLevelKey, 1))
        {
            PlayerPrefs.SetInt(UnlockedLevelKey, nextLevel);
            PlayerPrefs.Save();
        }
        Debug.Log($"{result} Level {nextLevel} unlocked!");
    }
}
