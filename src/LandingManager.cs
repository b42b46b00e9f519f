/*
 * Hooks the start button, when assigned, to load the LevelSelect scene on click; without one
 * nothing happens.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LandingManager : MonoBehaviour
{
    public Button startButton;

    void Start()
    {
        if (startButton != null)
        {
            startButton.onClick.AddListener(() => {
                SceneManager.LoadScene("LevelSelect");
            });
        }
    }
}
