using UnityEngine;

// This class holds all the data for a single question for Level 2
// [System.Serializable] allows us to see this inside the Unity Inspector
[System.Serializable]
public class Question_Level2
{
    // The question text
    public string prompt;

    // The three possible answers
    public string choice1;   // Left lane
    public string choice2;   // Center lane
    public string choice3;   // Right lane

    public int correctIndex; // Which lane has the correct answer? (0 = left, 1 = center, 2 = right)

    // Image for this question - each question has its own image (set in Inspector)
    public Sprite questionImage;      // Each question will have its image assigned in the Inspector
}
