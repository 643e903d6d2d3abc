using UnityEngine;

/// <summary>
/// Keeps a planet placed far out and facing the camera while its orbit is centred on the camera.
/// </summary>
public class DistantPlanet : MonoBehaviour
{

    private float renderDistance; //render distance for chunks
    public Transform setDist; // starts at the player, then moves towards the planet in order to emulate the edge of the render distance from the player
    public Transform rotator; //this transform rotates around the perimeter of render distance
    public Vector3 rotationSpeed;
    public float size; // distant planet is (size * distance from) in length

    public Transform cameraPos;

    // Start is called before the first frame update
    void Start()
    {
        cameraPos = GameObject.Find("Main Camera").transform;
        ChunkManager chunk = GameObject.FindObjectOfType<ChunkManager>();

        // These values are read once at Start. A later change to activationDistance or chunkSize
        // has no effect here.
        renderDistance = chunk.activationDistance * chunk.chunkSize.x * 1;
        // The distance is squared. An activationDistance of 3 and chunk width 16 give 48, then
        // 2304 units, with scale 2304 * size.
        renderDistance = Mathf.Pow(renderDistance, 2);

        // moves the setDist transform away from the player
        setDist.localPosition = new Vector3(0, 0, renderDistance);

        //scales the distant planet
        setDist.localScale = new Vector3(renderDistance * size, renderDistance * size, renderDistance * size);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        //Locks the distance planet to rotate around the distance perimeter glob, as the players camera moves by (through dif chunks every x steps) 
        rotator.transform.position = cameraPos.transform.position;

        //sets the rotation speed
        rotator.Rotate(rotationSpeed * Time.deltaTime);

        //Rotates the distance planet to look towards the players camera
        setDist.localRotation = Quaternion.LookRotation(rotator.InverseTransformPoint(cameraPos.position) - setDist.localPosition, Vector3.up);
    }
}
