using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using GUIPackage;
using KBEngine;
using MiChangSheng.FlagMod;
using UnityEngine;
using Xunit;
using YSGame.TuJian;

// Harmony's patches are global, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the game's part with fresh state and loads the plug-in as the loader does;
/// settings are switched as the F1 window does, through their ConfigEntry's Value.
/// </summary>
public class EntryTests : IDisposable
{
    /// <summary>
    /// Created before the constructor body swaps Console's writer, so it also holds what the
    /// plug-in logs during Awake.
    /// </summary>
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _stdout = Console.Out;
    private readonly Avatar _player = new Avatar { lingGan = 100 };
    private readonly SkillDatebase _skills;
    private readonly Entry _plugin;

    public EntryTests()
    {
        Console.SetOut(_log);
        Tools.instance.player = _player;
        _skills = new GameObject("jsonData").AddComponent<jsonData>().gameObject.AddComponent<SkillDatebase>();
        // The static database shares _skills.Dict, so a single AddSkill call serves the lookups
        // for both skill lists.
        jsonData.instance.gameObject.AddComponent<SkillStaticDatebase>().Dict = _skills.Dict;
        // NPCEx's maps are static and would otherwise still hold favour from earlier tests.
        NPCEx.favor.Clear();
        NPCEx.qingFen.Clear();
        _plugin = new GameObject("BepInEx_Manager").AddComponent<Entry>();
    }

    public void Dispose()
    {
        // Without this, Harmony's global patches would stay in place and change the next test's
        // baseline.
        UnityEngine.Object.Destroy(_plugin);
        Console.SetOut(_stdout);
    }

    [Fact]
    public void LoadBindsSettingsAndPatchesAndUnloadRemovesThem()
    {
        Assert.Contains("MiChangSheng.FlagMod::Awake", _log.ToString());
        Assert.Contains("按F1打开小功能修改器设置", _log.ToString());
        var settings = new (string, ConfigEntry<bool>, bool)[]
        {
            ("显示丹药属性", Options.ShowDanyaoShuXing, true), ("显示图鉴属性", Options.ShowFullHandbook, true),
            ("跳过战斗准备", Options.SkipBattlePrepare, false), ("锁定游戏时间", Options.LockTime, false),
            ("锁定最高灵感", Options.LockInspiration, false), ("好感一次加满", Options.MaxHaoGanDu, false),
            ("打开告示前刷新", Options.RefreshTaskListOnOpen, false), ("威胁必定成功", Options.ThreatenMustSucceed, false),
            ("技能拼音排序", Options.SortSkills, false),
        };
        foreach (var (key, entry, defaultValue) in settings)
        {
            // Binding an existing section and key returns the stored entry and ignores the default
            // passed in, so passing the opposite default checks both that Options holds this
            // plug-in's entry and that its value was kept.
            Assert.Same(entry, _plugin.Config.Bind("设置", key, !defaultValue, new ConfigDescription(key)));
            Assert.Equal(defaultValue, entry.Value);
        }
        Assert.True(ConfigurationManager.ConfigurationManager.WindowShown);
        // The settings window's component sits on the plug-in's own GameObject, and its Awake is
        // what set WindowShown.
        Assert.NotNull(_plugin.gameObject.GetComponent<ConfigurationManager.ConfigurationManager>());
        Assert.True(_player.GetHasZhuYaoShuXin(1));

        UnityEngine.Object.Destroy(_plugin);

        // Destroy calls only the plug-in's own OnDestroy, so a false WindowShown means unloading
        // also destroyed the window's component.
        Assert.False(ConfigurationManager.ConfigurationManager.WindowShown);
        Assert.False(_player.GetHasZhuYaoShuXin(1));
        Assert.False(TuJianManager.IsUnlockedItem(1));
    }

