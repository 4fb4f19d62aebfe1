// Plays the host's part: the game's state, the loader's AddComponent, the game's calls, the F1
// window's switches, and unloading.
using System;
using System.Collections.Generic;
using System.Linq;
using GUIPackage;
using KBEngine;
using MiChangSheng.FlagMod;
using UnityEngine;
using YSGame.TuJian;

// The player starts with 100 inspiration, and both runs of Play use this same Avatar, so the date
// and inspiration carry over from the first run into the second.
var player = new Avatar { lingGan = 100 };
var names = new[] { "天罡剑诀", "八荒掌", "长生诀", "火球术" };
// AddComponent runs jsonData's Awake, which sets jsonData.instance; both skill databases then go
// on that same GameObject.
var data = new GameObject("jsonData").AddComponent<jsonData>();
var skills = data.gameObject.AddComponent<SkillDatebase>();
var staticSkills = data.gameObject.AddComponent<SkillStaticDatebase>();
for (var id = 0; id < names.Length; id++)
{
    // Each skill is stored under the player's current level type, and its item id is also its
    // index into names.
    skills.Dict[id] = new Dictionary<int, Skill> { [player.levelType] = new Skill { skill_Name = names[id] } };
    staticSkills.Dict[id] = skills.Dict[id];
    player.hasSkillList.Add(new SkillItem { itemId = id });
    player.hasStaticSkillList.Add(new SkillItem { itemId = id });
}
Tools.instance.player = player;
SceneEx.NowSceneName = "S101";

// Awake runs inside AddComponent, so the plug-in's settings are bound and its patches applied
// before the first Play.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Entry>();

void Play(string when)
{
    Console.WriteLine($"--- {when}");
    Console.WriteLine($"显示丹药属性: {player.GetHasZhuYaoShuXin(1)} {player.GetHasFuYaoShuXin(1)} {player.GetHasYaoYinShuXin(1)}");
    Console.WriteLine($"显示图鉴属性: IsUnlockedItem(1) = {TuJianManager.IsUnlockedItem(1)}");
    var fight = new FpUIMag();
    fight.Init();
    Console.WriteLine($"跳过战斗准备: fight started = {fight.fightStarted}");
    var date = player.nowTime;
    // From the default date 0001-01-01, adding one year, one month and one day gives 0002-02-02
    // when nothing stops it.
    player.AddTime(1, 1, 1);
    Console.WriteLine($"锁定游戏时间: {date:yyyy-MM-dd} -> {player.nowTime:yyyy-MM-dd}");
    var lunDao = new LunDaoSuccess();
    lunDao.Init();
    var shown = player.lingGan;
    // In the first run 100 + 10 stays under the 5000 cap, and the reduction of 50 then leaves 60.
    player.AddLingGan(10);
    var added = player.lingGan;
    player.ReduceLingGan(50);
    Console.WriteLine($"锁定最高灵感: debate shows {shown}, +10 -> {added}, -50 -> {player.lingGan}");
    NPCEx.AddFavor(1, 5, false);
    Console.WriteLine($"好感一次加满: favour {NPCEx.favor[1]}, QingFen {NPCEx.qingFen.GetValueOrDefault(1)}");
    var gaoShi = new UIGaoShi();
    gaoShi.RefreshUI();
    Console.WriteLine($"打开告示前刷新: drawn for scene '{gaoShi.shownScene}', hint '{UI_ErrorHint._instance.shownMsg}'");
    Console.WriteLine($"威胁必定成功: {NPCEx.SuoQuRoll1(1)} {NPCEx.SuoQuRoll2(1)}");
    var skillUI = new Skill_UI();
    skillUI.initSkill_UI();
    var skillUIST = new Skill_UIST();
    skillUIST.initSkill_UI();
    Console.WriteLine($"技能拼音排序: {string.Join(" ", skillUI.shownSkills.Select(s => names[s.itemId]))} / {string.Join(" ", skillUIST.shownSkills.Select(s => names[s.itemId]))}");
}

Play("loaded, default settings");
// Value raises SettingChanged only when the new value differs, and these first two settings
// already default to true, so setting them changes nothing.
Options.ShowDanyaoShuXing.Value = true;
Options.ShowFullHandbook.Value = true;
Options.SkipBattlePrepare.Value = true;
Options.LockTime.Value = true;
Options.LockInspiration.Value = true;
Options.MaxHaoGanDu.Value = true;
Options.RefreshTaskListOnOpen.Value = true;
Options.ThreatenMustSucceed.Value = true;
Options.SortSkills.Value = true;
Play("all nine settings on");

// Destroy calls the plug-in's OnDestroy, which unloads it, so the last line prints False, as the
// unload test expects.
UnityEngine.Object.Destroy(plugin);
Console.WriteLine($"--- unloaded\n显示丹药属性: {player.GetHasZhuYaoShuXin(1)}");
