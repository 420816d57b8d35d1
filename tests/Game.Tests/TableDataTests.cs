/*
 * Boots the game's resource and table managers once in-process and checks their lookups against
 * the shipped data. GameData finds the repo root, points the engine at its StreamingAssets, and
 * adds the config, resource and table managers to one object. It then steps the engine loop until
 * a coroutine has run both inits in turn. The collection shares that one fixture, and the tests
 * read TableDataManager.instance rather than the fixture. They check fallbacks for unknown ids,
 * table keys, skill references between tables and localized text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Boots ResourceManager and TableDataManager in-process on the repo's StreamingAssets (en_US).</summary>
public class GameData
{
    public GameData()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Game.sln"))) root = Path.GetDirectoryName(root);
        Application.streamingAssetsPath = Path.Combine(root, "StreamingAssets");

        GameObject go = new GameObject("Global");
        // The language is set before any init runs; the English strings asserted below depend on
        // it.
        go.AddComponent<GlobalConfig>().Language = LanguageType.en_US;
        go.AddComponent<ResourceManager>();
        TableDataManager tables = go.AddComponent<TableDataManager>();
        bool done = false;
        tables.StartCoroutine(boot(tables, () => done = true));
        // Coroutines advance only when the loop is stepped, so this drives the boot; after 300
        // steps without the flag it gives up and throws.
        for (int i = 0; i < 300 && !done; i++) EngineLoop.Step();
        if (!done) throw new TimeoutException("TableDataManager.init did not finish");
    }

    static IEnumerator boot(TableDataManager tables, Action end)
    {
        // Each init is awaited to its end, so the table init starts only once the resource init is
        // done.
        yield return tables.StartCoroutine(ResourceManager.instance.init());
        yield return tables.StartCoroutine(tables.init());
        end();
    }
}

/// <summary>
/// Every class in the "GameData" collection gets the same GameData instance, so the boot runs once
/// for all of them.
/// </summary>
[CollectionDefinition("GameData")]
public class GameDataCollection : ICollectionFixture<GameData> { }

[Collection("GameData")]
public class TableDataTests
{
    static TableDataManager tables { get { return TableDataManager.instance; } }

    [Fact]
    public void Unknown_skill_and_state_give_empty_values_callers_use_without_checks()
    {
        SkillData sd = tables.getSkillData(999999);
        Assert.Equal(0, sd.skillID);
        Assert.Empty(sd.destroyParam);
        Assert.Empty(sd.composeSkill);
        Assert.Empty(sd.trackParam);
        Assert.False(CastSkill.isComposeSkill(999999));

        Assert.Equal(string.Empty, tables.getStateEffect(999));
        Assert.Equal(string.Empty, tables.getStateEffectImp(999));
        Assert.Equal(0f, tables.getStateEffectDuration(999));
    }

    [Fact]
    public void Tables_are_keyed_as_callers_look_them_up()
    {
        foreach (KeyValuePair<int, object> row in tables.getTableData("ScoreDataTable"))
            Assert.Equal(row.Key, ((ScoreDataInfo)row.Value).score);
        Assert.True(tables.getTableData("TankDataMaxInfoTable").ContainsKey(1));
        Dictionary<int, object> stars = tables.getTableData("StarRewardTable");
        // Star reward keys must run from 1 to the row count with no gaps: three rows give exactly
        // 1, 2, 3.
        Assert.Equal(Enumerable.Range(1, stars.Count), stars.Keys.OrderBy(k => k));
        foreach (object row in tables.getTableData("StateDataTable").Values)
            Assert.NotNull(((StateDataInfo)row).element);
    }

    [Fact]
    public void Every_skill_named_by_tanks_items_skills_and_states_is_in_the_skill_table()
    {
        // Gathers skill ids named by tank guns, items, trigger and compose skills, and states'
        // replace-skill elements.
        List<int> named = new List<int>();
        foreach (TankDataInfo t in tables.getTableData("TankDataInfoTable").Values) named.AddRange(new[] { t.mainGun, t.vicGun });
        foreach (ItemDataInfo i in tables.getTableData("ItemDataTable").Values) named.Add((int)i.skillID);
        foreach (SkillData s in tables.getTableData("SkillDataBaseTable").Values)
        {
            if (s.triggerSkill != 0) named.Add(s.triggerSkill);
            if (s.composeSkill != null) named.AddRange(s.composeSkill["skillID"].Select(f => (int)f));
        }
        foreach (StateDataInfo s in tables.getTableData("StateDataTable").Values)
            if (s.element.ContainsKey((int)ElementParam.replaceSkillID)) named.Add((int)s.element[(int)ElementParam.replaceSkillID][0]);
        Assert.Empty(named.Where(id => !tables.getTableData("SkillDataBaseTable").ContainsKey(id)));
    }

    [Fact]
    public void LocalUtil_formats_and_shows_missing_keys_LocalImgUtil_gives_null()
    {
        Assert.Equal("Friends (3/10)", LocalUtil.getText("Firend.OnlineCount", 3, 10));
        // The room title is the owner's name followed by this text, so the text must be "'s Room".
        Assert.Equal("Bob's Room", "Bob" + LocalUtil.getText("Room.Room", string.Empty));
        foreach (playerState state in Enum.GetValues(typeof(playerState)))
            Assert.NotEqual("playerState." + state, LocalUtil.getText("playerState." + state));
        // A missing key comes back as the key itself, and its arguments are dropped.
        Assert.Equal("No.SuchKey", LocalUtil.getText("No.SuchKey", 1));
        Assert.Equal("Not enough gold.", LocalUtil.transformMsg(2));
        Assert.Equal("Msg.99", LocalUtil.transformMsg(99));
        Assert.Equal("Main/Room/seat_null_EN", LocalImgUtil.getText("Room.seatNull"));
        Assert.Null(LocalImgUtil.getText("No.SuchKey"));
    }
}