    [Fact]
    public void ShowPillPropertiesAnswersTrueOnlyWhileOn()
    {
        // All three checks pass although the player's sets are empty, which shows the setting's
        // default effect.
        Assert.True(_player.GetHasZhuYaoShuXin(1) && _player.GetHasFuYaoShuXin(1) && _player.GetHasYaoYinShuXin(1));

        Options.ShowDanyaoShuXing.Value = false;
        _player.fuYaoShuXin.Add(1);

        Assert.False(_player.GetHasZhuYaoShuXin(1));
        // With the setting off, the real data shows through: only fuYaoShuXin holds id 1.
        Assert.True(_player.GetHasFuYaoShuXin(1));
        Assert.False(_player.GetHasYaoYinShuXin(1));
    }

    [Fact]
    public void ShowHandbookUnlocksEveryCategoryOnlyWhileOn()
    {
        var checks = new Func<int, bool>[]
        {
            TuJianManager.IsUnlockedFuYao, TuJianManager.IsUnlockedGongFa, TuJianManager.IsUnlockedHongDian,
            TuJianManager.IsUnlockedItem, TuJianManager.IsUnlockedMap, TuJianManager.IsUnlockedSkill,
            TuJianManager.IsUnlockedYaoYin, TuJianManager.IsUnlockedZhuYao,
        };
        // Id 7 was never added to TuJianManager.unlocked, so every check here returns true only
        // because of the setting.
        Assert.All(checks, check => Assert.True(check(7)));

        Options.ShowFullHandbook.Value = false;

        Assert.All(checks, check => Assert.False(check(7)));
    }

    [Fact]
    public void SkipBattlePrepareStartsTheFightAfterInit()
    {
        // This FpUIMag is created and initialised before the switch, so it stays unstarted;
        // StartFight is private, so only the plug-in can set fightStarted.
        var before = new FpUIMag();
        before.Init();
        Options.SkipBattlePrepare.Value = true;
        var after = new FpUIMag();
        after.Init();

        Assert.False(before.fightStarted);
        Assert.True(after.fightStarted);
    }

    [Fact]
    public void LockTimeAdvancesNoDate()
    {
        _player.AddTime(1, 1, 1);
        var date = _player.nowTime;
        Options.LockTime.Value = true;
        _player.AddTime(3, 2, 1);

        // AddYears(1), AddMonths(1) and AddDays(1) move 0001-01-01 to 0002-02-02; once locked,
        // AddTime(3, 2, 1) leaves it there.
        Assert.Equal(new DateTime(2, 2, 2), date);
        Assert.Equal(date, _player.nowTime);
    }

    [Fact]
    public void LockInspirationTopsUpAndNeverReduces()
    {
        _player.AddLingGan(10);
        _player.ReduceLingGan(50);
        // 100 + 10 = 110 stays under the 5000 cap, and 110 - 50 = 60.
        Assert.Equal(60, _player.lingGan);

        Options.LockInspiration.Value = true;
        // Each of the next asserted values is 1000 above the one before: switching on, the add and
        // reduce pair, and the debate's Init; switching off then leaves 3060.
        Assert.Equal(1060, _player.lingGan);
        _player.AddLingGan(5000);
        _player.ReduceLingGan(500);
        Assert.Equal(2060, _player.lingGan);
        var debate = new LunDaoSuccess();
        debate.Init();
        Assert.Equal(3060, debate.shownLingGan);

        Options.LockInspiration.Value = false;
        Assert.Equal(3060, _player.lingGan);
    }

    [Fact]
    public void MaxFavourAddsAThousandWithQingFen()
    {
        NPCEx.AddFavor(1, 5, false);
        Options.MaxHaoGanDu.Value = true;
        NPCEx.AddFavor(2, -5, false);

        // The call made before switching on adds only 5 and no QingFen; after switching on, even
        // -5 ends at 1000 in both maps.
        Assert.Equal(5, NPCEx.favor[1]);
        Assert.False(NPCEx.qingFen.ContainsKey(1));
        Assert.Equal(1000, NPCEx.favor[2]);
        Assert.Equal(1000, NPCEx.qingFen[2]);
    }

