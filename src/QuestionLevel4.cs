using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Holds one prompt, its three letter choices, which choice is correct, and the prompt's audio.
/// </summary>
[System.Serializable]
public class QuestionLevel4
{
    public string prompt;
    public string choice1;
    public string choice2;
    public string choice3;
    public int correctIndex; // 0 = Left, 1 = Mid, 2 = Right

    // assign a specific audio used for the questions
    public AudioClip audio;
}
