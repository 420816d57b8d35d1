/*
 * A guide step that fires one skill from a named caster at a named target without player input. On
 * entry it looks both objects up by name and turns the caster toward the target. It then takes the
 * aim direction from the caster's facing plus gunAngle and solves the projectile equations for the
 * launch power that lands on the target. Finally it casts through the caster's CastSkill.
 */
using UnityEngine;

public class GuideCastSkill : GuideBase
{
    public uint skillID = 0;
    public string casterName = null;
    public string sufferName = null;
    public float gunAngle = 0f;

	void Start () 
    {
	
	}

    public override void onEnter()
    {
        base.onEnter();
        guideCastSkill();
    }

    private void guideCastSkill()
    {
        GameObject casterObj = GameObject.Find(casterName);
        GameObject sufferObj = GameObject.Find(sufferName);
        // If either name is unmatched, the step does nothing and no skill is cast.
        if (casterObj == null || sufferObj == null)
        {
            return;
        }
        // Facing must be set first, because getReleaseDir reads isMoveForward to pick the sign of
        // the angle.
        adjustCasterDir(casterObj, sufferObj);
        CastSkill cs = casterObj.GetComponent<CastSkill>();
        CameraController.instance.setButtonPressed();
        ulong ssid = cs.generateSkillSSID();
        cs.castSkill(skillID, cs.shootSpot.transform.position, getReleaseDir(casterObj), getReleasePower(casterObj, sufferObj), ssid);
    }

    /// <summary>
    /// Uses x = v.x·s·t and y = v.y·s·t + ½·a·t² with t eliminated, which gives s² = ½·a·dx² /
    /// (v.x²·dy − v.x·v.y·dx). For example, with v = (1,0), dx = 10 and dy = −5: −490 / −5 = 98, so
    /// s ≈ 9.9. If the ratio is negative, Mathf.Sqrt returns NaN.
    /// </summary>
    private float getReleasePower(GameObject caster, GameObject suffer)
    {
        Vector2 v = getReleaseDir(caster);
        Vector2 p1 = new Vector2(caster.transform.position.x, caster.transform.position.y);
        Vector2 p2 = new Vector2(suffer.transform.position.x, suffer.transform.position.y);
        float dx = p2.x - p1.x;
        float dy = p2.y - p1.y;
        float a = getAcc();
        // Despite its name, t holds the squared power, not a time.
        float t = 0.5f * a * dx * dx / (v.x * v.x * dy - v.x * v.y * dx);        
        return Mathf.Sqrt(t);
    }

    private float getAcc()
    {
        return -9.8f;
    }

    private void adjustCasterDir(GameObject caster, GameObject suffer)
    {
        Movable mover = caster.GetComponent<Movable>();
        // isLeft is true when the x values are equal too, so a caster directly above or below the
        // target faces forward.
        if (isLeft(caster, suffer))
        {
            if (!mover.isMoveForward())
            {
                mover.setForwardDir(true);
            }
        }
        else
        {
            if (mover.isMoveForward())
            {
                mover.setForwardDir(false);
            }
        }
    }

    private Vector2 getReleaseDir(GameObject caster)
    {
        Movable mover = caster.GetComponent<Movable>();
        // For example, horizonalAngle 10 and gunAngle 35 give 45, and a caster facing backward
        // gives −45; the result rotates moveDir about z.
        float angle = mover.horizonalAngle + gunAngle;
        if (!mover.isMoveForward())
        {
            angle = -angle;
        }
        return Quaternion.Euler(0f, 0f, angle) * mover.moveDir;
    }

    private bool isLeft(GameObject caster, GameObject suffer)
    {
        return caster.transform.position.x <= suffer.transform.position.x;
    }

    public override void onLeave()
    {
        base.onLeave();
    }

    void Update () 
    {
	
	}
}
