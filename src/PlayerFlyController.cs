using UnityEngine;

public class PlayerFlyController : MonoBehaviour
{
    public float moveSpeed = 7.5f; // Speed of movement
    public float lookSpeed = 2f; // Sensitivity to the mouse movement
    private bool cursorLocked = true; // State of cursor lock
    private float clickDist = 6f; // Max distance to put or delete block
    public float jumpSpeed = 8f; // Speed of jumping
    public float gravity = 20f; // Gravity strength

    public float verticalVelocity; // Current verticle velocity player is moving at
    public CharacterController controller; // player controller
    public Control control; // control

    public ChunkManager chunkManager; // chunk manager
    public Inventory inventory; // inventory

    public Transform camera; // camera
    public bool freeMode; // whether player is in free or normal mode

    private float timeNotGrounded; // how long in the air

    private float spikesCooldown = 0f; // avoid hitting spikes multiple frames

    // set movement mode as pasted boolean
    public void setFreeMode(bool setting){
       freeMode = setting;

       if (freeMode) {
            controller.enabled = false; // disable collision
        } else {
            controller.enabled = true; // enable collision
        }
    }

    void Start()
    {
        LockCursor();

        // assign control
        control = Object.FindObjectOfType<Control>();

        // assign chunk manager
        chunkManager = Object.FindObjectOfType<ChunkManager>();

        // assign inventory
        inventory = Object.FindObjectOfType<Inventory>();

        // assign controller
        controller = GetComponent<CharacterController>();
    }

    /// <summary>
    /// Fall timing only counts in normal mode while the controller is airborne and moving down, so
    /// rising during a jump never adds to the total. Any other frame resets it to zero.
    /// </summary>
    void Update()
    {
        if ((!freeMode)&&((!controller.isGrounded) && (controller.velocity.y < 0))) { // is not grounded and has downward velocity
            timeNotGrounded += Time.deltaTime; // increment time not grounded
        } else {
            timeNotGrounded = 0f; // reset time not grounded
        }

        // At 4.3 seconds of continuous descent the game ends. EndGame is called again on every
        // later frame while the player keeps falling.
        if (timeNotGrounded > 4.3f) { // time limit to return to air
            inventory.EndGame(); // end game
        }

        HandleMovement();
        HandleMouseLook();
        HandleCursorLock();

        HandleRaycast();

        // The cooldown drains at 10 units per second, so the 10 set after a spike hit lasts about
        // one second.
        spikesCooldown = Mathf.MoveTowards(spikesCooldown,0f,Time.deltaTime * 10f); // decrement spikes cooldown over time

        // jump height check for different blocks
        if (IsStandingOnTag("mud")) {
            jumpSpeed = 4f;
        } else if (IsStandingOnTag("cloud")) { 
            jumpSpeed = 16f;
        } else {
            jumpSpeed = 8f;
        }

        // Ctrl must already be held when F goes down, because only F is edge-detected. Holding F
        // and then pressing Ctrl does nothing.
        if ((Input.GetKey(KeyCode.LeftControl))&&(Input.GetKeyDown(KeyCode.F))) { // change flag for free mode
            setFreeMode(!freeMode);
        }
    }
    
    // handle block placing and destroying
    void HandleRaycast() {
        RaycastHit hit;

        // place seed block
        if ((Input.GetMouseButtonDown(0)) && (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit,clickDist,1 << control.blockFace))) {
            Vector3Int newPos = new Vector3Int((int)hit.transform.parent.position.x, (int)hit.transform.parent.position.y, (int)hit.transform.parent.position.z); // where defined block should be
        
            // A position that already has a grow manager is skipped. A seed is only drawn when the
            // inventory is not empty.
            if ((!control.growManagers.ContainsKey(newPos))&&(inventory.inventory.Count > 0)) {
                // add new grow manager
                var manager = new GameObject().AddComponent<GrowManager>();
                
                control.growManagers[newPos] = manager; // update dictionary

                // The fifth character of the collider name, converted from a digit, gives the face
                // index. Names shorter than five characters or with a non-digit there produce an
                // invalid value.
                manager.Init(newPos,hit.collider.name[4]-'0',hit.transform.parent,inventory.GetSeed());
            }

        }

