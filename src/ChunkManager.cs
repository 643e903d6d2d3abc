using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static UnityEngine.Random;

/// <summary>
/// Voxel store and renderer. Chunk data lives in chunks; chunk GameObjects exist only near the
/// player. Block edits are queued and written once per frame in LateUpdate.
/// </summary>
public class ChunkManager : MonoBehaviour
{
    //Block types
    public const int AIR = 0;
    /// <summary>
    /// A removed block becomes OLD_AIR, not AIR. It still counts as a block, gets quads and uses
    /// the material slots of type 1.
    /// </summary>
    public const int OLD_AIR = 1;
    public const int VINES = 2;
    public const int POINTS = 17;
    public const int FRUIT = 14;
    public const int MUTANT_FRUIT = 15;
    public const int SUPER_MUTANT_FRUIT = 16;
    public const int MOVING_PLATFORM = 9;

    //Chunk Size and load distance
    public Vector3Int chunkSize = new Vector3Int(16, 16, 16);
    /// <summary>
    /// Chunks are loaded in a cube with this many chunks on each side of the player's chunk. A
    /// value of 3 gives 7x7x7 = 343 chunks.
    /// </summary>
    public int activationDistance = 3;

    //Other Scripts
    public Transform player;
    public Control control;
    public Inventory inventory;
    private Mold mold;

    //Loaded Materials
    [SerializeField] public List<Material> blockMaterials; //default_seamless
    [SerializeField] public List<Material> moldMaterials;


    //Prefabs
    public GameObject tempBlockPrefab;
    public AudioClip[] musicNotes;

    //Dictionaries with info about all the blocks and chunks
    public Dictionary<Vector3Int, Chunk> chunks = new Dictionary<Vector3Int, Chunk>();
    /// <summary>
    /// This holds only chunks that currently have GameObjects. Unloading a chunk removes it here
    /// but keeps its data in chunks.
    /// </summary>
    Dictionary<Vector3Int, GameObject> loadedChunks = new Dictionary<Vector3Int, GameObject>();
    
    Vector3Int? oldPlayerChunkCoord;

    //Lists of growing blocks that are fading in (atTempBlocks) and waiting for transmission (queue)
    public Dictionary<Vector3Int, Growing> activeTempBlocks = new Dictionary<Vector3Int, Growing>();

    /// <summary>
    /// Edits wait here until LateUpdate, so every change made in one frame is applied, and its
    /// quads rebuilt, together.
    /// </summary>
    private List<(Vector3Int chunkCoord, Vector3Int localPos, int blockType)> blockPlacementQueue = new List<(Vector3Int, Vector3Int, int)>();
    private List<(Vector3Int chunkCoord, Vector3Int localPos, int blockType)> blockMoldQueue = new List<(Vector3Int, Vector3Int, int)>();
    /// <summary>
    /// Positions already rebuilt during the current queue pass, so each block is rebuilt once even
    /// when several neighbours change.
    /// </summary>
    private HashSet<Vector3Int> alreadyUpdated = new HashSet<Vector3Int>();

    //Functions ot diversify block types
    public static bool isBlockTypeSeeThrough(int type) { return type == AIR || type == OLD_AIR || type == VINES; }
    public static bool isBlockTypeSolid(int type) { return type != AIR && type != OLD_AIR; }
    public static bool canPlaceBlockType(int type) { return type == AIR || type == OLD_AIR; }
    public static bool isBlockGroupSeeThrough(int type) { return type == OLD_AIR; }
    public static bool canPlantSeed(int type) { return type != AIR && type != OLD_AIR && type != VINES && type != POINTS; }
    public static bool makeInsideOutQuads(int type) { return type == AIR || type == OLD_AIR || type == VINES; }
    public static bool canBreakBlock(int type) { return type != AIR && type != OLD_AIR && type != POINTS; }
    public static bool isSolidToPlayer(int type) { return type != AIR && type != OLD_AIR && type != VINES; }

    // Start is called before the first frame update
    void Start()
    {
        inventory = FindObjectOfType<Inventory>();
        control = FindObjectOfType<Control>();
        mold = GetComponent<Mold>();
        // Start the chunk management coroutine
        StartCoroutine(ManageChunks());
    }

