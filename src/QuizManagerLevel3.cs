/*
 * Runs a lane-choice letter quiz on a moving track: each question appears as three labelled cubes,
 * one per lane, which move toward the player. The answer is the lane the bike is in when the cubes
 * reach the player's z. Update watches the player's distance to queue the next set, steers the
 * bike when a cube is clicked, slows cubes near the player and scores the answer when cubes pass.
 * Score and streak are reported to a GameplayManager if one exists. Pausing sets Time.timeScale to
 * 0, so unpausing must restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Must be on a scene object; Start fills the question array, reshuffles it and spawns the first
/// set at startZ.
/// </summary>
public class QuizManagerLevel3 : MonoBehaviour
{
    [Header("UI")]
    public TextMeshProUGUI questionText;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI streakText;
    public Button backButton;
    public GameObject notificationPanel;
    public TextMeshProUGUI notifText;
    public Button resumeButton;
    public Button homeButton;
    [Header("Back Confirmation")]
    public GameObject backConfirmPanel;
    public Button yesButton;
    public Button noButton;
    public TextMeshProUGUI countdownText;

    [Header("Spawning")]
    public float[] laneXs = new float[] { -2f, 0f, 2f };
    public float horizontalGap = 1.5f;
    /// <summary>
    /// With the defaults the first set spawns at z 120 and each later set 40 further on (160, 200,
    /// ...).
    /// </summary>
    public float startZ = 120f;
    public float distanceBetweenSets = 40f;
    public GameObject cubePrefab;
    public Transform player;

    [Header("Cube Movement")]
    public float cubeSpeed = 5f;
    /// <summary>
    /// Used only as a ratio against cubeSpeed: 1.5 / 5 gives a multiplier of 0.3, so a cube near
    /// the player moves at 1.5 units per second instead of 5.
    /// </summary>
    public float slowedCubeSpeed = 1.5f;

    [Header("Player")]
    public BikeController bike;

    [Header("Audio")]
    public AudioSource audioSource;

    [Header("Question Audio Clips")]
    public AudioClip Q0, Q1, Q2, Q3, Q4,
        Q5, Q6, Q7, Q8, Q9;
    public AudioClip Q10; public AudioClip Q11; public AudioClip Q12; public AudioClip Q13; public AudioClip Q14;
    public AudioClip Q15; public AudioClip Q16; public AudioClip Q17; public AudioClip Q18; public AudioClip Q19;

    [Header("Feedback Sounds")]
    public AudioClip correctSound;
    public AudioClip wrongSound;

    [Header("Timing")]
    public float feedbackDuration = 1.2f;

    [Header("Level Management")]
    private GameplayManager gameplayManager;

    [Header("Game")]
    public QuestionLevel3[] questions = new QuestionLevel3[20];

    private int score;
    private int streak;
    /// <summary>
    /// Index of the next question to hand out from the shuffled array; GetNextQuestion wraps it
    /// back to 0.
    /// </summary>
    private int questionIndex;
    private int totalCycles;
    private QuestionLevel3 currentQuestion;
    /// <summary>
    /// Z of the most recent set; both the spawn trigger in Update and SpawnNextSet build on it.
    /// </summary>
    private float lastSpawnZ;
    /// <summary>
    /// True from when a spawn is queued until SpawnNextWithDelay has spawned the set, so one
    /// trigger never queues two spawns.
    /// </summary>
    private bool isWaitingForNext;
    /// <summary>
    /// True while one answer is being scored and shown; it blocks clicks, a second scoring, and the
    /// spawn that ends the feedback.
    /// </summary>
    private bool isAnswering;
    /// <summary>
    /// Set while the back-confirmation pause is up, so Update and the replay key do nothing.
    /// </summary>
    private bool isUIBlocking;
    /// <summary>
    /// Holds only the cubes of the current set; SpawnSet clears it and Update removes cubes as they
    /// pass the player.
    /// </summary>
    private List<GameObject> activeCubes = new List<GameObject>();

    /// <summary>
    /// Fills in missing references by the "Player" tag and the local AudioSource before the
    /// listeners and the first spawn need them.
    /// </summary>
    void Start()
    {
        gameplayManager = FindObjectOfType<GameplayManager>();

        if (gameplayManager == null)
        {
            Debug.LogWarning("⚠️ GameplayManager not found! Level unlocking will not work.");
        }

        notificationPanel?.SetActive(false);
        backConfirmPanel?.SetActive(false);
        countdownText?.gameObject.SetActive(false);
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        if (!player) player = GameObject.FindWithTag("Player")?.transform;
        if (!bike) bike = GameObject.FindWithTag("Player")?.GetComponent<BikeController>();

        backButton?.onClick.AddListener(ShowBackConfirmation);
        resumeButton?.onClick.AddListener(ResumeGame);
        homeButton?.onClick.AddListener(BackToMenu);
        yesButton?.onClick.AddListener(BackToMenu);
        noButton?.onClick.AddListener(StartCountdownResume);

        // Questions must be ready before SpawnSet asks GetNextQuestion for the first one.
        SetupQuestionData();
        UpdateUI();
        lastSpawnZ = startZ;
        SpawnSet(lastSpawnZ);
    }

    /// <summary>
    /// Per-frame order: queue a spawn, handle a steering click, then move and score cubes.
    /// </summary>
    void Update()
    {
        if (isUIBlocking || !player) return;

        // Example: with lastSpawnZ at 120, the spawn is queued once the player passes z 130.
        if (!isWaitingForNext && player.position.z > lastSpawnZ + 10f)
        {
            isWaitingForNext = true;
            StartCoroutine(SpawnNextWithDelay());
        }

        if (Input.GetMouseButtonDown(0) && !isAnswering)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only cubes of the current set count, so clicks on other colliders within 200 units
            // do not steer.
            if (Physics.Raycast(ray, out var hit, 200f) && hit.collider != null && activeCubes.Contains(hit.collider.gameObject))
            {
                var cube = hit.collider.gameObject.GetComponent<Cube>();
                if (cube != null && bike != null) bike.GoToLane(cube.laneIndex);
            }
        }

        // Runs backwards so RemoveAt does not shift an unvisited cube into the current index.
        for (int i = activeCubes.Count - 1; i >= 0; i--)
        {
            GameObject cube = activeCubes[i];
            var movement = cube.GetComponent<CubeMovement>();
            if (movement != null)
            {
                float distance = cube.transform.position.z - player.position.z;
                movement.speedMultiplier = distance <= 5f ? (slowedCubeSpeed / cubeSpeed) : 1f;
            }

            // The three cubes share a z and pass together. The first one starts scoring, and since
            // the coroutine sets isAnswering before its first yield, the other two are only
            // destroyed.
            if (cube.transform.position.z <= player.position.z)
            {
                activeCubes.RemoveAt(i);
                Destroy(cube);

                if (!isAnswering)
                {
                    // The answer is the lane the bike is in now, not the cube that was clicked.
                    StartCoroutine(HandleAnswerAfterPass(bike.currentLane));
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
            ReplayCurrentQuestionAudio();
    }

    [ContextMenu("Setup Question Data")]
    public void SetupQuestionData()
    {
        QuestionLevel3[] presetQuestions = new QuestionLevel3[]
        {
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "B", choice2 = "D", choice3 = "P", correctIndex = 0, audio = Q0 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "B", choice2 = "D", choice3 = "Q", correctIndex = 1, audio = Q1 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "Q", choice2 = "B", choice3 = "P", correctIndex = 2, audio = Q2 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "M", choice2 = "W", choice3 = "N", correctIndex = 0, audio = Q3 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "M", choice2 = "V", choice3 = "W", correctIndex = 2, audio = Q4 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "U", choice2 = "N", choice3 = "H", correctIndex = 1, audio = Q5 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "U", choice2 = "N", choice3 = "V", correctIndex = 0, audio = Q6 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "T", choice2 = "J", choice3 = "F", correctIndex = 2, audio = Q7 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "T", choice2 = "F", choice3 = "L", correctIndex = 0, audio = Q8 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "I", choice2 = "L", choice3 = "T", correctIndex = 1, audio = Q9 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "N", choice2 = "K", choice3 = "H", correctIndex = 2, audio = Q10 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "Y", choice2 = "V", choice3 = "J", correctIndex = 0, audio = Q11 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "Q", choice2 = "G", choice3 = "P", correctIndex = 1, audio = Q12 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "P", choice2 = "G", choice3 = "Q", correctIndex = 2, audio = Q13 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "A", choice2 = "O", choice3 = "E", correctIndex = 0, audio = Q14 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "C", choice2 = "E", choice3 = "O", correctIndex = 1, audio = Q15 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "E", choice2 = "O", choice3 = "C", correctIndex = 2, audio = Q16 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "S", choice2 = "Z", choice3 = "5", correctIndex = 0, audio = Q17 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "X", choice2 = "K", choice3 = "H", correctIndex = 1, audio = Q18 },
            new QuestionLevel3 { prompt = "Find the letter ....", choice1 = "I", choice2 = "L", choice3 = "J", correctIndex = 2, audio = Q19 }
        };

        QuestionLevel3[] updatedQuestions = new QuestionLevel3[presetQuestions.Length];
        for (int i = 0; i < presetQuestions.Length; i++)
        {
            updatedQuestions[i] = presetQuestions[i];
            // Audio clips assigned in the inspector override the Q fields, but only for slots that
            // already hold a clip. An earlier setup may have shuffled the array, so the slot holding
            // the same question wins over the slot with the same index.
            int slot = questions == null ? -1 : System.Array.FindIndex(questions, q => q != null && q.choice1 == presetQuestions[i].choice1 && q.choice2 == presetQuestions[i].choice2 && q.choice3 == presetQuestions[i].choice3 && q.correctIndex == presetQuestions[i].correctIndex);
            // Falls back to the same index when no stored entry matches all three choices and the
            // correct index.
            if (slot < 0) slot = i;
            if (questions != null && slot < questions.Length && questions[slot].audio != null)
            {
                updatedQuestions[i].audio = questions[slot].audio;
            }
        }

        // The old array is replaced, so any entries not in the preset list are dropped.
        questions = updatedQuestions;
        ShuffleQuestions();
        Debug.Log("Quiz Data Populated Successfully!");
    }

    /// <summary>
    /// Fisher–Yates shuffle in place.
    /// </summary>
    private void ShuffleQuestions()
    {
        for (int i = questions.Length - 1; i > 0; i--)
        {
            // Random.Range with ints excludes the upper bound, so i + 1 lets an element stay where
            // it is.
            int swapIndex = Random.Range(0, i + 1);
            (questions[i], questions[swapIndex]) = (questions[swapIndex], questions[i]);
        }
    }

    /// <summary>
    /// Example with 20 questions: after question 19 the index is 20, so it resets to 0, counts a
    /// cycle and reshuffles before returning the new first question.
    /// </summary>
    private QuestionLevel3 GetNextQuestion()
    {
        if (questionIndex >= questions.Length)
        {
            questionIndex = 0;
            totalCycles++;
            ShuffleQuestions();
        }
        return currentQuestion = questions[questionIndex++];
    }

    private IEnumerator HandleAnswerAfterPass(int lane)
    {
        // Without a current question there is nothing to score, and isAnswering stays false.
        if (currentQuestion == null) yield break;

        isAnswering = true;
        // Lane numbers match choice order: SpawnSet puts choice1 in lane 0, choice2 in lane 1 and
        // choice3 in lane 2.
        bool isCorrect = lane == currentQuestion.correctIndex;

        string correctAnswer = currentQuestion.correctIndex switch
        {
            0 => currentQuestion.choice1,
            1 => currentQuestion.choice2,
            2 => currentQuestion.choice3,
            _ => ""
        };

        if (isCorrect)
        {
            score += 5;
            streak++;
            bike.UpdateSpeedByStreak(streak);
            questionText.color = Color.green;
            questionText.text = "CORRECT! +5";
            audioSource?.PlayOneShot(correctSound);

            // REPORT TO GAMEPLAY MANAGER
            if (gameplayManager != null)
            {
                gameplayManager.OnQuestionAnswered(true, 5);
            }
        }
        else
        {
            streak = 0;
            bike.UpdateSpeedByStreak(streak);
            // A wrong answer never takes the score below zero: 1 - 2 gives 0.
            score = Mathf.Max(0, score - 2);
            questionText.color = Color.red;
            questionText.text = "WRONG! -2\nCorrect: " + correctAnswer;
            audioSource?.PlayOneShot(wrongSound);

            // REPORT TO GAMEPLAY MANAGER
            if (gameplayManager != null)
            {
                gameplayManager.OnQuestionAnswered(false, -2);
            }
        }

        UpdateUI();
        // Real time, so the feedback still ends if the game is paused during it.
        yield return new WaitForSecondsRealtime(feedbackDuration);
        // A set queued once the rider got 10 beyond the last one is the next set.
        if (activeCubes.Count == 0 && !isWaitingForNext) SpawnNextSet();
        // Cleared last, so cube passes during the feedback are not scored again.
        isAnswering = false;
    }

    private void ShowBackConfirmation()
    {
        // At time scale 0, cube movement and scaled waits such as the spawn delay freeze until it
        // is set back to 1.
        Time.timeScale = 0;
        isUIBlocking = true;
        backConfirmPanel.SetActive(true);
        audioSource?.Stop();
    }

    private void StartCountdownResume()
    {
        backConfirmPanel.SetActive(false);
        StartCoroutine(CountdownResumeCoroutine());
    }

    /// <summary>
    /// The countdown waits in real time, since scaled waits would never finish while time scale is
    /// 0.
    /// </summary>
    private IEnumerator CountdownResumeCoroutine()
    {
        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(true);
            for (int i = 3; i >= 1; i--)
            {
                countdownText.text = i.ToString();
                yield return new WaitForSecondsRealtime(1f);
            }
            countdownText.gameObject.SetActive(false);
        }

        // Unpauses even when there is no countdown text, just without the three-second wait.
        Time.timeScale = 1;
        isUIBlocking = false;
    }

    private void ResumeGame()
    {
        Time.timeScale = 1;
        isUIBlocking = false;
        notificationPanel.SetActive(false);
    }

    /// <summary>
    /// Both the Yes and Home buttons call this, and both report the level as complete before
    /// leaving.
    /// </summary>
    private void BackToMenu()
    {
        // Mark level complete in GameplayManager
        if (gameplayManager != null)
        {
            gameplayManager.OnLevelComplete();
        }

        // Time.timeScale is global and persists across scene loads, so a paused value would carry
        // into LevelSelect.
        Time.timeScale = 1;
        UnityEngine.SceneManagement.SceneManager.LoadScene("LevelSelect");
    }

    private IEnumerator SpawnNextWithDelay()
    {
        // A scaled wait, so a pause in this half second also holds back the spawn.
        yield return new WaitForSeconds(0.5f);
        SpawnNextSet();
        isWaitingForNext = false;
    }

    private void SpawnNextSet()
    {
        lastSpawnZ += distanceBetweenSets;
        SpawnSet(lastSpawnZ);
    }

    /// <summary>
    /// Each call takes the next question, shows its prompt, plays its audio after 0.4 seconds and
    /// builds one cube per entry in laneXs.
    /// </summary>
    private void SpawnSet(float zPos)
    {
        activeCubes.Clear();
        QuestionLevel3 question = GetNextQuestion();
        if (question == null) return;

        questionText.color = Color.black;
        questionText.text = question.prompt;
        StartCoroutine(PlayQuestionAudioWithDelay(question, 0.4f));

        for (int i = 0; i < laneXs.Length; i++)
        {
            float x = laneXs[i] * horizontalGap;
            Vector3 spawnPos = new Vector3(x, 1f, zPos);
            GameObject cubeObj = Instantiate(cubePrefab, spawnPos, Quaternion.identity);

            var label = cubeObj.GetComponentInChildren<TMP_Text>();
            // Any lane past index 1 gets choice3.
            label.text = i == 0 ? question.choice1 : i == 1 ? question.choice2 : question.choice3;

            Transform box = cubeObj.transform.Find("Box");
            if (box != null)
            {
                var renderer = box.GetComponent<Renderer>();
                if (renderer != null)
                {
                    // Reading renderer.material gives this cube its own material instance, so the
                    // colour does not change the prefab's shared material.
                    Material mat = renderer.material;
                    mat.color = i switch
                    {
                        0 => Color.red,
                        1 => Color.yellow,
                        2 => Color.green,
                        _ => Color.white
                    };
                }
            }

            // The components are added at spawn, so the prefab itself needs neither.
            var cube = cubeObj.AddComponent<Cube>();
            cube.laneIndex = i;

            var move = cubeObj.AddComponent<CubeMovement>();
            move.speed = cubeSpeed;

            activeCubes.Add(cubeObj);
        }
    }

    private IEnumerator PlayQuestionAudioWithDelay(QuestionLevel3 q, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayQuestionAudio(q);
    }

    /// <summary>
    /// Does nothing when there is no source or no clip for the question.
    /// </summary>
    private void PlayQuestionAudio(QuestionLevel3 q)
    {
        if (audioSource == null || q.audio == null) return;
        audioSource.Stop();
        audioSource.clip = q.audio;
        audioSource.Play();
    }

    /// <summary>
    /// The R key in Update calls this; it replays the last question handed out.
    /// </summary>
    public void ReplayCurrentQuestionAudio()
    {
        if (isUIBlocking) return;
        if (currentQuestion != null && audioSource != null)
        {
            audioSource.Stop();
            audioSource.clip = currentQuestion.audio;
            audioSource.Play();
        }
    }

    private void UpdateUI()
    {
        if (scoreText != null)
            scoreText.text = $"{score}";
        if (streakText != null)
            streakText.text = $"{streak}";
    }

    /// <summary>
    /// Holds the lane of a spawned cube so a click on it can steer the bike to that lane.
    /// </summary>
    public class Cube : MonoBehaviour
    {
        public int laneIndex;
    }

    /// <summary>
    /// Update sets speedMultiplier each frame from the cube's distance to the player.
    /// </summary>
    public class CubeMovement : MonoBehaviour
    {
        public float speed;
        public float speedMultiplier = 1f;

        private void Update()
        {
            // Moves toward negative z in local space, scaled by time, so it stops while time scale
            // is 0.
            transform.Translate(Vector3.back * speed * speedMultiplier * Time.deltaTime);
        }
    }
}
