/*
 * Shared scene state: layer numbers for faces, breakable blocks and player collision, the player
 * found at start, and the grow managers keyed by global block position.
 */
using System.Collections.Generic;
using UnityEngine;

public class Control : MonoBehaviour
{
    [SerializeField] public int blockFace;
    [SerializeField] public int destroyBlock;
    [SerializeField] public int playerSolid;

    public CharacterController playerController;
    public PlayerFlyController player;

    public Dictionary<Vector3Int, GrowManager> growManagers = new Dictionary<Vector3Int, GrowManager>();

    [SerializeField] public Material[] seedGlyphs;

    void Start()
    {
        playerController = FindObjectOfType<CharacterController>();
        player = FindAnyObjectByType<PlayerFlyController>();
    }

    void Update()
    {
        
    }
}
