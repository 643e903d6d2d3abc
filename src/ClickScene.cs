/*
 * Loads the scene named in sceneName: on any left click while clickAnywhere is set, otherwise only
 * through a FromButton call.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClickScene : MonoBehaviour
{
    [SerializeField] public string sceneName;
    [SerializeField] public bool clickAnywhere; 

    
    void Update()
    {
        if(clickAnywhere && Input.GetMouseButtonDown(0)){
            SceneManager.LoadScene(sceneName);
        }
        
    }

    public void FromButton()
    {
        if(!clickAnywhere){
            SceneManager.LoadScene(sceneName);
        }
    }
}
