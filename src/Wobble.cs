using UnityEngine;

public class Wobble : MonoBehaviour
{
    public float wobbleIntensity = 0.1f; // Max movement in units
    public float wobbleSpeed = 1f;      // Speed of the wobble

    private Vector3 initialPosition;     // Starting position of the text

    void Start()
    {
        // Store the initial position of the text
        initialPosition = transform.localPosition;
    }

    void Update()
    {
        // Use Perlin noise to generate smooth wobble
        float xOffset = (Mathf.PerlinNoise(Time.time * wobbleSpeed, 0) - 0.5f) * 2f * wobbleIntensity;
        float yOffset = (Mathf.PerlinNoise(0, Time.time * wobbleSpeed) - 0.5f) * 2f * wobbleIntensity;

        // Apply wobble
        transform.localPosition = initialPosition + new Vector3(xOffset, yOffset, 0);
    }
}
