/*
 * Drifts a bullet sideways with the room's wind, with no vertical motion. Each frame x moves by
 * factor × wind × deltaTime, where factor comes from the skill's "factor" track parameter or
 * defaults to 0.5.
 */
using UnityEngine;
using System.Collections.Generic;
using gamelogic;

public class BulletWindDirPath : BulletPath
{
    float factor = 0.5f;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }

    public override void pushPathData(Vector2 force, CastSkill castSkill, SkillData skillData, float releasePower)
    {
        base.pushPathData(force, castSkill, skillData, releasePower);
        factor = getFactor();
    }

    float getFactor()
    {
        List<string> param;
        if (skillData.trackParam.TryGetValue("factor", out param) && param.Count > 0)
        {
            return float.Parse(param[0]);
        }
        return 0.5f;
    }

    void updatePos()
    {
        // Reads the room's wind directly instead of the base wind property, so AI rooms still
        // drift; with factor 0.5, wind 4 and a 0.02 s frame, x moves 0.04.
        float moveDist = factor * RoomManager.instance.wind * Time.deltaTime;

        Vector3 pos = transform.position;
        pos.x += moveDist;
        transform.position = pos;
    }

    // Update is called once per frame
    protected override void Update()
    {
        // There is no startTime check, so drifting begins before pushPathData, using the default
        // factor of 0.5.
        base.Update();
        updatePos();
    }
}