        // remove block
        if ((Input.GetMouseButtonDown(1)) && (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit,clickDist,1 << control.destroyBlock))) {
            // check if block is growing
            if (hit.transform.gameObject.name == "Growing(Clone)") {
                hit.transform.GetComponent<Growing>().destroyed();
                return;
            } 
            
            Vector3Int blockPos = new Vector3Int((int)(hit.transform.position.x),(int)(hit.transform.position.y),(int)(hit.transform.position.z)); // position of the block to remove
            chunkManager.RemoveBlock(blockPos);
        }
    }

    void HandleMovement()
    {
        if (freeMode) { // free movement
            float movementSpeed = Input.GetAxis("Vertical") * moveSpeed * Time.deltaTime;
            float strafeSpeed = Input.GetAxis("Horizontal") * moveSpeed * Time.deltaTime;
            
            Vector3 forwardMovement = transform.right * strafeSpeed + transform.forward * movementSpeed;

            // movement up and down
            if (Input.GetKey(KeyCode.Space)) {
                forwardMovement += Vector3.up * moveSpeed * Time.deltaTime; 
            } else if (Input.GetKey(KeyCode.LeftShift)) {
                forwardMovement += Vector3.down * moveSpeed * Time.deltaTime; 
            }

            transform.position += forwardMovement;
        } else { // normal movement
            float forwardInput = Input.GetAxis("Vertical");
            float rightInput = Input.GetAxis("Horizontal");

            bool walkMode = (Input.GetKey(KeyCode.LeftShift));
            // Holding Shift walks at 40% speed and lowers the camera from 0.57 to 0.47. For
            // example, moveSpeed 7.5 becomes 3.0.
            float speedVal = (walkMode) ? (moveSpeed * 0.4f) : moveSpeed;
            camera.localPosition = (walkMode) ? (new Vector3(0,0.47f,0)) : (new Vector3(0,0.57f,0));

            Vector3 forwardMovement = transform.forward * forwardInput * speedVal;
            Vector3 rightMovement = transform.right * rightInput * speedVal;
            Vector3 move = forwardMovement + rightMovement;

            // Edge guard for Shift-walking. When the next frame's position has no ground within
            // reach, the move is turned toward a nearby grounded direction, or stopped if none
            // exists.
            if ((walkMode)&&(move.sqrMagnitude > 0) && (controller.isGrounded) && (!IsGroundBelow(transform.position + move * Time.deltaTime))) { // walk mode
                // find direction that grounds
                Vector3 bestDirection = FindClosestSafeDirection(move);
            
                if (bestDirection == Vector3.zero) { // no valid direction => stop moving
                    move = Vector3.zero;
                } else {
                    move = bestDirection;
                }
    
            }

            // jump logic
            if (controller.isGrounded)
            {
                // A small constant downward velocity keeps isGrounded true on the next Move call.
                verticalVelocity = -1f; // Keep the controller grounded
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    verticalVelocity = jumpSpeed; // Jump
                }
            }
            else
            {
                verticalVelocity -= gravity * Time.deltaTime; // Apply gravity
            }

            Vector3 finalMove = move;
            finalMove.y = verticalVelocity;
            // Horizontal speed and vertical velocity are both in units per second, so the combined
            // vector is scaled by deltaTime only once, here.
            controller.Move(finalMove * Time.deltaTime);
        }
    }

    /// <summary>
    /// Tries angles 0 to 45 degrees in 5-degree steps. At each step the right rotation is tried
    /// before the left, and the first grounded one wins. At zero only one test runs because both
    /// sides are the same.
    /// </summary>
    Vector3 FindClosestSafeDirection(Vector3 originalDirection)// checks every five degrees left and right of player to pick an alternative direction to walk
    {
        float maxAngleToCheck = 45f;
        float angleStep = 5f;
        Vector3 playerPosition = transform.position;
        
        // Check left and right directions incrementally
        for (float angle = 0f; angle <= maxAngleToCheck; angle += angleStep)
        {
            if (angle != 0f)
            {
                // Check Right Direction
                Vector3 rightDir = RotateOnY(originalDirection, angle);
                Vector3 futureRight = playerPosition + rightDir * Time.deltaTime;
                if (IsGroundBelow(futureRight))
                {
                    return rightDir;
                }
            }
            
            // Check Left Direction
            Vector3 leftDir = RotateOnY(originalDirection, -angle);
            Vector3 futureLeft = playerPosition + leftDir * Time.deltaTime;
            if (IsGroundBelow(futureLeft))
            {
                return leftDir;
            }
        }

        // No safe direction found
        return Vector3.zero;
    }

    Vector3 RotateOnY(Vector3 direction, float degrees) // give origial x and rotate on its y axis into new x
    {
        // Create a quaternion for rotation around Y-axis
        return Quaternion.Euler(0f, degrees, 0f) * direction;
    }

    /// <summary>
    /// The ray starts 0.1 above the point and reaches 2 units down, so ground up to 1.9 below the
    /// position counts. It hits any layer, including the player's own collider if one lies under
    /// the point.
    /// </summary>
    bool IsGroundBelow(Vector3 positionToCheck) // check location should be ground
    {
        // Simple single ray cast downward
        Vector3 startPos = positionToCheck + Vector3.up * 0.1f;
        float checkDistance = 2f;
        return Physics.Raycast(startPos, Vector3.down, checkDistance);
    }

    void HandleMouseLook()
    {
        if (!cursorLocked)
        {
            return; // turn look off while cursor unlocked
        }

        float mouseX = Input.GetAxis("Mouse X") * lookSpeed;
        float mouseY = Input.GetAxis("Mouse Y") * lookSpeed;

        // horizontal
        transform.Rotate(Vector3.up * mouseX);

        // vertical
        Camera.main.transform.localRotation *= Quaternion.Euler(-mouseY, 0, 0);
    }

    void HandleCursorLock()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            cursorLocked = !cursorLocked; // flip the cursor lock state

            if (cursorLocked)
            {
                LockCursor(); // lock the cursor
            }
            else
            {
                UnlockCursor(); // unlock the cursor
            }
        }
    }

    bool IsStandingOnTag(string tag) // check if player is standing on tagged blocks
    {
        // Calculate the position slightly below the character's bottom
        Vector3 checkPosition = transform.position + Vector3.down * (controller.height / 2 - controller.radius + 0.1f);
        
        // Get radius of the collider from character controller
        float checkRadius = controller.radius; 

        // Retrieve all colliders within the overlap sphere
        Collider[] hitColliders = Physics.OverlapSphere(checkPosition, checkRadius);
        
        // Loop through each collider to check if it has the desired tag
        foreach (Collider hitCollider in hitColliders)
        {
            if (hitCollider.CompareTag(tag))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Contact damage and death only apply in normal mode. The controller is disabled in free mode,
    /// so collisions would not report anyway.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit) // check spikes
    {
        if (!freeMode) {
            // A spike hit during the cooldown falls through to the mold check. Mold and spikes
            // never both trigger on one hit, because each collider has only one tag.
            if ((hit.collider.CompareTag("spikes"))&&(spikesCooldown <= 0f)) { // take spikes damage
                inventory.changeHearts(-1);

                spikesCooldown = 10f;
            } else if (hit.collider.CompareTag("mold")) { // mold kills on touch
                inventory.EndGame();
            }
        }
    }

    public void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked; // lock the cursor in the center
        Cursor.visible = false; // hide the cursor
        cursorLocked = true; // update the flag
    }

    public void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None; // unlock the cursor
        Cursor.visible = true; // show the cursor
        cursorLocked = false; // update the flag
    }
}
