/*
 * Runs a three-lane quiz ride: each question spawns a row of labeled, colored cubes ahead of the
 * player that slide back toward it, and the bike's lane when a cube reaches the player's Z picks
 * the answer. Start builds and shuffles the questions, then spawns the first row. Update steers
 * the bike to clicked cubes, slows cubes near the player, removes passed ones, starts
 * HandleAnswerAfterPass, and queues the next row once the player runs past the last spawn point.
 * The back button pauses through Time.timeScale and isUIBlocking until a countdown resumes play or
 * the scene returns to LevelSelect.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// Data for one question; correctIndex 0, 1 or 2 selects choice1, choice2 or choice3 and matches
/// the lane index of the cube showing that choice.
/// </summary>
[System.Serializable]
public class Question
{
    public string prompt;
    public string choice1;
    public string choice2;
    public string choice3;
    public int correctIndex;
    public AudioClip audio;
}

public class QuizManager : MonoBehaviour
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
    public GameObject cubePrefab;
    public Transform player;

    /// <summary>
    /// Lane positions before scaling; SpawnSet multiplies each by horizontalGap, so the defaults
    /// place cubes at X -3, 0 and 3, and lane i shows choice i+1.
    /// </summary>
    public float[] laneXs = { -2, 0, 2 };
    public float horizontalGap = 1.5f;
    /// <summary>
    /// Z of the first row; each later row sits distanceBetweenSets further, for example 120, 160,
    /// 200.
    /// </summary>
    public float startZ = 120f;
    public float distanceBetweenSets = 40f;

    [Header("Cube Movement")]
    public float cubeSpeed = 5f;
    public float slowedCubeSpeed = 1.5f; // Speed when cube is at player's Z level

    [Header("Player")]
    public BikeController bike;

    [Header("Timing")]
    public float feedbackDuration = 1.2f;

    [Header("Game")]
    public Question[] questions = new Question[20];

    [Header("Audio")]
    public AudioSource audioSource;

    [Header("Question Audio Clips")]
    public AudioClip Q0;
    public AudioClip Q1;
    public AudioClip Q2;
    public AudioClip Q3;
    public AudioClip Q4;
    public AudioClip Q5;
    public AudioClip Q6;
    public AudioClip Q7;
    public AudioClip Q8;
    public AudioClip Q9;
    public AudioClip Q10;
    public AudioClip Q11;
    public AudioClip Q12;
    public AudioClip Q13;
    public AudioClip Q14;
    public AudioClip Q15;
    public AudioClip Q16;
    public AudioClip Q17;
    public AudioClip Q18;
    public AudioClip Q19;

    [Header("Feedback Sounds")]
    public AudioClip correctSound;
    public AudioClip wrongSound;

    [Header("Level Management")]
    private GameplayManager gameplayManager;

    /// <summary>
    /// Score never drops below zero; streak counts consecutive correct answers and resets on a
    /// miss.
    /// </summary>
    int score = 0;
    int streak = 0;
    /// <summary>
    /// questionIndex is the next entry to hand out from questions; totalCycles counts full passes
    /// through the shuffled list.
    /// </summary>
    int questionIndex = 0;
    int totalCycles = 0;

    /// <summary>
    /// Question of the row now on screen, set by GetNextQuestion and judged by
    /// HandleAnswerAfterPass.
    /// </summary>
    Question currentQuestion;

    /// <summary>
    /// Holds the cubes of the newest row; click steering and pass checks look at nothing else.
    /// </summary>
    List<GameObject> activeCubes = new List<GameObject>();
    float lastSpawnZ;
    /// <summary>
    /// isWaitingForNext stops Update from queuing a second spawn during the spawn delay;
    /// isAnswering stops a second answer for the same row; isUIBlocking freezes input while a pause
    /// panel or countdown is up.
    /// </summary>
    bool isWaitingForNext = false;
    bool isAnswering = false;
    bool isUIBlocking = false;

    void Start()
    {
        // Without a GameplayManager, answers and level completion are not reported.
        gameplayManager = FindObjectOfType<GameplayManager>();
        if (gameplayManager == null)
        {
            Debug.LogWarning("⚠️ GameplayManager not found! Level unlocking will not work.");
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        // Player and bike fall back to the object tagged Player when not assigned in the
        // Inspector.
        if (!player)
            player = GameObject.FindWithTag("Player")?.transform;

        if (!bike)
            bike = GameObject.FindWithTag("Player")?.GetComponent<BikeController>();

        // Every button is optional; a missing one gets no listener.
        backButton?.onClick.AddListener(() => ShowBackConfirmation());
        resumeButton?.onClick.AddListener(ResumeGame);
        homeButton?.onClick.AddListener(BackToMenu);
        yesButton?.onClick.AddListener(() => BackToMenu());
        noButton?.onClick.AddListener(() => StartCountdownResume());

        notificationPanel?.SetActive(false);
        backConfirmPanel?.SetActive(false);
        if (countdownText != null)
            countdownText.gameObject.SetActive(false);

        // Questions must exist before the first spawn, because SpawnSet pulls the next question
        // from them.
        SetupQuestionData();
        UpdateUI();

        // The first row is placed at startZ itself, not one step beyond it, because SpawnSet is
        // called directly instead of SpawnNextSet.
        lastSpawnZ = startZ;
        SpawnSet(lastSpawnZ);
    }

    void Update()
    {
        // While paused nothing is steered, checked or spawned; cubes also stand still because
        // Time.timeScale is 0.
        if (isUIBlocking) return;
        if (!player) return;

        // With defaults lastSpawnZ is 120, so once the player passes Z 130 a spawn is queued and
        // the next row appears half a second later at 160.
        if (!isWaitingForNext && player.position.z > lastSpawnZ + 10f)
        {
            isWaitingForNext = true;
            StartCoroutine(SpawnNextWithDelay());
        }

        // CLICK TO SELECT CUBE
        if (Input.GetMouseButtonDown(0) && !isAnswering)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only hits within 200 units count, and only on cubes of the current row.
            if (Physics.Raycast(ray, out RaycastHit hit, 200f))
            {
                if (hit.collider != null && activeCubes.Contains(hit.collider.gameObject))
                {
                    Cube cube = hit.collider.gameObject.GetComponent<Cube>();
                    if (cube != null && bike != null)
                    {
                        // Clicking only moves the bike; the answer is judged later, when the row
                        // reaches the player.
                        bike.GoToLane(cube.laneIndex);
                    }
                }
            }
        }

        // CHECK CUBES - when they pass, process answer
        for (int i = activeCubes.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt does not skip the cube after a removed one.
            GameObject cube = activeCubes[i];

            CubeMovement movementComponent = cube.GetComponent<CubeMovement>();
            if (movementComponent != null)
            {
                float distanceToPlayer = cube.transform.position.z - player.position.z;
                // Cubes slow down when they reach player's Z level or pass it
                if (distanceToPlayer <= 5f)
                {
                    // The multiplier is relative to cubeSpeed, so the cube moves at
                    // slowedCubeSpeed: 1.5 / 5 = 0.3, and 5 × 0.3 = 1.5 units per second within 5
                    // units of the player.
                    movementComponent.speedMultiplier = slowedCubeSpeed / cubeSpeed;
                }
                else
                {
                    movementComponent.speedMultiplier = 1f;
                }
            }

            // A row's cubes share a Z and speed, so they usually pass together; StartCoroutine
            // runs HandleAnswerAfterPass up to its first yield at once, setting isAnswering, so
            // only the first passing cube is judged.
            if (cube.transform.position.z <= player.position.z)
            {
                activeCubes.RemoveAt(i);
                Destroy(cube);

                // Process only if not already answering
                if (!isAnswering)
                {
                    // The lane is read at the moment of passing, not when a cube was clicked.
                    StartCoroutine(HandleAnswerAfterPass(bike.currentLane));
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            // R replays the question audio; it does nothing while a pause panel is up.
            ReplayCurrentQuestionAudio();
        }
    }

    // ------------------
    // POPULATE QUESTIONS
    // ------------------
    [ContextMenu("Setup Question Data")]
    public void SetupQuestionData()
    {
        // Also runnable from the component's context menu in the editor. Builds the twenty
        // built-in questions with audio from the matching Q field, carries over clips already
        // stored in questions, then shuffles.
        Question[] allQuestions = new Question[]
        {
            new Question(){ prompt="The word starts with?", choice1="S",choice2="M",choice3="T",correctIndex=0, audio=Q0},
            new Question(){ prompt="The word starts with?", choice1="F",choice2="P",choice3="S",correctIndex=1, audio=Q1},
            new Question(){ prompt="The word starts with?", choice1="S",choice2="T",choice3="M",correctIndex=2, audio=Q2},
            new Question(){ prompt="The word starts with?", choice1="C",choice2="R",choice3="L",correctIndex=0, audio=Q3},
            new Question(){ prompt="The word starts with?", choice1="S",choice2="F",choice3="D",correctIndex=2, audio=Q4},
            new Question(){ prompt="The word starts with?", choice1="M",choice2="F",choice3="B",correctIndex=1, audio=Q5},
            new Question(){ prompt="The word starts with?", choice1="H",choice2="P",choice3="D",correctIndex=0, audio=Q6},
            new Question(){ prompt="The word starts with?", choice1="S",choice2="J",choice3="M",correctIndex=1, audio=Q7},
            new Question(){ prompt="The word starts with?", choice1="T",choice2="B",choice3="L",correctIndex=2, audio=Q8},
            new Question(){ prompt="The word starts with?", choice1="N",choice2="F",choice3="R",correctIndex=0, audio=Q9},
            new Question(){ prompt="The word starts with?", choice1="H",choice2="R",choice3="L",correctIndex=1, audio=Q10},
            new Question(){ prompt="The word starts with?", choice1="T",choice2="M",choice3="S",correctIndex=0, audio=Q11},
            new Question(){ prompt="The word starts with?", choice1="P",choice2="C",choice3="V",correctIndex=2, audio=Q12},
            new Question(){ prompt="The word starts with?", choice1="W",choice2="T",choice3="F",correctIndex=0, audio=Q13},
            new Question(){ prompt="The word starts with?", choice1="B",choice2="Z",choice3="K",correctIndex=1, audio=Q14},
            new Question(){ prompt="The word starts with?", choice1="S",choice2="R",choice3="B",correctIndex=2, audio=Q15},
            new Question(){ prompt="The word starts with?", choice1="G",choice2="P",choice3="T",correctIndex=0, audio=Q16},
            new Question(){ prompt="The word starts with?", choice1="M",choice2="K",choice3="D",correctIndex=1, audio=Q17},
            new Question(){ prompt="The word starts with?", choice1="F",choice2="S",choice3="L",correctIndex=2, audio=Q18},
            new Question(){ prompt="The word starts with?", choice1="P",choice2="H",choice3="R",correctIndex=0, audio=Q19}
        };

        // A fresh array replaces questions, so its length becomes the built-in count whatever size
        // was set in the Inspector.
        Question[] newQuestions = new Question[allQuestions.Length];

        for (int i = 0; i < allQuestions.Length; i++)
        {
            newQuestions[i] = allQuestions[i];

            // An audio clip already on the same question of the existing array, which an earlier
            // setup may have shuffled, or else on the same index, takes precedence over the Q field.
            int slot = questions == null ? -1 : System.Array.FindIndex(questions, q => q != null && q.choice1 == allQuestions[i].choice1 && q.choice2 == allQuestions[i].choice2 && q.choice3 == allQuestions[i].choice3 && q.correctIndex == allQuestions[i].correctIndex);
            // FindIndex returns -1 when no entry matches all four fields; the same position is
            // tried instead.
            if (slot < 0) slot = i;
            if (questions != null && slot < questions.Length && questions[slot].audio != null)
            {
                newQuestions[i].audio = questions[slot].audio;
            }
        }

        // Shuffled here and again after each full pass in GetNextQuestion, so question order
        // differs between runs.
        questions = newQuestions;
        ShuffleQuestions();
        Debug.Log("Quiz Data Populated Successfully!");
    }

    void ShuffleQuestions()
    {
        // Fisher–Yates shuffle: each position from the end swaps with a random one at or before
        // it; integer Random.Range excludes its upper bound, hence i + 1.
        for (int i = questions.Length - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            Question temp = questions[i];
            questions[i] = questions[randomIndex];
            questions[randomIndex] = temp;
        }
    }

    Question GetNextQuestion()
    {
        // Wraps around after the last entry: with twenty questions, the twenty-first call restarts
        // at 0 on a newly shuffled list.
        if (questionIndex >= questions.Length)
        {
            questionIndex = 0;
            totalCycles++;
            ShuffleQuestions();
        }

        currentQuestion = questions[questionIndex];
        questionIndex++;
        return currentQuestion;
    }

    // ------------------
    // HANDLE ANSWER AFTER PASS
    // ------------------
    IEnumerator HandleAnswerAfterPass(int lane)
    {
        // With no current question nothing is scored and isAnswering stays false.
        if (currentQuestion == null) yield break;

        isAnswering = true;

        bool correct = lane == currentQuestion.correctIndex;
        // Text shown on a miss; a correctIndex outside 0 to 2 shows an empty string.
        string correctAnswer = currentQuestion.correctIndex == 0 ? currentQuestion.choice1 : 
                               currentQuestion.correctIndex == 1 ? currentQuestion.choice2 : 
                               currentQuestion.correctIndex == 2 ? currentQuestion.choice3 :
                               "";

        if (correct)
        {
            // A correct answer adds 5, extends the streak and passes the new streak to the bike's
            // speed.
            score += 5;
            streak++;
            bike.UpdateSpeedByStreak(streak);
            questionText.color = Color.green;
            questionText.text = "CORRECT! +5";
            audioSource?.PlayOneShot(correctSound);
            
            // Track progress for level unlocking
            if (gameplayManager != null)
            {
                gameplayManager.OnQuestionAnswered(true, 5);
            }
        }
        else
        {
            streak = 0;
            bike.UpdateSpeedByStreak(streak);
            // A miss costs 2 but is clamped: a score of 1 becomes 0, not -1.
            score = Mathf.Max(0, score - 2);
            questionText.color = Color.red;
            questionText.text = "WRONG! -2\nCorrect: " + correctAnswer;
            audioSource?.PlayOneShot(wrongSound);
            
            // Track progress for level unlocking
            if (gameplayManager != null)
            {
                gameplayManager.OnQuestionAnswered(false, -2);
            }
        }

        UpdateUI();

        // Longer delay so player can see the feedback
        yield return new WaitForSecondsRealtime(feedbackDuration);

        // This spawn advances lastSpawnZ by distanceBetweenSets, just like the distance-triggered
        // spawn. A set that spawn has already queued is the next set.
        if (activeCubes.Count == 0 && !isWaitingForNext) SpawnNextSet();
        // Cleared only after the feedback delay, so cubes passing during the feedback are removed
        // without being judged.
        isAnswering = false;
    }

    // ------------------
    // BACK CONFIRMATION
    // ------------------
    void ShowBackConfirmation()
    {
        // Time.timeScale 0 freezes cube movement and scaled waits such as the spawn delay;
        // isUIBlocking stops input in Update.
        Time.timeScale = 0f;
        isUIBlocking = true;
        backConfirmPanel.SetActive(true);
        audioSource?.Stop();
    }

    void StartCountdownResume()
    {
        backConfirmPanel.SetActive(false);
        // Play resumes only when the countdown coroutine finishes.
        StartCoroutine(CountdownResumeCoroutine());
    }

    IEnumerator CountdownResumeCoroutine()
    {
        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(true);

            // Shows 3, 2, 1, each for a second of real time, since scaled waits would never end
            // with timeScale at 0.
            for (int i = 3; i >= 1; i--)
            {
                countdownText.text = i.ToString();
                yield return new WaitForSecondsRealtime(1f);
            }

            countdownText.gameObject.SetActive(false);
        }

        // Without countdownText, play resumes at once.
        Time.timeScale = 1f;
        isUIBlocking = false;
    }

    void ResumeGame()
    {
        // Resumes at once, with no countdown.
        Time.timeScale = 1f;
        isUIBlocking = false;
        notificationPanel.SetActive(false);
    }

    void BackToMenu()
    {
        // Track level completion before returning to menu
        if (gameplayManager != null)
        {
            gameplayManager.OnLevelComplete();
        }
        
        // timeScale is global and carries into the next scene, so it is reset to 1 in case the
        // menu was opened while paused.
        Time.timeScale = 1f;
        SceneManager.LoadScene("LevelSelect");
    }

    // ------------------
    // SPAWNING
    // ------------------

    IEnumerator SpawnNextWithDelay()
    {
        // Scaled time, so the delay stretches while paused; the flag is cleared only after the
        // spawn so Update cannot queue another meanwhile.
        yield return new WaitForSeconds(0.5f);
        SpawnNextSet();
        isWaitingForNext = false;
    }

    void SpawnNextSet()
    {
        // Each row is one step further than the last, for example 160 after 120.
        lastSpawnZ += distanceBetweenSets;
        SpawnSet(lastSpawnZ);
    }

    void SpawnSet(float zPos)
    {
        // Clear old cubes
        activeCubes.Clear();

        // Taking the next question also makes it current, which is what HandleAnswerAfterPass
        // judges when this row passes.
        Question q = GetNextQuestion();
        if (q == null) return;

        // Show new question
        questionText.color = Color.black;
        questionText.text = q.prompt;

        // Play audio with delay
        StartCoroutine(PlayQuestionAudioWithDelay(q, 0.4f));

        for (int i = 0; i < laneXs.Length; i++)
        {
            // Lane i gets x = laneXs[i] × horizontalGap at height 1; lanes past the third would
            // show choice3 and turn white.
            float x = laneXs[i] * horizontalGap;
            Vector3 spawnPos = new Vector3(x, 1f, zPos);

            GameObject cube = Instantiate(cubePrefab, spawnPos, Quaternion.identity);
            TMP_Text label = cube.GetComponentInChildren<TMP_Text>();
            label.text =
                i == 0 ? q.choice1 :
                i == 1 ? q.choice2 :
                         q.choice3;

            Transform boxTransform = cube.transform.Find("Box");
            if (boxTransform != null)
            {
                Renderer boxRenderer = boxTransform.GetComponent<Renderer>();
                if (boxRenderer != null)
                {
                    // Renderer.material gives this cube its own material instance, so coloring it
                    // leaves the prefab's shared material unchanged.
                    Material mat = boxRenderer.material;
                    mat.color =
                        i == 0 ? Color.red :
                        i == 1 ? Color.yellow :
                        i == 2 ? Color.green :
                                 Color.white;
                }
            }

            // Lane index and movement are added at runtime, so the prefab needs neither component;
            // the lane index equals the choice shown.
            Cube cubeComponent = cube.AddComponent<Cube>();
            cubeComponent.laneIndex = i;

            // Add movement
            CubeMovement movement = cube.AddComponent<CubeMovement>();
            // speedMultiplier starts at 1 and Update adjusts it as the cube nears the player.
            movement.speed = cubeSpeed;

            activeCubes.Add(cube);
        }
    }

    IEnumerator PlayQuestionAudioWithDelay(Question q, float delay)
    {
        // A short scaled-time delay before the new question's audio starts.
        yield return new WaitForSeconds(delay);
        PlayQuestionAudio(q);
    }

    void PlayQuestionAudio(Question q)
    {
        // A question without a clip stays silent.
        if (audioSource == null || q.audio == null)
            return;

        // Stop current audio before playing new one to prevent overlap
        audioSource.Stop();
        audioSource.clip = q.audio;
        audioSource.Play();
    }

    public void ReplayCurrentQuestionAudio()
    {
        // Ignored while paused, so audio stopped by the back panel stays off.
        if (isUIBlocking) return;

        if (currentQuestion != null && audioSource != null)
        {
            audioSource.Stop();
            audioSource.clip = currentQuestion.audio;
            audioSource.Play();
        }
    }

    void UpdateUI()
    {
        // Shows bare numbers; called at start and after every answer.
        scoreText.text = $"{score}";
        streakText.text = $"{streak}";
    }

    // Simple cube component
    public class Cube : MonoBehaviour
    {
        /// <summary>
        /// Lane 0, 1 or 2 of this cube, set from its spawn index and passed to bike.GoToLane on
        /// click.
        /// </summary>
        public int laneIndex;
    }

    public class CubeMovement : MonoBehaviour
    {
        public float speed;
        public float speedMultiplier = 1f;

        /// <summary>
        /// Moves toward negative Z at speed × speedMultiplier units per second; scaled deltaTime
        /// makes it stop when Time.timeScale is 0.
        /// </summary>
        void Update()
        {
            transform.Translate(Vector3.back * speed * speedMultiplier * Time.deltaTime);
        }
    }
}
