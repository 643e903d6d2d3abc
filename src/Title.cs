using UnityEngine;
using UnityEngine.SceneManagement;

public class Title : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
       // Application.Quit does nothing in the editor.
       if(Input.GetKeyDown(KeyCode.Escape)){
            ExitGame();
       }
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
