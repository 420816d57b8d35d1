/*
 * Plays rank medal animations by setting an "up" or "down" bool on the Animators of two child
 * icons, the old and new medal. Start must run before either setter.
 */
using UnityEngine;


public class BattleEndUIAnimator : MonoBehaviour {

    private Animator oldMedalAnimator;
    private Animator newMedalAnimator;

	// Use this for initialization
	void Start () {
        // Children are found by exact name, so renaming either icon breaks the lookup.
        oldMedalAnimator = transform.FindChild("Rank_Icon").GetComponent<Animator>();
        newMedalAnimator = transform.FindChild("Rank_Icon_new").GetComponent<Animator>();
	}

    /// <summary>
    /// Each call only sets one parameter to true and clears neither.
    /// </summary>
    public void setOldMedalAni(bool down)
    {
        if (down)
        {
            oldMedalAnimator.SetBool("down", true);
        }
        else
        {
            oldMedalAnimator.SetBool("up", true);
        }
    }

    public void setNewMedalAni(bool down)
    {
        if (down)
        {
            newMedalAnimator.SetBool("down", true);
        }
        else
        {
            newMedalAnimator.SetBool("up", true);
        }
    }
	
	// Update is called once per frame
	void Update () {
	}
}
