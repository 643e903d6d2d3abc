using TMPro;
using UnityEngine;

public class TextBlink : MonoBehaviour
{
    TextMeshProUGUI blink;
    // Start is called before the first frame update
    void Start()
    {
        blink = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        Color color = blink.color;
        // Abs of sine makes alpha cycle 0 to 1 to 0 about every 2.1 seconds.
        color.a = Mathf.Abs(Mathf.Sin(Time.time * 1.5f));
        blink.color = color;
    }
}
