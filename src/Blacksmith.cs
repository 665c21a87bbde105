using UnityEngine;

/// <summary>
/// The blacksmith of the party: gains experience by crafting and from grindstones,
/// levels up like a character and crafts more often with success the higher its level.
/// </summary>
public class Blacksmith
{
    public int level = 1;

    private int target;
    private int shownExperience;

    /// <summary>
    /// End result of the experience (saved); past Helper.ExpToNextLevel(level) the blacksmith levels up
    /// </summary>
    public int experienceTarget
    {
        get { return target; }
        set
        {
            target = value;
            while (target >= Helper.ExpToNextLevel(level))
            {
                target -= Helper.ExpToNextLevel(level);
                ++level;
                shownExperience = 0;
            }
        }
    }

    /// <summary>
    /// Experience shown on screen, catches up with experienceTarget a step every time it is read
    /// </summary>
    public int experience
    {
        get
        {
            if (shownExperience != target)
                shownExperience += (target > shownExperience ? Mathf.Max((target - shownExperience) / 20, 1) : Mathf.Min((target - shownExperience) / 20, -1));
            return shownExperience;
        }
    }

    public float successRate
    {
        get { return Mathf.Min(0.5f + 0.03f * (level - 1), 0.95f); }
    }
}
