/*
 * Runs a lane-runner spelling quiz: each question is shown as three answer cubes that scroll
 * toward the player, and the lane the bike is in when they pass decides the answer. Start loads
 * and shuffles the question bank, wires the pause and menu buttons, and spawns the first set.
 * Update then queues further sets as the rider advances, steers the bike on taps, slows and
 * removes cubes near the rider, and starts answer scoring. The isUIBlocking, isAnswering and
 * isWaitingForNext flags keep pauses, scoring and spawning from overlapping. Scores and answer
 * results are also passed to a GameplayManager if one exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable question record holding a prompt, three choices, the index of the right one and an
/// optional spoken clip.
/// </summary>
[System.Serializable]
public class QuestionLevel3
{
    public string prompt;
    public string choice1;
    public string choice2;
    public string choice3;
    /// <summary>
    /// Zero-based: 0 means choice1, 1 means choice2, 2 means choice3, the same numbering as lanes.
    /// </summary>
    public int correctIndex;
    public AudioClip audio;
}

public class QuizManager4 : MonoBehaviour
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
    /// Lane positions before scaling; the array length sets how many cubes a set has, and each
    /// cube's lane index is its position here.
    /// </summary>
    public float[] laneXs = new float[] { -2f, 0f, 2f };
    public float horizontalGap = 1.5f;
    public float startZ = 120f;
    /// <summary>
    /// Added to lastSpawnZ for each new set, so with defaults the sets sit at z 120, 160, 200 and
    /// so on.
    /// </summary>
    public float distanceBetweenSets = 40f;

    [Header("Cube Movement")]
    public float cubeSpeed = 5f;
    /// <summary>
    /// Applied as a ratio to cubeSpeed, so the defaults slow cubes near the rider to 1.5/5 = 0.3 of
    /// normal speed.
    /// </summary>
    public float slowedCubeSpeed = 1.5f;

    [Header("Player")]
    public BikeController bike;

    [Header("Audio")]
    public AudioSource audioSource;

    [Header("Question Audio Clips")]
    public AudioClip Q0, Q1, Q2, Q3, Q4, Q5, Q6, Q7, Q8, Q9;
    public AudioClip Q10,
                     Q11, Q12, Q13, Q14, Q15, Q16, Q17, Q18, Q19;

    [Header("Feedback Sounds")]
    public AudioClip correctSound;
    public AudioClip wrongSound;

    [Header("Timing")]
    public float feedbackDuration = 1.2f;

    [Header("Game")]
    public QuestionLevel4[] questions = new QuestionLevel4[20];

    [Header("Level Management")]
    private GameplayManager gameplayManager;

    /// <summary>
    /// totalCycles counts how many times the whole bank has been used up and reshuffled.
    /// </summary>
    int score, streak, questionIndex, totalCycles;
    QuestionLevel4 currentQuestion;
    List<GameObject> activeCubes = new List<GameObject>();
    /// <summary>
    /// Z of the most recent set; Update compares the rider's position against it to decide when to
    /// queue the next one.
    /// </summary>
    float lastSpawnZ;
    /// <summary>
    /// True from queuing a delayed spawn until it runs, so only one spawn is pending at a time.
    /// </summary>
    bool isWaitingForNext;
    /// <summary>
    /// True while an answer's feedback is showing, which blocks taps and stops any further passing
    /// cubes from being scored.
    /// </summary>
    bool isAnswering;
    /// <summary>
    /// Set by the back-confirmation path, and cleared by the countdown or ResumeGame; while it is
    /// set, Update does nothing.
    /// </summary>
    bool isUIBlocking;

    void Start()
    {
        gameplayManager = FindObjectOfType<GameplayManager>();
        if (gameplayManager == null)
        {
            Debug.LogWarning("⚠️ GameplayManager not found! Level unlocking will not work.");
        }

        // Missing references are filled from this object and from the object tagged Player, so the
        // Inspector fields can stay empty.
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        if (!player) player = GameObject.FindWithTag("Player")?.transform;
        if (!bike) bike = GameObject.FindWithTag("Player")?.GetComponent<BikeController>();

        backButton?.onClick.AddListener(ShowBackConfirmation);
        resumeButton?.onClick.AddListener(ResumeGame);
        homeButton?.onClick.AddListener(BackToMenu);
        yesButton?.onClick.AddListener(BackToMenu);
        noButton?.onClick.AddListener(StartCountdownResume);

        notificationPanel?.SetActive(false);
        backConfirmPanel?.SetActive(false);
        if (countdownText != null) countdownText.gameObject.SetActive(false);

        // 🎯 Populate and Shuffle questions
        SetupQuestionData();

        UpdateUI();
        // The first set is placed directly at startZ; later sets step forward from it by
        // distanceBetweenSets.
        lastSpawnZ = startZ;
        SpawnSet(lastSpawnZ);
    }

    void Update()
    {
        if (isUIBlocking || !player) return;

        // Once the rider is 10 units past the current set, the next set is spawned after a short
        // delay.
        if (!isWaitingForNext && player.position.z > lastSpawnZ + 10f)
        {
            isWaitingForNext = true;
            StartCoroutine(SpawnNextWithDelay());
        }

        if (Input.GetMouseButtonDown(0) && !isAnswering)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only a hit on a cube of the current set counts, so taps on older or unrelated
            // objects are ignored.
            if (Physics.Raycast(ray, out RaycastHit hit, 200f))
            {
                if (hit.collider != null && activeCubes.Contains(hit.collider.gameObject))
                {
                    CubeLevel4 tapped = hit.collider.gameObject.GetComponent<CubeLevel4>();
                    if (tapped != null && bike != null) bike.GoToLane(tapped.laneIndex);
                }
            }
        }

        for (int i = activeCubes.Count - 1; i >= 0; i--)
        {
            GameObject cube = activeCubes[i];
            CubeMovementLevel4 cm = cube.GetComponent<CubeMovementLevel4>();

            if (cm != null)
            {
                float zDist = cube.transform.position.z - player.position.z;
                // Cubes within 5 units ahead of the rider, including those already level or
                // behind, run at the slowed ratio.
                cm.speedMultiplier = (zDist <= 5f) ? (slowedCubeSpeed / cubeSpeed) : 1f;
            }

            // A cube is scored once it reaches the rider's z. Unity runs a coroutine synchronously
            // up to its first yield, so the first passing cube sets isAnswering before the loop
            // checks the other cubes. As a result, a set is scored only once.
            if (cube.transform.position.z <= player.position.z)
            {
                activeCubes.RemoveAt(i);
                Destroy(cube);
                // Judged by the bike's lane at the moment the cube passes, not by which cube was
                // tapped.
                if (!isAnswering) StartCoroutine(HandleAnswerAfterPass(bike.currentLane));
            }
        }

        // The R key replays the spoken question.
        if (Input.GetKeyDown(KeyCode.R)) ReplayCurrentQuestionAudio();
    }

    [ContextMenu("Setup Question Data")]
    public void SetupQuestionData()
    {
        QuestionLevel4[] hardcodedQuestions = new QuestionLevel4[]
        {
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "PIN", choice2 = "PEN", choice3 = "PAN", correctIndex = 0, audio = Q0 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "CAP", choice2 = "CUP", choice3 = "COP", correctIndex = 1, audio = Q1 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "BET", choice2 = "BIT", choice3 = "BAT", correctIndex = 2, audio = Q2 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "HOT", choice2 = "HAT", choice3 = "HUT", correctIndex = 0, audio = Q3 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "LOG", choice2 = "LEG", choice3 = "LUG", correctIndex = 1, audio = Q4 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "MEN", choice2 = "MOM", choice3 = "MAN", correctIndex = 2, audio = Q5 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "BUG", choice2 = "BAG", choice3 = "BIG", correctIndex = 0, audio = Q6 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "DOG", choice2 = "DIG", choice3 = "DUG", correctIndex = 1, audio = Q7 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "FIN", choice2 = "FUN", choice3 = "FAN", correctIndex = 2, audio = Q8 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "POT", choice2 = "PAT", choice3 = "PIT", correctIndex = 0, audio = Q9 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "RAN", choice2 = "RUN", choice3 = "RON", correctIndex = 1, audio = Q10 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "SAT", choice2 = "SET", choice3 = "SIT", correctIndex = 2, audio = Q11 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "TEN", choice2 = "TIN", choice3 = "TAN", correctIndex = 0, audio = Q12 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "FIX", choice2 = "FOX", choice3 = "FAX", correctIndex = 1, audio = Q13 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "NUT", choice2 = "NOT", choice3 = "NET", correctIndex = 2, audio = Q14 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "BED", choice2 = "BAD", choice3 = "BUD", correctIndex = 0, audio = Q15 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "PEG", choice2 = "PIG", choice3 = "PUG", correctIndex = 1, audio = Q16 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "HEM", choice2 = "HUM", choice3 = "HAM", correctIndex = 2, audio = Q17 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "ZIP", choice2 = "ZAP", choice3 = "ZEP", correctIndex = 0, audio = Q18 },
            new QuestionLevel4 { prompt = "Which is the correct spelling of the word ....?", choice1 = "PUP", choice2 = "POP", choice3 = "PIP", correctIndex = 1, audio = Q19 }
        };

        QuestionLevel4[] newQuestions = new QuestionLevel4[hardcodedQuestions.Length];
        for (int i = 0; i < hardcodedQuestions.Length; i++)
        {
            newQuestions[i] = hardcodedQuestions[i];
            // An earlier setup may have shuffled the array, so the slot holding the same question
            // wins over the slot with the same index.
            int slot = questions == null ? -1 : System.Array.FindIndex(questions, q => q != null && q.choice1 == hardcodedQuestions[i].choice1 && q.choice2 == hardcodedQuestions[i].choice2 && q.choice3 == hardcodedQuestions[i].choice3 && q.correctIndex == hardcodedQuestions[i].correctIndex);
            if (slot < 0) slot = i;
            // An existing clip replaces the one from the Q fields. Otherwise the Q field clip,
            // which may be null, is kept.
            if (questions != null && slot < questions.Length && questions[slot].audio != null)
            {
                newQuestions[i].audio = questions[slot].audio;
            }
        }
        questions = newQuestions;

        // The bank is shuffled here, so each play starts with a different question order.
        ShuffleQuestions();
        Debug.Log("Quiz Data Populated Successfully!");
    }

    void ShuffleQuestions()
    {
        // Fisher–Yates shuffle: Random.Range with integers excludes the upper bound, so r falls in
        // 0..i and every order is equally likely.
        for (int i = questions.Length - 1; i > 0; i--)
        {
            int r = Random.Range(0, i + 1);
            (questions[i], questions[r]) = (questions[r], questions[i]);
        }
    }

    QuestionLevel4 GetNextQuestion()
    {
        // After all entries are used, the bank wraps and is reshuffled. With 20 questions, the
        // 21st call starts a new order.
        if (questionIndex >= questions.Length)
        {
            questionIndex = 0;
            totalCycles++;
            ShuffleQuestions();
        }
        // Sets currentQuestion too, which is what scoring and audio replay read.
        return currentQuestion = questions[questionIndex++];
    }

    IEnumerator HandleAnswerAfterPass(int lane)
    {
        // If no set has been spawned yet, there is nothing to score.
        if (currentQuestion == null) yield break;
        isAnswering = true;

        // Lane numbers match correctIndex, so lane 1 is right when choice2 is the answer.
        bool isCorrect = (lane == currentQuestion.correctIndex);
        string correctChoice = currentQuestion.correctIndex switch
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
            bike.UpdateSpeedByStreak(streak); // 🚀 Add forward boost for correct answer
            questionText.color = Color.green;
            questionText.text = "CORRECT! +5";
            audioSource?.PlayOneShot(correctSound);

            if(gameplayManager != null)
            {
                gameplayManager.OnQuestionAnswered(true, 5);
            }
        }
        else
        {
            streak = 0;
            bike.UpdateSpeedByStreak(streak); // 📉 Remove forward boost when wrong
            // The score never drops below zero: at 1 point, a wrong answer gives 0, not -1.
            score = Mathf.Max(0, score - 2);
            questionText.color = Color.red;
            questionText.text = $"WRONG! -2\nCorrect: {correctChoice}";
            audioSource?.PlayOneShot(wrongSound);

            if(gameplayManager != null)
            {
                gameplayManager.OnQuestionAnswered(false, -2);
            }
        }

        UpdateUI();
        // Real time is used, so the feedback wait still ends while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(feedbackDuration);

        // A set queued once the rider got 10 beyond the last one is the next set.
        if (activeCubes.Count == 0 && !isWaitingForNext) SpawnNextSet();
        isAnswering = false;
    }

    void ShowBackConfirmation()
    {
        // Freezing timeScale stops scaled movement and timers, and isUIBlocking stops input and
        // spawning in Update.
        Time.timeScale = 0f;
        isUIBlocking = true;
        backConfirmPanel.SetActive(true);
        audioSource?.Stop();
    }

    void StartCountdownResume()
    {
        backConfirmPanel.SetActive(false);
        StartCoroutine(CountdownResumeCoroutine());
    }

    /// <summary>
    /// This shows a 3, 2, 1 countdown before play resumes. Real-time waits are needed because
    /// timeScale is still 0 during the count.
    /// </summary>
    IEnumerator CountdownResumeCoroutine()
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

        // If there is no countdown text, the game resumes at once.
        Time.timeScale = 1f;
        isUIBlocking = false;
    }

    void ResumeGame()
    {
        Time.timeScale = 1f;
        isUIBlocking = false;
        notificationPanel.SetActive(false);
    }

    /// <summary>
    /// Both the Home and Yes buttons call OnLevelComplete before leaving.
    /// </summary>
    void BackToMenu()
    {
        if (gameplayManager != null)
        {
            gameplayManager.OnLevelComplete();
        }
        
        // Time.timeScale is global, so it must be reset here, or the next scene would load paused.
        Time.timeScale = 1f;
        SceneManager.LoadScene("LevelSelect");
    }

    IEnumerator SpawnNextWithDelay()
    {
        // This uses scaled time, so a pause during the half-second delays the spawn.
        yield return new WaitForSeconds(0.5f);
        SpawnNextSet();
        isWaitingForNext = false;
    }

    void SpawnNextSet()
    {
        lastSpawnZ += distanceBetweenSets;
        SpawnSet(lastSpawnZ);
    }

    void SpawnSet(float zPos)
    {
        // Any earlier cubes still in the scene are no longer tracked, so they cannot be tapped or
        // scored.
        activeCubes.Clear();
        QuestionLevel4 q = GetNextQuestion();
        if (q == null) return;

        questionText.color = Color.black;
        questionText.text = q.prompt;
        StartCoroutine(PlayQuestionAudioWithDelay(q, 0.4f));

        for (int i = 0; i < laneXs.Length; i++)
        {
            // With defaults, the lanes land at x = -3, 0 and 3.
            float xPos = laneXs[i] * horizontalGap;
            Vector3 pos = new Vector3(xPos, 1f, zPos);

            GameObject cube = Instantiate(cubePrefab, pos, Quaternion.identity);
            TMP_Text label = cube.GetComponentInChildren<TMP_Text>();
            // Any lane past the third also shows choice3.
            label.text = (i == 0) ? q.choice1 : (i == 1) ? q.choice2 : q.choice3;

            Transform boxTransform = cube.transform.Find("Box");
            if (boxTransform != null)
            {
                Renderer boxRenderer = boxTransform.GetComponent<Renderer>();
                if (boxRenderer != null)
                {
                    // Renderer.material gives this cube its own material copy, so recoloring one
                    // box leaves the prefab and the other cubes unchanged.
                    Material mat = boxRenderer.material;
                    mat.color = (i == 0) ? Color.red : (i == 1) ? Color.yellow : (i == 2) ? Color.green : Color.white;
                }
            }

            // The components are added at spawn, so the prefab does not need them.
            CubeLevel4 cubeComponent = cube.AddComponent<CubeLevel4>();
            cubeComponent.laneIndex = i;

            CubeMovementLevel4 mover = cube.AddComponent<CubeMovementLevel4>();
            mover.speed = cubeSpeed;

            activeCubes.Add(cube);
        }
    }

    /// <summary>
    /// The clip starts 0.4 seconds after the set appears, in scaled time.
    /// </summary>
    IEnumerator PlayQuestionAudioWithDelay(QuestionLevel4 q, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayQuestionAudio(q);
    }

    void PlayQuestionAudio(QuestionLevel4 q)
    {
        // A question without a clip stays silent, and any clip that is still playing keeps going.
        if (audioSource == null || q.audio == null) return;
        audioSource.Stop();
        audioSource.clip = q.audio;
        audioSource.Play();
    }

    /// <summary>
    /// This is public so other UI can call it. It does nothing while the pause UI is up.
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

    /// <summary>
    /// This shows the raw numbers only; any labels around them come from the UI.
    /// </summary>
    void UpdateUI()
    {
        scoreText.text = $"{score}";
        streakText.text = $"{streak}";
    }

    /// <summary>
    /// Tag component that stores which lane a cube belongs to, read when a cube is tapped.
    /// </summary>
    public class CubeLevel4 : MonoBehaviour
    {
        public int laneIndex;
    }

    public class CubeMovementLevel4 : MonoBehaviour
    {
        public float speed;
        public float speedMultiplier = 1f;
        /// <summary>
        /// Translate works in local space by default, so an unrotated cube moves toward -z, where
        /// the rider comes from. It moves at speed times speedMultiplier per second.
        /// </summary>
        void Update() => transform.Translate(Vector3.back * speed * speedMultiplier * Time.deltaTime);
    }
}
