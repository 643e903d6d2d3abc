using TMPro;
using UnityEngine;

public class EndSetScore : MonoBehaviour
{
    TextMeshProUGUI text;
    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        // Refreshed every frame so the score stays current.
        text.text = GameData.score.ToString();
    }
}
