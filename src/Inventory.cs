/*
 * Holds the player's seed stacks, hearts and score, and draws the stack bar every frame. inventory
 * is a list of (seed, count) pairs merged by seed_id: AddSeed grows a stack, and GetSeed takes one
 * from the selected stack and removes the stack once it is empty. Update turns scroll wheel, Q/E
 * and number keys into selected, then hands glyph materials, counts and tints to
 * BottomEdgeImageList. Hearts dropping to zero or below end the game by loading the End scene.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Inventory : MonoBehaviour
{
    BottomEdgeImageList display;
    Control control;
    public int hearts = 3;
    public List<(SeedStruct, int)> inventory = new();
    
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI heartText;

    /// <summary>
    /// Index into inventory. It becomes -1 when the last stack is removed, until controls resets it
    /// to 0.
    /// </summary>
    int selected = 0;
    /// <summary>
    /// Minimum seconds between wheel steps, so the wheel moves at most one slot per half second;
    /// Q/E ignore this cooldown.
    /// </summary>
    float scrollCooldown = 0.5f; 
    float lastScrollTime;

    public void increaseScore() {
        GameData.score++;
        scoreText.text = GameData.score.ToString();
    }
    
    public void EndGame(){
        control.player.UnlockCursor();
        SceneManager.LoadScene("End");
    }

    public void changeHearts(int amount) {
        hearts += amount;
        heartText.text = hearts.ToString();
        if (hearts <= 0) {
            EndGame();
        }
    }

    public void setHearts(int amount) {
        hearts = amount;
        heartText.text = hearts.ToString();
    }

    /// <summary>
    /// Stacks match by seed_id only, so a seed with the same id but other fields just raises the
    /// count of the stack stored first.
    /// </summary>
    public void AddSeed(SeedStruct seed) {
        for(int i = 0; i < inventory.Count; i++) {
            var (temp_seed, count) = inventory[i];

            if(temp_seed.seed_id == seed.seed_id) {
                inventory[i] = (inventory[i].Item1, inventory[i].Item2 + 1);
                return;
            }
        }

        inventory.Add((seed, 1));
    }

    /// <summary>
    /// Needs a non-empty inventory and an in-range selected, or the indexer throws. E.g. with
    /// selected 2 of 3 stacks and a count of 1, the stack is removed and selected clamps to 1.
    /// </summary>
    public SeedStruct GetSeed() {
        var (seed, count) = inventory[selected];

        if(count > 1) {
            inventory[selected] = (inventory[selected].Item1, count - 1);
        } else {
            inventory.RemoveAt(selected);
            if(selected > inventory.Count - 1) {
                selected = inventory.Count - 1;
            }
        }

        return seed;
    }

    (Material[], int[], Color[]) getDisplay() {
        Material[] mats = new Material[inventory.Count];
        int[] nums = new int[inventory.Count];
        Color[] colors = new Color[inventory.Count];

        for(int i = 0; i < inventory.Count; i++) {
            mats[i] = control.seedGlyphs[inventory[i].Item1.glyph_num];
            nums[i] = inventory[i].Item2;
            colors[i] = inventory[i].Item1.color_tint;
        }

        return (mats, nums, colors);
    }

    public void controls() // quick and dirty selecting
    {
        if(inventory.Count == 0) {
            selected = 0;
            return;
        }
        if (Time.time - lastScrollTime > scrollCooldown)
        {
            if(Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
            {
                // Adding Count before % keeps the index non-negative; with 4 stacks, 0 goes to 3.
                selected = ((selected - 1) + inventory.Count) % inventory.Count;
                lastScrollTime = Time.time;
            }
            else if( Input.GetAxis("Mouse ScrollWheel") > 0f ) // forwards
            {
                selected = (selected + 1) % inventory.Count;
                lastScrollTime = Time.time;
            }
        }
        
        
        if(Input.GetKeyDown(KeyCode.Q))
        {
            selected = ((selected - 1) + inventory.Count) % inventory.Count;
        } 
        else if (Input.GetKeyDown(KeyCode.E))
        {
            selected = (selected + 1) % inventory.Count;
        }
    }

    void Start()
    {
        // Score is reset here. The three starting island seeds share an id, so they stack into one
        // entry with count 3.
        GameData.score = 0;

        display = GetComponent<BottomEdgeImageList>();
        control = FindObjectOfType<Control>();

        // give starting seeds
        for(int i = 0; i < 3; i++) {
            AddSeed(SeedStruct.startingIsland());
        }
    }

    public void GotFruit() {
        // The int overload of Random.Range excludes its max, so 0 to 8 picks one of nine seeds
        // with equal chance.
        switch(Random.Range(0, 9)) {
            case 0:
                AddSeed(SeedStruct.startingIsland());
                break;
            case 1:
                AddSeed(SeedStruct.straight());
                break;
            case 2:
                AddSeed(SeedStruct.fruitPile());
                break;
            case 3:
                AddSeed(SeedStruct.riskyExpanse());
                break;
            case 4:
                AddSeed(SeedStruct.mudFall());
                break;
            case 5:
                AddSeed(SeedStruct.cloudBounce());
                break;
            case 6:
                AddSeed(SeedStruct.fertileSoil());
                break;
            case 7:
                AddSeed(SeedStruct.mudBall());
                break;
            case 8:
                AddSeed(SeedStruct.vineSpire());
                break;
        }
    }

    private void HandleNumberKeySelection() {
        for (int i = 1; i <= 9; i++) {
            // Alpha0 + i gives Alpha1 through Alpha9.
            if (Input.GetKeyDown(KeyCode.Alpha0 + i)) {
                // Keys 1 to 9 map to slots 0 to 8, clamped to the last stack.
                selected = i - 1;

                if (selected > inventory.Count - 1) {
                    selected = inventory.Count - 1;
                }
                
                
                break;
            }
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        controls();
        HandleNumberKeySelection();
    
        // Display arrays are rebuilt from inventory every frame, in list order.
        var (arr, counts, colors) = getDisplay();
        display.ArrangeImages(arr, counts, colors, selected);
    }

    
}