    // Gets the block from a global position
    public int GetBlock(Vector3Int globalPos)
    {
        Vector3Int chunkCoord = GetChunkCoord(globalPos);
        Vector3Int localPos = GetLocalPosition(globalPos, chunkCoord);
        // A chunk that was never created reads as AIR.
        if (!chunks.ContainsKey(chunkCoord))
        {
            return AIR;
        }
        else
        {
            // A block that is still growing hides whatever is stored in the chunk, so the cell
            // counts as occupied before its voxel is written.
            if (activeTempBlocks.ContainsKey(globalPos))
            {
                return activeTempBlocks[globalPos].blockType;
            }

            return chunks[chunkCoord].GetVoxel(localPos);
        }
    }

    /// <summary>
    /// Only AIR and OLD_AIR count as free. A growing block also counts as occupied.
    /// </summary>
    public bool SpaceOccupied(Vector3Int globalPos)
    {
        return !canPlaceBlockType(GetBlock(globalPos));
    }

    /// <summary>
    /// Gives a chunk a 30% chance of one POINTS block, placed at a random cell with no non-AIR mold
    /// neighbour.
    /// </summary>
    public void PlacePointBlocks(Vector3Int chunkCoord)
    {
        Vector3Int[] directions = new Vector3Int[]
        {
            Vector3Int.left, Vector3Int.right, Vector3Int.up,
            Vector3Int.down, Vector3Int.forward, Vector3Int.back
        };


        // Chunks whose coordinates sum to 3 or less in absolute value never get points. For
        // example, (1,-1,1) sums to 3 and is skipped.
        if (UnityEngine.Mathf.Abs(chunkCoord.x) + UnityEngine.Mathf.Abs(chunkCoord.y) + UnityEngine.Mathf.Abs(chunkCoord.z) <= 3)
            return;

        int quantity = 0;
        
        float spawnPercent = 0.7f;

        // Random.value below 0.7 means no point block, so one is wanted 30% of the time.
        int want = UnityEngine.Random.value < spawnPercent ? 0 : 1;

        Chunk chunk = chunks[chunkCoord];

        // The loop keeps drawing random cells until it finds one with no non-AIR mold neighbour.
        while (quantity < want)
        {
            Vector3Int localPos = new Vector3Int(UnityEngine.Random.Range(0, chunk.chunkSize.x), UnityEngine.Random.Range(0, chunk.chunkSize.y), UnityEngine.Random.Range(0, chunk.chunkSize.z));
            Vector3Int globalPos = GetGlobalPosition(localPos, chunkCoord);

            int adjCount = 0;
            foreach (Vector3Int dir in directions)
            {
                Vector3Int n = globalPos + dir;
                // Neighbours outside the mold's bounds are ignored and do not block placement.
                if (!mold.IsWithinBounds(n)) continue;
                if (mold.GetVoxelData(n).type != ChunkManager.AIR) { adjCount++; break; }
            }

            if (adjCount == 0)
            {
                // The block is queued. It appears in the chunk at the next LateUpdate.
                PlaceBlock(globalPos, ChunkManager.POINTS, null, true, null, null);
                quantity++;
            }
        }
    }

    public void NewChunk(Vector3Int chunkCoord)
    {
        Chunk newChunk = new Chunk(chunkCoord, chunkSize);
        // The chunk must be stored before PlacePointBlocks runs. PlaceBlock would otherwise see no
        // chunk and call NewChunk again.
        chunks[chunkCoord] = newChunk;
        PlacePointBlocks(chunkCoord);

    }

    public Growing PlaceBlock(Vector3Int globalPos, int blockType, Vector3Int? direction, bool immediate, GrowManager growManager, float? growSpeed)
    {
        // Free means the stored voxel is AIR or OLD_AIR. Growing blocks are checked separately,
        // and only on the animated path.
        Vector3Int chunkCoord = GetChunkCoord(globalPos);
        Vector3Int localPos = GetLocalPosition(globalPos, chunkCoord);

        // Ensure the chunk exists
        if (!chunks.ContainsKey(chunkCoord))
        {
            NewChunk(chunkCoord);
        }

        // Ensure no block already exists at the position
        if (!canPlaceBlockType(chunks[chunkCoord].GetVoxel(localPos)))
        {
            Debug.LogWarning("A block already exists at this position.");
            return null;
        }

        // The immediate path queues the voxel and returns null. Only the animated path returns the
        // Growing.
        if (immediate)
        {
            PlaceBlockInQueue(globalPos, blockType);
        }
        else
        {
            // Only one growing block can exist per cell. A second request is dropped.
            if (activeTempBlocks.ContainsKey(globalPos))
            {
                return null;
            }

            // Create the temporary block parent
            GameObject growingBlock = Instantiate(tempBlockPrefab);
            Growing growing = growingBlock.GetComponent<Growing>();

            // The animated path requires both direction and growSpeed. A null for either throws
            // here or in AnimateBlockPlacement.
            growing.myDirection = direction.Value;
            growing.globalPos = globalPos;
            growing.myGrowManager = growManager;
            growing.blockType = blockType;
            growingBlock.transform.position = globalPos;
            growingBlock.transform.rotation = Quaternion.LookRotation(direction.Value);

            // The position stays registered until doneGrowing or destroyed removes it. GetBlock
            // reports this block type until then.
            activeTempBlocks[globalPos] = growing;
            // Start the wipe animation
            StartCoroutine(AnimateBlockPlacement(globalPos, direction.Value, blockType, growManager, growing, growing.gameObject, growSpeed));
            return growing;
        }

        return null;
    }


