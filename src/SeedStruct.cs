using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Growth recipe for a seed. Direction indices 0 to 5 mean left, right, up, down, forward,
/// backward, as mapped by intToDirection.
/// </summary>
public class SeedStruct {
    public string seed_id; // what the seed file calls the seed
    public float[] block_types; // blend of block types contained in seed blocks
    public float[] dir_to_grow; // probability of growing in each direction
    public List<int> dir_priority; // directions that should each be grown a block if have the need to grow a block in it
    public bool keep_initial_priority; // all growth is attempted in priority order
    public List<int> sequence; // block sequence to grow when formed
    public Color color_tint; // color to tint block glyphs
    public int glyph_num; // which block glyph to display
    public float grow_speed; // how much should grow per second
    public float grow_speed_variation; // how much should grow speed vary based on the owner's speed bonus
    public float fruit_amount; // how many fruit to add
    public int grow_amount; // how many more blocks to grow
    public int bifurcations; // how many targets should be chosen at once
    public Dictionary<int,SeedStruct> auto_spawn; // seed id to spawn per number of blocks grown

    public SeedStruct() {

    }

    /// <summary>
    /// Shallow copy: the arrays, lists and auto_spawn dictionary are shared with the source.
    /// Mutating them through the copy changes the original too.
    /// </summary>
    public static SeedStruct Copy(SeedStruct from) {
        return new SeedStruct{
            seed_id = from.seed_id,
            block_types = from.block_types,
            dir_to_grow = from.dir_to_grow,
            dir_priority = from.dir_priority,
            keep_initial_priority = from.keep_initial_priority,
            sequence = from.sequence,
            color_tint = from.color_tint,
            glyph_num = from.glyph_num,
            grow_speed = from.grow_speed,
            grow_speed_variation = from.grow_speed_variation,
            fruit_amount = from.fruit_amount,
            grow_amount = from.grow_amount,
            bifurcations = from.bifurcations,
            auto_spawn = from.auto_spawn
        };
    }

