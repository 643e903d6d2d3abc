/*
 * Drives one block that is still growing: a wipe value feeds its renderers, and when it finishes
 * or is destroyed it reports to its grow manager, then leaves the chunk manager's map and destroys
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class Growing : MonoBehaviour
{
    [SerializeField] public List<Renderer> renderers;
    
    public Vector3Int myDirection;
    public Vector3Int globalPos;
    
    public ChunkManager chunkManager;
    public GrowManager myGrowManager;
    
    public int blockType;

    public bool allowedToDelete = true;
    
    // Start is called before the first frame update
    void Start()
    {
        chunkManager = FindObjectOfType<ChunkManager>();
    }

    public void setWipe(float progress)
    {
        // The fade coroutine's elapsed time can overshoot 1, so it is clamped first.
        progress = Mathf.Clamp01(progress);
        foreach (Renderer rend in renderers)
        {
            rend.material.SetFloat("_WipeProgress", progress);
        }
    }
    public void destroyed()
    {
        print("destroyed");
        if (myGrowManager != null)
        {
            // The manager is told only while it still lists this block.
            if (myGrowManager.initial_list.Contains(this) || myGrowManager.ongoing_list.Contains(this))
            {
                myGrowManager.DeleteGrowing(this);
                myGrowManager.DestroyedGrowing();
            }
        }
        deleteSelf();
    }
    public void doneGrowing()
    {
        print("done growing");
        if (myGrowManager != null)
        {
            if (myGrowManager.initial_list.Contains(this) || myGrowManager.ongoing_list.Contains(this))
            {
                myGrowManager.BlockDoneGrowing(globalPos);
                myGrowManager.DeleteGrowing(this);
                myGrowManager.DoneGrowing();
            }
        }
        
        deleteSelf();
    }

    public void deleteSelf()
    {
        // This frees the position, since the chunk manager refuses new growth at a position still
        // in this map.
        chunkManager.activeTempBlocks.Remove(globalPos);
        Destroy(gameObject);
    }
}
