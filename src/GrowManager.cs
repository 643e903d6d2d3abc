/*
 * Grows one seed's structure outward from a starting voxel. Init takes the seed, doubles its
 * growth on fertile soil and puts glyph quads on the clicked block; Update then calls startGrowing
 * each frame until the first ring of bifurcations children exists. Each placed block reports back
 * through BlockDoneGrowing, which may start another GrowManager from auto_spawn and grows more
 * children from that block while budget remains. Directions come from the priority list first,
 * then from a weighted random pick among unoccupied neighbours, and fruit may go into leftover
 * open faces. DeleteGrowing, DestroyedGrowing and DoneGrowing trim the child lists and remove this
 * manager from control.growManagers and destroy it once nothing is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class GrowManager : MonoBehaviour
{
    /// <summary>
    /// Block type id compared against the voxel at the seed's own position in Init.
    /// </summary>
    public const int FERTILE_SOIL = 7;

    Control control;
    ChunkManager chunkManager;
    SeedStruct mySeedStruct;
    /// <summary>
    /// Set by Init, and cleared once initial_list holds bifurcations children or by DestroyInitial;
    /// while it is true, Update retries initial growth every frame.
    /// </summary>
    bool initialGrowing = false;

    Vector3Int myGlobalPos;

    public List<Growing> initial_list;
    public List<Growing> ongoing_list;

    /// <summary>
    /// Number of growth blocks placed by startGrowing, across initial and ongoing growth. Fruit is
    /// not counted; the total is checked against grow_amount.
    /// </summary>
    int amount_grown = 0;
    /// <summary>
    /// Counts BlockDoneGrowing calls and serves as the key into auto_spawn, so the Nth finished
    /// block can start a new seed.
    /// </summary>
    int blocks_completed = 0;

    /// <summary>
    /// Cursor into the seed's sequence list. It wraps to 0 and is shared by all growth from this
    /// manager.
    /// </summary>
    int sequenceIndex = 0;

    /// <summary>
    /// Face that was clicked, kept so growth can try that direction first.
    /// </summary>
    int? startingFace = null;

    // face is the orientation of the block in ConstructionBlock.cs ('neg_x' = 0, 'pos_x' = 1...)
    public void Init(Vector3Int globalPos, int? face, Transform block, SeedStruct seed)
    {
        control = FindObjectOfType<Control>();
        chunkManager = FindObjectOfType<ChunkManager>();  // fine for now, inefficient later
        myGlobalPos = globalPos;
        initialGrowing = true;
        amount_grown = 0;
        initial_list = new List<Growing>();
        ongoing_list = new List<Growing>();

        mySeedStruct = SeedStruct.Copy(seed);

        // On fertile soil, growth speed doubles. grow_amount doubles too unless it is
        // int.MaxValue, where doubling would overflow, or the seed is the tree trunk; e.g. 10
        // becomes 20.
        if (chunkManager.GetBlock(globalPos) == FERTILE_SOIL)
        {
            if (mySeedStruct.grow_amount != int.MaxValue && mySeedStruct.seed_id != "tree trunk")
            {
                mySeedStruct.grow_amount *= 2;
            }
            mySeedStruct.grow_speed *= 2;
        }

        // place glyphs
        if (block != null)
        {
            List<GameObject> glyphs = new List<GameObject>();

            // One quad is placed per face, half a unit from the block centre. List order is -x,
            // +x, +y, -y, +z, -z, so glyphs[face] is the quad on the clicked face.
            glyphs.Add(createGlyph(new Vector3(block.position.x - .5f, block.transform.position.y, block.transform.position.z), new Vector3(0, 90, 0), block));
            
            glyphs.Add(createGlyph(new Vector3(block.position.x + .5f, block.transform.position.y, block.transform.position.z), new Vector3(0, -90, 0), block));

            glyphs.Add(createGlyph(new Vector3(block.position.x, block.transform.position.y + .5f, block.transform.position.z), new Vector3(90, 0, 0), block));

            glyphs.Add(createGlyph(new Vector3(block.position.x, block.transform.position.y - .5f, block.transform.position.z), new Vector3(-90, 0, 0), block));

            glyphs.Add(createGlyph(new Vector3(block.position.x, block.transform.position.y, block.transform.position.z + .5f), new Vector3(0, -180, 0), block));

            glyphs.Add(createGlyph(new Vector3(block.position.x, block.transform.position.y, block.transform.position.z - .5f), new Vector3(0, 0, 0), block));
                    

            // createGlyph scales every quad to 0.5, so only the clicked face's glyph is shown at
            // full size. face must be 0 to 5 or the index throws.
            if (face != null) {
                glyphs[(int) face].transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        startingFace = face;
    }

    void Start()
    {
    }

    void Update()
    {
        // startGrowing may place fewer blocks than asked when neighbours are full, so the
        // shortfall is requested again each frame until bifurcations children exist.
        if(initialGrowing){
            initial_list.AddRange(startGrowing(mySeedStruct.bifurcations - initial_list.Count, myGlobalPos, startingFace));
            initialGrowing = initial_list.Count < mySeedStruct.bifurcations;
        }
    }

    public void BlockDoneGrowing(Vector3Int globalPos) {
        blocks_completed++;

        // auto_spawn maps a completion count to a seed. For example, key 5 starts a new manager at
        // the fifth finished block's position, registered in control.growManagers under that
        // position.
        if(mySeedStruct.auto_spawn.ContainsKey(blocks_completed)) {
            GrowManager new_gm = new GameObject().AddComponent<GrowManager>();
            control.growManagers[globalPos] = new_gm;
            new_gm.Init(globalPos, null, null, mySeedStruct.auto_spawn[blocks_completed]);
        }

        // Each finished block branches again while budget remains. keep_initial_priority decides
        // whether the starting face is still tried first.
        if (mySeedStruct.grow_amount - amount_grown > 0) {
             ongoing_list.AddRange(startGrowing(mySeedStruct.bifurcations, globalPos, 
                                    mySeedStruct.keep_initial_priority ? startingFace : null));
        }
    }

    /// <summary>
    /// Places children around coord and returns them, then rolls fruit. The loop is bounded by open
    /// faces, bifur and the remaining budget; e.g. with 3 open faces, bifur 2 and 10 left in the
    /// budget, it places 2 blocks.
    /// </summary>
    List<Growing> startGrowing(int bifur, Vector3Int coord, int? addedPriority) {
        List<Growing> children = new List<Growing>();
        int i = 0;

        int roomLeft = this.roomLeft(coord, null, true);
        print("room left: " + roomLeft);
        while(i < Mathf.Min(roomLeft, bifur, mySeedStruct.grow_amount - amount_grown))
        {
            // The open priority direction is used when there is one; otherwise the weighted random
            // pick is used, and its Value is read directly.
            Vector3Int? priorityDir = this.getOpenPriority(coord, addedPriority);
            print("prior " + priorityDir);
            Vector3Int? randomDir = this.getOpenRandomDir(coord);
            Vector3Int dir = priorityDir ?? randomDir.Value;

            int blockType;
            // With an empty sequence, the type starts as -1. Otherwise the sequence is walked in
            // order and wraps, carrying on across calls.
            if (mySeedStruct.sequence.Count == 0) {
                blockType = -1;
            } else {
                blockType = mySeedStruct.sequence[sequenceIndex];
                sequenceIndex += 1;
                if (sequenceIndex >= mySeedStruct.sequence.Count) {
                    sequenceIndex = 0;
                }
            }

            // A weighted pick from block_types other than -1 overrides the sequence value.
            int randomBlockType = SeedStruct.GetRandomIndex(mySeedStruct.block_types, false);
            if(randomBlockType != -1) 
            {
                blockType = randomBlockType;
            }

            // Each block gets its own speed in grow_speed ± grow_speed_variation; e.g. 2 ± 0.5
            // gives 1.5 to 2.5.
            float grow_speed = mySeedStruct.grow_speed + Random.Range(-mySeedStruct.grow_speed_variation, mySeedStruct.grow_speed_variation);


            // This manager is passed in so the block can call BlockDoneGrowing later; the returned
            // Growing is tracked as a child.
            children.Add(chunkManager.PlaceBlock(coord + dir, blockType, dir, false, this, grow_speed));  
            i += 1;
            amount_grown += 1;
            print("created " + blockType);
        }

        // determine fruit

        roomLeft = this.roomLeft(coord, null, false);
        // Fruit rolls once per open face, counting only faces with positive dir_to_grow weight and
        // ignoring priority. Each roll succeeds with chance fruit_amount and takes a random face
        // that is open at that moment.
        for(i = 0; i < roomLeft; i++) {
            if(Random.value <= mySeedStruct.fruit_amount) {
                Vector3Int? open = getOpenRandomDir(coord);
                int fruit;

                // Fruit tier split: 60% plain, 30% mutant, 10% super mutant.
                float rand = Random.value;
                if(rand <= .6f) {
                    fruit = ChunkManager.FRUIT;
                } else if (rand <= .9f) {
                    fruit = ChunkManager.MUTANT_FRUIT;
                } else {
                    fruit = ChunkManager.SUPER_MUTANT_FRUIT;
                }

                float grow_speed = mySeedStruct.grow_speed + Random.Range(-mySeedStruct.grow_speed_variation, mySeedStruct.grow_speed_variation);
                // Fruit is placed with no owning manager, unlike growth blocks.
                chunkManager.PlaceBlock(coord + open.Value, fruit, open, false, null, grow_speed);

            }
        }

        return children;
    }

    // returns with offset
    Vector3Int? getOpenRandomDir(Vector3Int coord) {
        // Weights are cloned so that zeroing occupied faces leaves the seed's dir_to_grow
        // unchanged. Index order 0 to 5 follows intToDirection.
        float[] tempWeights = (float[]) mySeedStruct.dir_to_grow.Clone();
        for(int x = 0; x < 6; x++) {
            Vector3Int offset = (Vector3Int) SeedStruct.intToDirection(x);
            if(chunkManager.SpaceOccupied(coord + offset)) {
                tempWeights[x] = 0f;
            }
        }

        return SeedStruct.intToDirection(SeedStruct.GetRandomIndex(tempWeights, true));
    }

    Vector3Int? getOpenPriority(Vector3Int coord, int? addedPriority) {
        // Copy of dir_priority with addedPriority moved or inserted at the front; e.g. [2,4] with
        // 1 becomes [1,2,4], and with 4 becomes [4,2].
        List<int> tempPriority = new List<int>(mySeedStruct.dir_priority);
        if(addedPriority != null) {
            tempPriority.Remove((int) addedPriority);
            tempPriority.Insert(0, (int) addedPriority);
        }

        for(int x = 0; x < tempPriority.Count; x++) {
            // An entry qualifies if it has positive weight or is listed in dir_priority. The first
            // unoccupied one in list order is returned as an offset, or null if all are blocked.
            if(mySeedStruct.dir_to_grow[tempPriority[x]] > 0 || mySeedStruct.dir_priority.Contains(tempPriority[x])) {
                Vector3Int offset = (Vector3Int) SeedStruct.intToDirection(tempPriority[x]);
                if(!chunkManager.SpaceOccupied(coord + offset))
                {
                    return offset;
                }
            }   
        }  
        return null;
    }

    /// <summary>
    /// Counts open neighbour faces that growth may use: those with positive dir_to_grow weight,
    /// plus priority faces when usePriority is set. E.g. with weight only on +y and priority [1],
    /// open +y and +x give 2 with usePriority and 1 without.
    /// </summary>
    int roomLeft(Vector3Int coord, int? addedPriority, bool usePriority) {
        int count = 0;
        for(int i = 0; i < 6; i++) {
            bool open = !chunkManager.SpaceOccupied(coord + (Vector3Int) SeedStruct.intToDirection(i));
            bool meetsPriority = (mySeedStruct.dir_to_grow[i] > 0) || (usePriority && ((addedPriority != null && addedPriority == i) || mySeedStruct.dir_priority.Contains(i)));
            if(open && meetsPriority) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Removes the child from both lists; List.Remove does nothing where the child is absent.
    /// </summary>
    public void DeleteGrowing(Growing g) {
        initial_list.Remove(g);
        ongoing_list.Remove(g);
    }

    public void DestroyedGrowing() {
        // Destroys this manager only when no child remains and the grow budget is spent.
        if(initial_list.Count + ongoing_list.Count == 0 && mySeedStruct.grow_amount <= amount_grown) {
            control.growManagers.Remove(myGlobalPos);  // remember to remove it from dictionary 
            Destroy(gameObject);
        }
    }

    public void DoneGrowing() {
        // An empty initial_list stops initial growth and removes the glyphs before the emptiness
        // check below.
        if(initial_list.Count == 0) {
            DestroyInitial();
        }

        if(initial_list.Count + ongoing_list.Count == 0) {
            control.growManagers.Remove(myGlobalPos);  // remember to remove it from dictionary 
            Destroy(gameObject);
        }
    }

    public void DestroyInitial() {
        initialGrowing = false;
        // The children are the glyph quads that createGlyph reparents to this object.
        foreach(Transform child in transform) {
            Destroy(child.gameObject);
        }
        control.growManagers.Remove(myGlobalPos);
    }
    
    // SEED GLYPH METHODS

    public GameObject createGlyph(Vector3 position, Vector3 rotation, Transform block) {
        // The material is picked from control.seedGlyphs by glyph_num and tinted. The quad is
        // placed and rotated while parented to the block, moved 0.01 back along its forward, then
        // reparented here so DestroyInitial's child loop finds it.
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
        meshRenderer.material = control.seedGlyphs[mySeedStruct.glyph_num];

        meshRenderer.material.SetColor("_Color", mySeedStruct.color_tint);
        
                
        go.transform.SetParent(block);
        go.transform.position = position;
        go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        go.transform.eulerAngles = rotation;
        go.transform.position -= go.transform.forward * 0.01f;

        go.transform.SetParent(transform);

        return go;
    }
}