    public static SeedStruct startingIsland() {
        SeedStruct seed = new SeedStruct{
            seed_id = "starting island",
            // block types
            block_types = new float[]{0.0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0.225f,0.225f,0.0f,0.1f,0.225f,0.225f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>{}, // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{11}, // tree trunk grow

            color_tint = new Color(0f,0.6f,0.2f), // tint
            glyph_num = 7,
            grow_speed = 1f,
            grow_speed_variation = 0.2f,

            fruit_amount = 0f,
            grow_amount = 200,
            bifurcations = 4,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        // tree seeds
        for (int i=0;i<200;i+=15) {
            seed.auto_spawn[i] = treeTrunk();
        }

        return seed;
    }

    public static SeedStruct treeTrunk() {
        // blocks till grow branches
        int branchGrow = Random.Range(4,8);

        SeedStruct seed = new SeedStruct{
            seed_id = "tree trunk",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0.225f,0.225f,0.1f,0f,0.225f,0.225f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{3}, // trunk

            color_tint = new Color(0f,0.6f,0.2f), // tint
            glyph_num = 7,
            grow_speed = 1.5f,
            grow_speed_variation = 0f,

            fruit_amount = 0f,
            grow_amount = branchGrow,
            bifurcations = 1,
            auto_spawn = new Dictionary<int,SeedStruct>(), // tree branches #  + 1 from determined grow
        };

        // tree branches
        seed.auto_spawn[branchGrow] = treeLeaves();
        // Up is added after construction so that the trunk grows upward first.
        seed.dir_priority.Add(2);

        return seed;
    }
    
    public static SeedStruct treeLeaves() {
        SeedStruct seed = new SeedStruct{
            seed_id = "tree leaves",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{1.0f,1.0f,1.0f,1.0f,1.0f,1.0f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{2}, // down

            color_tint = new Color(0f,0.6f,0.2f), // tint
            glyph_num = 7,
            grow_speed = 1.5f,
            grow_speed_variation = 0.3f,

            fruit_amount = 0.36f,
            grow_amount = Random.Range(15,25),
            bifurcations = 6,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        return seed;
    }

    public static SeedStruct straight() {
        SeedStruct seed = new SeedStruct{
            seed_id = "straight",
            // block types
            block_types = new float[]{0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0.225f,0.225f,1.0f,0.5f,0.225f,0.225f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = true,

            // block sequence to grow
            sequence = new List<int>{9}, // city growth

            color_tint = new Color(0.2f,0.4f,0.8f), // tint
            glyph_num = 2,
            grow_speed = 2f,
            grow_speed_variation = 0f,

            fruit_amount = 0.005f,
            grow_amount = Random.Range(5,20),
            bifurcations = 1,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        return seed;
    }

    public static SeedStruct fruitPile() {
        SeedStruct seed = new SeedStruct{
            seed_id = "fruit pile",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0f,0f,0f,0f,0f,0f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>{2}, // directions to grow first
            keep_initial_priority = true,

            // block sequence to grow
            sequence = new List<int>{14,15,16}, // fruits

            color_tint = new Color(1f,0.2f,0.6f), // tint
            glyph_num = 1,
            grow_speed = 17f / 300f,
            grow_speed_variation = 0.002f,

            fruit_amount = 0.005f,
            grow_amount = int.MaxValue,
            bifurcations = 1,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        return seed;
    }

    public static SeedStruct riskyExpanse() {
        SeedStruct seed = new SeedStruct{
            seed_id = "risky expanse",
            // block types
            block_types = new float[]{0f, 0f, 0.4f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.4f, 0f, 0f, 0f, 0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0.25f,0.25f,0f,0f,0.25f,0.25f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{11}, // tree trunk

            color_tint = new Color(0.8f,0.2f,0f), // tint
            glyph_num = 6,
            grow_speed = 1.9f,
            grow_speed_variation = 0.6f,

            fruit_amount = 0.005f,
            grow_amount = 400,
            bifurcations = 4,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        return seed;
    }

    public static SeedStruct mudFall() {
        // blocks till grow landing
        int gtl = Random.Range(7,11);

        SeedStruct seed = new SeedStruct{
            seed_id = "mud fall",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0.2f,0.2f,0f,0.2f,0.2f,0.2f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{10}, // mud

            color_tint = new Color(0.6f,0.4f,0.2f), // tint
            glyph_num = 5,
            grow_speed = 0.9f,
            grow_speed_variation = 0.1f,

            fruit_amount = 0.005f,
            grow_amount = gtl,
            bifurcations = 1,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        // landing
        seed.auto_spawn[gtl] = mudFallLanding();
        // Down is given priority, so the fall grows downward.
        seed.dir_priority.Add(3);

        return seed;
    }
    
    public static SeedStruct mudFallLanding() {
        SeedStruct seed = new SeedStruct{
            seed_id = "mud fall landing",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{0.2f,0.2f,0f,0.2f,0.2f,0.2f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{10}, // mud

            color_tint = new Color(0.6f,0.4f,0.2f), // tint
            glyph_num = 5,
            grow_speed = 0.9f,
            grow_speed_variation = 0.1f,

            fruit_amount = 0.005f,
            grow_amount = 5,
            bifurcations = 4,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        // The landing is also biased downward first.
        seed.dir_priority.Add(3);

        return seed;
    }

    public static SeedStruct cloudBounce() {
        SeedStruct seed = new SeedStruct{
            seed_id = "cloud bounce",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{1f,1f,1f,1f,1f,1f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{4}, // cloud

            color_tint = new Color(0f,0.8f,1f), // tint
            glyph_num = 3,
            grow_speed = 0.9f,
            grow_speed_variation = 0.1f,

            fruit_amount = 0.005f,
            grow_amount = 4,
            bifurcations = 4,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        // directions to grow first
        seed.dir_priority.Add(0);
        seed.dir_priority.Add(1);
        seed.dir_priority.Add(3);
        seed.dir_priority.Add(4);
        seed.dir_priority.Add(5);

        return seed;
    }

    public static SeedStruct fertileSoil() {
        SeedStruct seed = new SeedStruct{
            seed_id = "fertile soil",
            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{1f,1f,1f,1f,1f,1f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = true,

            // block sequence to grow
            sequence = new List<int>{7}, // soil

            color_tint = new Color(0f,0f,0f), // tint
            glyph_num = 0,
            grow_speed = 0.7f,
            grow_speed_variation = 0.01f,

            fruit_amount = 0f,
            grow_amount = 1,
            bifurcations = 1,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };

        return seed;
    }

    public static SeedStruct mudBall() {
        SeedStruct seed = new SeedStruct{
            seed_id = "mud ball",

            // block types
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f},
            
            // grow probability by direction
            dir_to_grow = new float[]{1f,1f,1f,1f,1f,1f}, // left, right, up, down, forward, backward
            dir_priority = new List<int>(), // directions to grow first
            keep_initial_priority = false,

            // block sequence to grow
            sequence = new List<int>{10}, // mud

            color_tint = new Color(0.4f,0f,0.4f), // tint
            glyph_num = 4,
            grow_speed = 0.7f,
            grow_speed_variation = 0.01f,

            fruit_amount = 0f,
            grow_amount = 36,
            bifurcations = 6,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };
        
        return seed;
    }

    public static SeedStruct vineSpire() {
        SeedStruct seed = new SeedStruct{
            seed_id = "vine spire",
            block_types = new float[]{0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0.3f,0f,0f,0f,0f,0f},
            dir_to_grow = new float[]{0.06f,0.06f,0.7f,0.06f,0.06f,0.06f},
            dir_priority = new List<int>(),
            keep_initial_priority = false,
            sequence = new List<int>{2}, // down
            color_tint = new Color(0f,1f,0.6f),
            glyph_num = 8,
            grow_speed = 1.1f,
            grow_speed_variation = 0.1f,
            fruit_amount = 0.05f,
            grow_amount = 36,
            bifurcations = 1,
            auto_spawn = new Dictionary<int,SeedStruct>(),
        };
        
        return seed;
    }

    // util

    public static Vector3Int? intToDirection(int i) {
        switch (i) {
            case 0:
                // left
                return new Vector3Int(-1,0,0);
            case 1:
                // right
                return new Vector3Int(1,0,0);
            case 2:
                // up
                return new Vector3Int(0,1,0);
            case 3:
                // down
                return new Vector3Int(0,-1,0);
            case 4:
                // forward
                return new Vector3Int(0,0,1);
            case 5:
                // backward
                return new Vector3Int(0,0,-1);
            default:
                return null;
        }
    }

    /// <summary>
    /// The result sums to 1. If length is 0 the array is empty, and the division step never runs.
    /// </summary>
    private static float[] GenerateRandomArray(int length) {
        float[] array = new float[length];
        float probabilitySum = 0f;

        // Populate the array with random floats and calculate the sum
        for (int i = 0; i < length; i++) {
            array[i] = Random.value; // Random.value ranges from 0.0 to 1.0
            probabilitySum += array[i];
        }

        // Normalize the array so that the sum of all elements is 1.0
        for (int i = 0; i < length; i++) {
            array[i] /= probabilitySum;
        }

        return array;
    }

    /// <summary>
    /// Roulette selection. Values are read as cumulative weights against Random.value in [0, 1].
    /// </summary>
    public static int GetRandomIndex(float[] probabilities, bool normalize = false)
    {
        if (probabilities == null || probabilities.Length == 0)
        {
            return -1;
        }

        // Normalize probabilities if required
        float sum = 0f;
        foreach (float probability in probabilities)
        {
            sum += probability;
        }

        // Normalizing rewrites the caller's array in place. A zero sum is left unchanged, to avoid
        // dividing by zero.
        if (normalize && sum != 0f)
        {
            for (int i = 0; i < probabilities.Length; i++)
            {
                probabilities[i] /= sum;
            }
        }

        // Generate a random float between 0 and 1
        float randomPoint = Random.value;
        float cumulativeProbability = 0f;

        // Find the index by checking where the random point falls
        for (int i = 0; i < probabilities.Length; i++)
        {
            cumulativeProbability += probabilities[i];
            // Without normalizing, weights that add up to less than 1 can miss every bucket. For
            // example, {0.2, 0.2} returns -1 about 60% of the time, and weights past a running
            // total of 1 are never reached.
            if (randomPoint <= cumulativeProbability)
            {
                return i;
            }
        }

        // Also returned when every weight is zero or the random point lands beyond the total.
        return -1;
    }
}
