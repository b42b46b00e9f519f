using UnityEngine;

/// <summary>
/// Rides the player's bike forward along +z and steers it between the lanes. The quiz managers
/// read currentLane as the answer when a set of cubes passes.
/// </summary>
public class BikeController : MonoBehaviour
{
    [Header("Lanes")]
    // The same x at which the quiz places each lane's cubes (laneXs * horizontalGap).
    public float[] laneXs = { -3f, 0f, 3f };
    public float laneChangeSpeed = 12f;
    public int currentLane = 1; // 0 = Left, 1 = Centre, 2 = Right

    [Header("Forward Speed")]
    public float baseSpeed = 10f;
    public float boostPerStreak = 0.5f;

    /// <summary>
    /// Units per second along +z.
    /// </summary>
    public float CurrentSpeed { get; private set; }

    void Start()
    {
        UpdateSpeedByStreak(0);
    }

    void Update()
    {
        // Scaled time, so the bike stands still while the game is paused.
        Vector3 pos = transform.position;
        pos.x = Mathf.MoveTowards(pos.x, laneXs[currentLane], laneChangeSpeed * Time.deltaTime);
        pos.z += CurrentSpeed * Time.deltaTime;
        transform.position = pos;
    }

    public void GoToLane(int lane)
    {
        currentLane = lane;
    }

    /// <summary>
    /// One boost for each answer of the streak; streak 0 rides at the base speed.
    /// </summary>
    public void UpdateSpeedByStreak(int streak)
    {
        CurrentSpeed = baseSpeed + boostPerStreak * streak;
    }
}
