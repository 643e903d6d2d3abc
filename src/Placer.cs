/*
 * Builds the starting island in Start by filling a 5×5×5 cube, -2 to 2 on each axis, with block
 * type 11. Its coroutines place timed test blocks: a vine column rising one block every 1.1 s, a
 * vine cube followed by a line of trunk blocks, and vines dropped near the main camera every 3 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Placer : MonoBehaviour
{
    ChunkManager chunkManager;
    void Start()
    {
        chunkManager = FindObjectOfType<ChunkManager>();  // ANOTHER ROUNDABOUT WAY BUT Works

        MakeStartingIsland();
    }

    public void MakeStartingIsland() {
        for(int x = -2; x <= 2; x++) {
            for(int y = -2; y <= 2; y++) {
                for(int z = -2; z <= 2; z++) {
                    // Placed with a null direction, owner and speed, unlike the timed placements
                    // below.
                    this.chunkManager.PlaceBlock(new Vector3Int(x, y, z), 11, null, true, null, null);  // BlockTypes.GRASS
                }
            }
        }
    }
    
    public IEnumerator delayUp() {
        int i = 0;
        while(true)
        {
            yield return new WaitForSeconds(1.1f);
            // Vine i lands at y = i + 5, so the third one is at (0, 7, 0).
            chunkManager.PlaceBlock(new Vector3Int(0, i + 5, 0), ChunkManager.VINES, Vector3Int.up, false, null, 1);


            i+= 1;
        }
    }

    public IEnumerator delay() {
        chunkManager.PlaceBlock(new Vector3Int(4, 4, 4), ChunkManager.VINES, Vector3Int.up, false, null, 1);

        yield return new WaitForSeconds(.1f);

        chunkManager.PlaceBlock(new Vector3Int(4, 4, 4), ChunkManager.VINES, Vector3Int.up, false, null, 1);

        int k = 0;

        yield return new WaitForSeconds(.5f);
        for(int i = 0; i < 3; i++) {
            for(int j = 0; j < 3; j++) {
                for(int l = 0; l < 3; l++) {
                    chunkManager.PlaceBlock(new Vector3Int(i, j, l), ChunkManager.VINES, Vector3Int.up, false, null, 1);
                }
            }
        }
        chunkManager.RemoveBlock(new Vector3Int(1, 0, 0));
        chunkManager.RemoveBlock(new Vector3Int(2, 0, 0));
        chunkManager.PlaceBlock(new Vector3Int(3, 0, 0), 3, Vector3Int.up, false, null, 1);  // BlockTypes.TRUNK
        chunkManager.PlaceBlock(new Vector3Int(3, 1, 0), 3, Vector3Int.up, false, null, 1);  // BlockTypes.TRUNK
        chunkManager.PlaceBlock(new Vector3Int(3, 2, 0), 3, Vector3Int.up, false, null, 1);  // BlockTypes.TRUNK

        while(true) {
            yield return new WaitForSeconds(.6f);
            // The trunk line grows one block along +x every 0.6 s. k = 31 is skipped, which leaves
            // a gap at x = 32 while the line carries on past it.
            if(k != 31)
                chunkManager.PlaceBlock(new Vector3Int(k + 1, 0, 0), 3, Vector3Int.right, false, null, 1);  // BlockTypes.TRUNK
            k += 1;

        }

    }

    public IEnumerator spawnNearPlayer() {
        Transform player = GameObject.Find("Main Camera").transform;

        while(true) {
            yield return new WaitForSeconds(3f);

            // Offsets range from -15 to 14 per axis because the int max is exclusive; the (int)
            // cast truncates toward zero.
            chunkManager.PlaceBlock(new Vector3Int(
                (int) player.position.x + Random.Range(-15, 15), 
                (int) player.position.y + Random.Range(-15, 15), 
                (int) player.position.z + Random.Range(-15, 15)), ChunkManager.VINES, Vector3Int.up, false, null, 1);

        }

    }

    
    void Update()
    {
    }
}