    /// <summary>
    /// Advances the wipe from 0 to 1, then queues the real voxel. At growSpeed 2 this takes about
    /// half a second.
    /// </summary>
    private IEnumerator AnimateBlockPlacement(Vector3Int globalPos, Vector3Int direction, int blockT, GrowManager growManager, Growing growing, GameObject growingObject, float? growSpeed)
    {
        float elapsedTime = 0f;

        while (elapsedTime < 1f)
        {
            // If the growing block was removed or destroyed, the animation stops and nothing is
            // placed.
            if (growingObject == null || !activeTempBlocks.ContainsKey(globalPos))
            {
                yield break;
            }
            
            elapsedTime += Time.deltaTime * ((float)growSpeed);
            growing.setWipe(elapsedTime);

            yield return null;
        }
        // The Growing object stays until processPlaceQueue writes this voxel and calls doneGrowing
        // on it.
        PlaceBlockInQueue(globalPos, blockT);
        growing.allowedToDelete = false;

        // Random.Range with ints excludes the upper bound, so this picks from indices 0 to 6.
        // musicNotes needs at least 7 clips.
        PlaySoundAtPosition(musicNotes[Random.Range(0, 7)], globalPos);
    }

    public void PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        GameObject tempAudio = new GameObject("TempAudio") { transform = { position = position } };
        AudioSource source = tempAudio.AddComponent<AudioSource>();
        source.clip = clip;
        // A spatialBlend of 1 makes the clip fully 3D, so it fades with distance from the block.
        source.spatialBlend = 1.0f;
        source.Play();
        Destroy(tempAudio, clip.length);
    }

    public void PlaceBlockInQueue(Vector3Int globalPos, int blockType)
    {
        Vector3Int chunkCoord = GetChunkCoord(globalPos);
        Vector3Int localPos = GetLocalPosition(globalPos, chunkCoord);

        blockPlacementQueue.Add((chunkCoord, localPos, blockType));
    }

    public void PlaceMoldInQueue(Vector3Int globalPos)
    {
        Vector3Int chunkCoord = GetChunkCoord(globalPos);
        Vector3Int localPos = GetLocalPosition(globalPos, chunkCoord);

        // Mold placements always store MOVING_PLATFORM. They are applied after normal placements
        // in the same frame.
        blockMoldQueue.Add((chunkCoord, localPos, MOVING_PLATFORM));
    }

    /// <summary>
    /// A growing block at pos+dir whose direction is dir grew out of pos. It is destroyed when pos
    /// is cleared or turned to mold.
    /// </summary>
    public void destroyGrowingFrom(Vector3Int pos)
    {
        foreach (Vector3Int dir in new Vector3Int[] { Vector3Int.left, Vector3Int.right, Vector3Int.up, Vector3Int.down, Vector3Int.forward, Vector3Int.back })
        {
            if (activeTempBlocks.ContainsKey(dir + pos) && activeTempBlocks[dir + pos].myDirection == dir)
            {
                activeTempBlocks[dir + pos].destroyed();
            }
        }
    }

    /// <summary>
    /// Every queued chunk must already exist, because chunks[chunkCoord] is indexed directly.
    /// PlaceBlockInQueue does not create chunks.
    /// </summary>
    void processPlaceQueue(List<(Vector3Int, Vector3Int, int)> queue)
    {
        // This is cleared per queue, so a block touched by both queues in one frame is rebuilt
        // once per queue.
        alreadyUpdated.Clear(); 
        print("queue " + queue.Count);

        foreach (var (chunkCoord, localPos, blockType) in queue)
        {
            if(blockType == ChunkManager.OLD_AIR)
            {
                // The voxel is read before it is overwritten. Removing any fruit type gives the
                // player a fruit.
                int oldVox = chunks[chunkCoord].GetVoxel(localPos);
                if(oldVox == FRUIT || oldVox == MUTANT_FRUIT || oldVox == SUPER_MUTANT_FRUIT)
                {
                    inventory.GotFruit();
                }
            }
            PlaceBlockInChunk(chunkCoord, localPos, blockType);
        }
        // Quads are rebuilt only after every voxel in the queue is written. Face culling then sees
        // all of this frame's changes, not half of them.
        for (int i = 0; i < queue.Count; i++)
        {
            var (chunkCoord, localPos, blockType) = queue[i];

            // Update Chunk Quads
            UpdateBlockQuads(chunkCoord, localPos);
            UpdateNeighboringQuads(chunkCoord, localPos);
            Vector3Int targetglobalPos = GetGlobalPosition(localPos, chunkCoord);
            // The real voxel now exists, so the temporary block is retired. It leaves
            // activeTempBlocks and GetBlock falls back to the chunk.
            if (activeTempBlocks.ContainsKey(targetglobalPos))
            {
                activeTempBlocks[targetglobalPos].doneGrowing();
            }

            // A cleared or moldy cell can no longer feed growth. Its initial grow manager and any
            // branches growing out of it are removed.
            if (blockType == ChunkManager.OLD_AIR ||
                   (mold.IsWithinBounds(targetglobalPos) && mold.GetVoxelData(targetglobalPos).isMold))
            {
                if (control.growManagers.ContainsKey(targetglobalPos))
                {
                    control.growManagers[targetglobalPos].DestroyInitial();
                }
                destroyGrowingFrom(targetglobalPos);
            }

            mold.BlockPlaced(targetglobalPos);
        }

        // The caller's list is cleared in place. This is the field itself, so later adds start a
        // new batch.
        queue.Clear();
    }

    /// <summary>
    /// Normal edits run first. A mold edit to the same cell in the same frame is written last and
    /// stays.
    /// </summary>
    void LateUpdate()
    {

        // Process normal block placements
        processPlaceQueue(blockPlacementQueue);
        // Process mold block placements
        processPlaceQueue(blockMoldQueue);
    }

    // Update the GameObjects of Object if it affects those already existing
    private void PlaceBlockInChunk(Vector3Int chunkCoord, Vector3Int localPos, int blockType)
    {
        chunks[chunkCoord].SetVoxel(localPos, blockType);
    }

    private IEnumerator ResumeAnimation(Coroutine animation, Vector3Int chunkCoord)
    {
        yield return null;  // Wait for a frame
    }
    
    // Public function to remove a block
    public void RemoveBlock(Vector3Int globalPos)
    {
        Vector3Int chunkCoord = GetChunkCoord(globalPos);
        Vector3Int localPos = GetLocalPosition(globalPos, chunkCoord);

        // A growing block here is cancelled first. Its animation coroutine sees the missing entry
        // and stops without placing.
        if (activeTempBlocks.TryGetValue(globalPos, out Growing tempBlock))
        {
            Destroy(tempBlock.gameObject);
            activeTempBlocks.Remove(globalPos);
        }

        // Ensure the chunk exists and the block isn't already air
        if (!chunks.ContainsKey(chunkCoord) || chunks[chunkCoord].GetVoxel(localPos) == ChunkManager.AIR)
        {
            return;
        }
        // Removal writes OLD_AIR through the normal queue. Fruit pickup and growth cleanup
        // therefore happen in processPlaceQueue.
        blockPlacementQueue.Add((chunkCoord, localPos, ChunkManager.OLD_AIR));
    }
    
    // Function to instantiate a chunk
    private void InstantiateChunk(Chunk chunk)
    {
        // Only non-AIR cells get GameObjects, so OLD_AIR cells are built too.
        Vector3Int chunkCoord = chunk.chunkCoord;
        // Create a parent GameObject for the chunk
        GameObject chunkObject = new GameObject($"Chunk_{chunkCoord.x}_{chunkCoord.y}_{chunkCoord.z}");
        // Vector3Int * Vector3Int multiplies per component. Chunk (1,0,-2) with size 16 sits at
        // (16,0,-32).
        chunkObject.transform.position = chunkCoord * chunkSize;
        // This is registered before the quads are built, because CreateQuadsForBlock parents each
        // block under loadedChunks[chunkCoord].
        loadedChunks[chunkCoord] = chunkObject;

        // Create quads for all blocks
        for (int x = 0; x < chunkSize.x; x++)
        {
            for (int y = 0; y < chunkSize.y; y++)
            {
                for (int z = 0; z < chunkSize.z; z++)
                {
                    Vector3Int localPos = new Vector3Int(x, y, z);
                    int blockType = chunk.GetVoxel(localPos);
                    if (blockType != ChunkManager.AIR)
                    {
                        CreateQuadsForBlock(chunkCoord, localPos, blockType);
                    }
                }
            }
        }
        chunk.isLoaded = true;
    }
    
    // Function to create quads for each exposed face
    private void CreateQuadsForBlock(Vector3Int chunkCoord, Vector3Int localPos, int blockType)
    {
        Chunk.VoxelData data = chunks[chunkCoord].GetVoxelData(localPos);
        // The mold flag is ignored on AIR cells.
        bool isMold = data.isMold && data.type != ChunkManager.AIR;

        Vector3 blockWorldPos = chunkCoord * chunkSize + localPos;

        // Create a GameObject to visually and physically represent the solid block
        GameObject blockObject = new GameObject($"Block_{localPos}");
        // The Block_{localPos} name set above is how UpdateBlockQuads finds and replaces this
        // object. Both formats must match.
        blockObject.transform.position = blockWorldPos; // Center of the block
        blockObject.transform.SetParent(loadedChunks[chunkCoord].transform);

        // Set when any outward face is exposed. A fully enclosed block gets no breaking collider.
        bool createCollider = false;

        // Create visual quads as before for each exposed face
        if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.left, blockType, false, isMold))
        {
            // Face indices 0 to 5 are left, right, up, down, forward, back. They select material
            // slots and must stay in this order.
            CreateQuad(blockObject, Vector3.left, blockType, 0, false, isMold);
            createCollider = true;
        }
        if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.right, blockType, false, isMold))
        {
            CreateQuad(blockObject, Vector3.right, blockType, 1, false, isMold);
            createCollider = true;
        }
        if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.up, blockType, false, isMold))
        {
            CreateQuad(blockObject, Vector3.up, blockType, 2, false, isMold);
            createCollider = true;
        }
        if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.down, blockType, false, isMold))
        {
            CreateQuad(blockObject, Vector3.down, blockType, 3, false, isMold);
            createCollider = true;

        }
        if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.forward, blockType, false, isMold))
        {
            CreateQuad(blockObject, Vector3.forward, blockType, 4, false, isMold);
            createCollider = true;
        }
        if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.back, blockType, false, isMold))
        {
            CreateQuad(blockObject, Vector3.back, blockType, 5, false, isMold);
            createCollider = true;
        }

        //Inner walls
        if (!isMold && makeInsideOutQuads(blockType))
        {
            // See-through types also get inward-facing quads, so their faces show from inside the
            // cell. Mold cells never get them.
            if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.left, blockType, true, isMold))
            {
                CreateQuad(blockObject, Vector3.left, blockType, 0, true, isMold);
            }
            if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.right, blockType, true, isMold))
            {
                CreateQuad(blockObject, Vector3.right, blockType, 1, true, isMold);
            }
            if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.up, blockType, true, isMold))
            {
                CreateQuad(blockObject, Vector3.up, blockType, 2, true, isMold);
            }
            if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.down, blockType, true, isMold))
            {
                CreateQuad(blockObject, Vector3.down, blockType, 3, true, isMold);
            }
            if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.forward, blockType, true, isMold))
            {
                CreateQuad(blockObject, Vector3.forward, blockType, 4, true, isMold);
            }
            if (!HasNeighborForVisual(chunkCoord, localPos, Vector3Int.back, blockType, true, isMold))
            {
                CreateQuad(blockObject, Vector3.back, blockType, 5, true, isMold);
            }
        }

        // Add a collider to the block if at least one face was created


        if (createCollider && canBreakBlock(blockType))
        {
            // Add a BoxCollider to represent the cube
            blockObject.AddComponent<BoxCollider>();
            // Only blocks that can be broken and have an exposed face can be hit on the
            // destroyBlock layer.
            blockObject.layer = control.destroyBlock;  // Set to whichever layer you want for block destruction
        }


        //Create box for player 
        if(isSolidToPlayer(blockType))
        {
            // This collider is added to every player-solid block, even when no face is exposed.
            GameObject plCollider = new GameObject("Player Collider");
            plCollider.transform.SetParent(blockObject.transform);
            plCollider.transform.localPosition = Vector3.zero;
            // Add a BoxCollider to represent the cube
            plCollider.AddComponent<BoxCollider>();
            plCollider.layer = control.playerSolid;  // Set to whichever layer you want for block destruction

            // A new solid block may appear inside the player. Outside free mode, the player is
            // lifted out of it.
            if (!control.player.freeMode)
            {
                PushPlayerUpIfOverlapping();
            }
            if (isMold)
            {
                plCollider.tag = "mold";
            }
            else
            {
                // The mold tag wins over these type-based tags. Other types get no tag.
                switch (blockType)
                {
                    case 10:
                        plCollider.tag = "mud";
                        break;
                    case 4:
                        plCollider.tag = "cloud";
                        break;
                    case 12:
                        plCollider.tag = "spikes";
                        break;
                    default:

                        break;
                }
            }
        }
    }


    /// <summary>
    /// Raises the player in 0.05 steps while its capsule overlaps the playerSolid layer. At most
    /// 100 steps gives at most 5 units.
    /// </summary>
    private void PushPlayerUpIfOverlapping()
    {
        CharacterController cc = control.playerController;
        if (cc == null) return;

        // Player cápsula (en espacio mundial)
        Transform t = cc.transform;
        float radius = cc.radius;
        float height = cc.height;  // altura TOTAL de la cápsula.

        Vector3 worldCenter = t.TransformPoint(cc.center);
        // Extremos de la cápsula (centros de sus casquetes esféricos)
        Vector3 p0 = worldCenter - Vector3.up * (height * 0.5f - radius);
        // The capsule ends are the centres of its spheres, half the height minus the radius from
        // the middle. Height 2 and radius 0.5 put them 0.5 above and below the centre.
        Vector3 p1 = worldCenter + Vector3.up * (height * 0.5f - radius);

        // Máscara de capas por las que te importa que el jugador choque
        int mask = 1 << control.playerSolid;

        // Desplazamiento vertical hacia ARRIBA (eje del mundo, no el del jugador)
        const float step = 0.05f;   // paso en metros
        const float maxSteps = 100;   // tope de seguridad

        for (int i = 0; i < maxSteps; i++)
        {
            // ¿Hay algo dentro de la cápsula ahora mismo?
            if (!Physics.CheckCapsule(p0, p1, radius, mask, QueryTriggerInteraction.Ignore))
                break; // ya no hay overlap: terminamos

            // Evitamos que el propio CharacterController se colisione con el agujero
            cc.enabled = false;
            // The controller is disabled around the move so the transform change is applied
            // directly, rather than being overridden by the controller.
            t.position += Vector3.up * step;  // movemos en WORLD.up
            cc.enabled = true;

            // Recalcular la cápsula tras mover al jugador
            Vector3 newWorldCenter = t.TransformPoint(cc.center);
            p0 = newWorldCenter - Vector3.up * (height * 0.5f - radius);
            p1 = newWorldCenter + Vector3.up * (height * 0.5f - radius);
        }
    }

    // Function to create a quad on the specified face
    private void CreateQuad(GameObject parent, Vector3 direction, int blockType, int face, bool insideOut, bool mold = false)
    {
        //0 - left / 1 - right / 2 - up / 3 - down / 4 - forward / 5 - back
        GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        quad.transform.SetParent(parent.transform);
        // Half a unit from the block centre puts the quad on the face of a 1-unit cube.
        quad.transform.localPosition = direction * 0.5f;  // Offset from the block center

        // Apply the texture
        quad.GetComponent<MeshRenderer>().material = blockMaterials[(blockType - 1) * 6 + face];
        // blockMaterials is still indexed first, at (blockType-1)*6+face. Type 2 face 3 uses slot
        // 9, so the list must cover every type even for mold.
        if (mold)
        {
            quad.GetComponent<MeshRenderer>().material = moldMaterials[face];
        }

        //remove collider if inner or plantable
        if ((insideOut || !canPlantSeed(blockType)) || mold)
        {
            // Only outward faces of plantable, non-mold blocks keep a collider for seed placement.
            Destroy(quad.GetComponent<Collider>());
        }

        // A Unity quad shows its front along -Z. LookRotation(direction) turns it to face into the
        // cell.
        if (insideOut)
        {
            quad.transform.localRotation = Quaternion.LookRotation(direction);
        }
        else
        {
            // LookRotation(-direction) turns the quad's front outward. The face index can be read
            // back from the "Face" name.
            quad.transform.localRotation = Quaternion.LookRotation(-direction);
            quad.name = "Face" + face;
            quad.layer = control.blockFace;
        }
    }

    // Update the GameObjects of blocks that affects those already existing
    private void UpdateBlockQuads(Vector3Int chunkCoord, Vector3Int localPos)
    {
        Vector3Int globalPos = GetGlobalPosition(localPos, chunkCoord);
        // Cells that stayed AIR are never marked, so they are checked again if asked.
        if (!alreadyUpdated.Contains(globalPos))
        {
            
            if (!chunks.ContainsKey(chunkCoord) || !loadedChunks.ContainsKey(chunkCoord))
            {
                Debug.LogWarning($"Chunk {chunkCoord} not loaded or does not exist.");
                return;
            }

            // Find and destroy the existing block GameObject
            Transform blockTransform = loadedChunks[chunkCoord].transform.Find($"Block_{localPos}");
            // Destroy is deferred to the end of the frame. The old object and the new one briefly
            // exist together.
            if (blockTransform != null)
            {
                Destroy(blockTransform.gameObject);
            }

            // Only recreate the block's quads if the block type is not AIR (i.e., it was placed)
            if (chunks[chunkCoord].GetVoxel(localPos) != ChunkManager.AIR)
            {
                // Only AIR cells are left without a GameObject.
                CreateQuadsForBlock(chunkCoord, localPos, chunks[chunkCoord].GetVoxel(localPos));
                alreadyUpdated.Add(globalPos);
            }   
        }
    }

    private void UpdateNeighboringQuads(Vector3Int chunkCoord, Vector3Int localPos)
    {
        foreach (var direction in new Vector3Int[] { Vector3Int.left, Vector3Int.right, Vector3Int.up, Vector3Int.down, Vector3Int.forward, Vector3Int.back})
        {
            // A step past the chunk edge moves to the next chunk. Local x 15 plus right gives 16,
            // which becomes x 0 in chunk x+1.
            Vector3Int neighborPos = localPos + direction;
            Vector3Int neighborChunk = chunkCoord;

            // If the neighbor position is outside the current chunk, adjust the chunk coordinates
            if (!chunks[chunkCoord].IsWithinBounds(neighborPos))
            {
                neighborChunk += direction;
                neighborPos = GetLocalPosition(GetGlobalPosition(neighborPos, chunkCoord), neighborChunk);
            }

            // Only update neighbors if the neighboring chunk exists and is loaded
            if (chunks.ContainsKey(neighborChunk) && loadedChunks.ContainsKey(neighborChunk) && chunks[neighborChunk].GetVoxel(neighborPos) != ChunkManager.AIR)
            {
                // Update the quads for the neighboring block
                UpdateBlockQuads(neighborChunk, neighborPos);
            }
        }
    }


    /// <summary>
    /// Returns true when the face toward direction is hidden. A missing neighbour chunk returns
    /// false, so edge faces are drawn.
    /// </summary>
    private bool HasNeighborForVisual(Vector3Int chunkCoord, Vector3Int localPos, Vector3Int direction, int thisBlockType, bool onlyBlockGroup, bool mold)
    {
        Vector3Int neighborPos = localPos + direction;
        Vector3Int neighborChunk = chunkCoord;

        // Adjust position and chunk if the neighbor is outside the current chunk
        if (!chunks[neighborChunk].IsWithinBounds(neighborPos))
        {
            // The chunk coordinate moves by one in direction, which is enough for a one-cell step.
            neighborChunk += direction;
            neighborPos = GetLocalPosition(GetGlobalPosition(neighborPos, chunkCoord), neighborChunk);
        }

        // Check if the neighboring chunk exists and if the block is air or solid
        if (chunks.ContainsKey(neighborChunk))
        {
            // Non-mold OLD_AIR forms groups. Neighbouring cells of the group merge, and mold cells
            // do not hide its faces.
            if(isBlockGroupSeeThrough(thisBlockType) && !mold)
            {
                if (onlyBlockGroup)
                {
                    // Inward quads are hidden only between two non-mold OLD_AIR cells, so a group
                    // reads as one open volume.
                    return thisBlockType == chunks[neighborChunk].GetVoxel(neighborPos) && !chunks[neighborChunk].GetVoxelData(neighborPos).isMold;
                }
                else
                {
                    // Outward faces are hidden by a non-mold OLD_AIR neighbour or by any non-mold
                    // opaque block.
                    return thisBlockType == chunks[neighborChunk].GetVoxel(neighborPos) && !chunks[neighborChunk].GetVoxelData(neighborPos).isMold || (!isBlockTypeSeeThrough(chunks[neighborChunk].GetVoxel(neighborPos)) && !chunks[neighborChunk].GetVoxelData(neighborPos).isMold);
                }
            }
            else
            {
                // All other blocks lose a face to any opaque neighbour or to any mold cell, even a
                // see-through one.
                return !isBlockTypeSeeThrough(chunks[neighborChunk].GetVoxel(neighborPos)) || chunks[neighborChunk].GetVoxelData(neighborPos).isMold;
            }
        }

        return false;  // No block or air at that position
    }

    // Coroutine to manage loading and unloading chunks
    private IEnumerator ManageChunks()
    {
        while (true)
        {
            // The player position is rounded to the nearest cell before it is mapped to a chunk.
            Vector3Int playerChunkCoord = GetChunkCoord(Vector3Int.RoundToInt(player.position));

            // Load nearby chunks (those within the activation distance)
            int loadedBlockCount = 0;

            for (int x = -activationDistance; x <= activationDistance; x++)
            {
                for (int y = -activationDistance; y <= activationDistance; y++)
                {
                    for (int z = -activationDistance; z <= activationDistance; z++)
                    {
                        Vector3Int chunkCoord = playerChunkCoord + new Vector3Int(x, y, z);
                        // If the chunk doesn't exist, create and generate it
                        if (!chunks.ContainsKey(chunkCoord))
                        {
                            // Chunk data is created for every cell of the cube even if it is never
                            // edited. Its point block may be placed here.
                            NewChunk(chunkCoord);
                        }

                        // Instantiate the chunk if it's not already loaded
                        if (chunks.ContainsKey(chunkCoord) && !loadedChunks.ContainsKey(chunkCoord))
                        {
                            InstantiateChunk(chunks[chunkCoord]);
                            loadedBlockCount += chunks[chunkCoord].blockCount;

                            // Yield after loading a certain number of blocks
                            if (loadedBlockCount >= 4096)
                            {
                                loadedBlockCount = 0;
                                yield return null;  // Pause and resume next frame
                            }
                        }
                    }
                }
            }

            // Unload chunks that are too far away
            List<Vector3Int> chunksToUnload = new List<Vector3Int>();

            // Chunks are collected first and removed afterwards, because removing from
            // loadedChunks while enumerating its keys would throw.
            foreach (var chunkCoord in loadedChunks.Keys)
            {
                // Distance is per axis, so the unload region is the same cube that is loaded.
                Vector3Int distance = chunkCoord - playerChunkCoord;

                // Check if the chunk is out of the activation range
                if (Mathf.Abs(distance.x) > activationDistance || Mathf.Abs(distance.y) > activationDistance || Mathf.Abs(distance.z) > activationDistance)
                {
                    chunksToUnload.Add(chunkCoord);
                }
            }

            loadedBlockCount = 0;

            // Destroy the chunks that are too far
            foreach (var chunkCoord in chunksToUnload)
            {
                // Destroy the chunk GameObject
                Destroy(loadedChunks[chunkCoord]);
                // Only the GameObject goes. Voxel data stays in chunks, so edits survive
                // reloading.
                loadedChunks.Remove(chunkCoord);

                // Update loaded block count
                loadedBlockCount += chunks[chunkCoord].blockCount;

                // Yield after unloading a certain number of chunks
                if (loadedBlockCount >= 4096)
                {
                    loadedBlockCount = 0;
                    yield return null;  // Pause and resume next frame
                }
            }

            yield return null;  // Wait for the next frame before managing chunks again
        }
    }

    // Convert global position to chunk coordinates
    public Vector3Int GetChunkCoord(Vector3Int globalPos)
    {
        // Dividing as float and flooring rounds toward negative infinity. Global x -1 maps to
        // chunk -1, and 17 maps to chunk 1.
        return new Vector3Int(
            Mathf.FloorToInt((float)globalPos.x / chunkSize.x),
            Mathf.FloorToInt((float)globalPos.y / chunkSize.y),
            Mathf.FloorToInt((float)globalPos.z / chunkSize.z)
        );
    }

    // Convert global position to local position within the chunk
    public Vector3Int GetLocalPosition(Vector3Int globalPos, Vector3Int chunkCoord)
    {
        // Chunk -1 with size 16 starts at -16, so global -1 becomes local 15.
        return globalPos - chunkCoord * chunkSize;
    }
    public Vector3Int GetGlobalPosition(Vector3Int localPos, Vector3Int chunkCoord)
    {
        return chunkCoord * chunkSize + localPos;
    }
}
