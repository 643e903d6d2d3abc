/*
 * Spreads mold through the voxel world from startPos as a frontier flood. Each frame, every
 * non-air, non-mold neighbour of a frontier voxel gains one moldCount and turns to mold when the
 * count reaches its type's threshold. The frontier is then rebuilt from mold voxels that still
 * touch something moldable. BlockPlaced turns adjacent POINTS voxels to mold at once, scoring and
 * resetting hearts to 3, and puts mold neighbours back on the frontier. Positions in chunks absent
 * from chunkManager.chunks are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mold : MonoBehaviour
{
    public Vector3Int startPos = new Vector3Int(0, -2, 0);
    public HashSet<Vector3Int> frontier = new HashSet<Vector3Int>();
    public AudioClip starMoldSound;

    public Vector3Int[] directions = { Vector3Int.left, Vector3Int.right, Vector3Int.up, Vector3Int.down, Vector3Int.forward, Vector3Int.back };

    public ChunkManager chunkManager;

    /// <summary>
    /// Frontier contacts needed per type; each adjacent frontier voxel adds one per frame. E.g.
    /// VINES touched by one frontier voxel turns after 15 frames, and after 5 if touched by three.
    /// </summary>
    public int moldThreshold(int type) {
        switch(type) {
            case ChunkManager.OLD_AIR:
                return 5;
            case 10:
                return 1400;
            case ChunkManager.VINES:
                return 15;
            case ChunkManager.MOVING_PLATFORM:
                return 500;
            default:
                return 1100;
        }
    }

    public void BlockPlaced(Vector3Int globalPos) {
        // first instance mold

        foreach(Vector3Int dir in directions) {
            Vector3Int neighbor = globalPos + dir;
            // IsWithinBounds only checks that the neighbour's chunk is present, so GetVoxelData's
            // dictionary lookup finds it.
            if(!IsWithinBounds(neighbor)) continue;

            Chunk.VoxelData nData = GetVoxelData(neighbor);

            if(nData.type == ChunkManager.POINTS) {
                nData.isMold = true;
                this.chunkManager.PlaceMoldInQueue(neighbor);
                this.chunkManager.PlaySoundAtPosition(starMoldSound, neighbor);
                this.chunkManager.inventory.increaseScore();
                this.chunkManager.inventory.setHearts(3);
            }

            // Mold next to the new block rejoins the frontier, restarting spread that had stopped
            // for lack of moldable neighbours.
            if (nData.isMold && hasMoldableNeighbors(neighbor)) {
                frontier.Add(neighbor);
            }


        }


    }

    public Chunk.VoxelData GetVoxelData(Vector3Int globalPos){
        Vector3Int chunkCoord = this.chunkManager.GetChunkCoord(globalPos);
        Vector3Int localPos = this.chunkManager.GetLocalPosition(globalPos, chunkCoord);
        return this.chunkManager.chunks[chunkCoord].GetVoxelData(localPos);
    }

    public bool IsWithinBounds(Vector3Int globalPos){
        Vector3Int chunkCoord = this.chunkManager.GetChunkCoord(globalPos);
        return this.chunkManager.chunks.ContainsKey(chunkCoord);
    }

    /// <summary>
    /// True if any neighbour in a present chunk is non-air and not yet mold.
    /// </summary>
    public bool hasMoldableNeighbors(Vector3Int globalPos) {
        foreach (Vector3Int dir in directions) {
            Vector3Int neighbor = globalPos + dir;

            if(!IsWithinBounds(neighbor)) continue;

            Chunk.VoxelData nData = GetVoxelData(neighbor);
            if (nData.type != ChunkManager.AIR && !nData.isMold) {
                return true;
            }
        }
        return false;
    }

    void Awake()
    {
        this.chunkManager = FindObjectOfType<ChunkManager>();  // ANOTHER ROUNDABOUT WAY BUT Works
        StartCoroutine(startMold());
    }

    /// <summary>
    /// Spread begins after a 0.1 s delay. startPos's chunk must be present by then, or the chunks
    /// indexer throws KeyNotFoundException.
    /// </summary>
    public IEnumerator startMold() {
        yield return new WaitForSeconds(.1f);
        this.frontier.Add(this.startPos);
        GetVoxelData(startPos).isMold = true;
    }

    // Update is called once per frame
    void Update()
    {
        HashSet<Vector3Int> newFrontier = new HashSet<Vector3Int>();
        foreach (Vector3Int block in frontier) {
            foreach (Vector3Int offset in directions) {
                Vector3Int neighbor = block + offset;

                if (!IsWithinBounds(neighbor)) {
                    continue;
                }

                Chunk.VoxelData neighborData = GetVoxelData(neighbor);

                if (neighborData.isMold || neighborData.type == ChunkManager.AIR) {
                    continue;
                }

                neighborData.moldCount++;

                int threshold = moldThreshold(neighborData.type);
                
                // Marked at once, so later frontier voxels in this same pass skip it.
                if(neighborData.moldCount >= threshold) {
                    neighborData.isMold = true;
                    this.chunkManager.PlaceMoldInQueue(neighbor);
                }
            }
        }

        // Second pass: mold neighbours, including those turned this frame, join the next frontier,
        // while frontier voxels with nothing left to infect drop out.
        foreach(Vector3Int block in frontier) {
            foreach(Vector3Int offset in directions) {
                Vector3Int neighbor = block + offset;
                if(!IsWithinBounds(neighbor)) continue;

                if(!GetVoxelData(neighbor).isMold) continue;
                
                if(hasMoldableNeighbors(neighbor)) {
                    newFrontier.Add(neighbor);
                }
            }

            if(hasMoldableNeighbors(block)) {
                newFrontier.Add(block);
            }
        }

        // Replaced rather than edited in place, because the frontier is enumerated in the loops
        // above.
        frontier = newFrontier;
    }
}