    [Fact]
    public void RefreshNoticesForTheSceneBeforeDrawing()
    {
        SceneEx.NowSceneName = "S1";
        // These static fields may still hold values from earlier tests, so they are reset to make
        // the Null checks mean that nothing was drawn.
        GaoShiManager.refreshedScene = null;
        UI_ErrorHint._instance.shownMsg = null;
        var ui = new UIGaoShi();
        ui.RefreshUI();
        Assert.Null(ui.shownScene);
        Assert.Null(UI_ErrorHint._instance.shownMsg);

        Options.RefreshTaskListOnOpen.Value = true;
        ui.RefreshUI();

        Assert.Equal("S1", ui.shownScene);
        Assert.Equal("告示已刷新", UI_ErrorHint._instance.shownMsg);
    }

    [Fact]
    public void ThreatenSucceedsOnlyWhileOn()
    {
        Assert.False(NPCEx.SuoQuRoll1(1) || NPCEx.SuoQuRoll2(1));

        Options.ThreatenMustSucceed.Value = true;

        Assert.True(NPCEx.SuoQuRoll1(1) && NPCEx.SuoQuRoll2(1));
    }

    [Fact]
    public void SortSkillsOrdersBothListsByPinyin()
    {
        AddSkill(1, "天罡剑诀");
        AddSkill(2, "八荒掌");
        AddSkill(3, "火球术");
        _player.hasSkillList = Items(1, 2, 3);
        // The two lists start in different orders but both must end up sorted Ba (2), Huo (3),
        // Tian (1).
        _player.hasStaticSkillList = Items(3, 1, 2);
        var ui = new Skill_UI();
        var uiST = new Skill_UIST();
        ui.initSkill_UI();
        Assert.Equal(new[] { 1, 2, 3 }, ui.shownSkills.Select(s => s.itemId));

        Options.SortSkills.Value = true;
        ui.initSkill_UI();
        uiST.initSkill_UI();

        Assert.Equal(new[] { 2, 3, 1 }, ui.shownSkills.Select(s => s.itemId));
        Assert.Equal(new[] { 2, 3, 1 }, uiST.shownSkills.Select(s => s.itemId));
    }

    [Fact]
    public void SortPutsSkillsWithNoDataFirstKeepsTiesAndSkipsMissingLists()
    {
        // With level type 2, item 4 has data only under level type 1 and item 9 has no entry at
        // all, so both have no name at the player's level.
        _player.levelType = 2;
        AddSkill(1, "八荒掌");
        AddSkill(2, "火球术");
        AddSkill(3, "八荒掌");
        _skills.Dict[4] = new Dictionary<int, Skill> { [1] = new Skill { skill_Name = "阿" } };
        _player.hasSkillList = Items(2, 3, 1, 4, 9);
        // A null static list must pass through the sort without an exception and stay null.
        _player.hasStaticSkillList = null;
        Options.SortSkills.Value = true;

        new Skill_UI().initSkill_UI();
        new Skill_UIST().initSkill_UI();
        // The two items without a name come first in their original order, then 3 and 1, which
        // share a name and keep their list order, then 2.
        Assert.Equal(new[] { 4, 9, 3, 1, 2 }, _player.hasSkillList.Select(s => s.itemId));
        Assert.Null(_player.hasStaticSkillList);

        var empty = new List<SkillItem>();
        _player.hasSkillList = empty;
        new Skill_UI().initSkill_UI();
        // Same, not Equal: an empty list must be left as it is, not replaced by a new one.
        Assert.Same(empty, _player.hasSkillList);
    }

    [Fact]
    public void GetPinYinSpellsChineseAndKeepsTheRest()
    {
        // Each Chinese character becomes one capitalised reading; the Latin letter, the digit and
        // the full-width comma, which lies outside the ideograph range, are kept as they are.
        Assert.Equal("ZhangShenga1，", PinyinUtils.GetPinYin("长生a1，"));
    }

    private void AddSkill(int itemId, string name)
    {
        // The skill is stored under the player's level type at the time of the call, so changing
        // levelType first affects which key it gets.
        _skills.Dict[itemId] = new Dictionary<int, Skill> { [_player.levelType] = new Skill { skill_Name = name } };
    }

    private static List<SkillItem> Items(params int[] itemIds)
    {
        return itemIds.Select(id => new SkillItem { itemId = id }).ToList();
    }
}
