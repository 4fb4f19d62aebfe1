/*
 * Stand-in for the game's own classes that the plug-in patches and calls: only the members it
 * names, each doing the least that shows a patch's effect, with its state in public fields. The
 * game makes its player, scene and skill data when it starts; here the example or a test does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KBEngine
{
    public class Avatar
    {
        public DateTime nowTime = new DateTime(1, 1, 1);
        public int lingGan;
        public int lingGanMax = 5000;
        public int levelType = 1;
        public HashSet<int> zhuYaoShuXin = new HashSet<int>();
        public HashSet<int> fuYaoShuXin = new HashSet<int>();
        public HashSet<int> yaoYinShuXin = new HashSet<int>();
        public List<SkillItem> hasSkillList = new List<SkillItem>();
        public List<SkillItem> hasStaticSkillList = new List<SkillItem>();

        public void AddTime(int addday, int addMonth, int Addyear)
        {
            nowTime = nowTime.AddYears(Addyear).AddMonths(addMonth).AddDays(addday);
        }

        public void AddLingGan(int addNum)
        {
            lingGan = Math.Min(lingGan + addNum, GetLingGanMax());
        }

        public void ReduceLingGan(int num)
        {
            lingGan -= num;
        }

        public int GetLingGanMax() => lingGanMax;

        public bool GetHasZhuYaoShuXin(int id) => zhuYaoShuXin.Contains(id);

        public bool GetHasFuYaoShuXin(int id) => fuYaoShuXin.Contains(id);

        public bool GetHasYaoYinShuXin(int id) => yaoYinShuXin.Contains(id);

        public int getLevelType() => levelType;
    }
}

namespace YSGame.TuJian
{
    public static class TuJianManager
    {
        /// <summary>Unlocked handbook entries, by the check's name and the entry's id.</summary>
        public static HashSet<(string, int)> unlocked = new HashSet<(string, int)>();

        public static bool IsUnlockedFuYao(int id) => unlocked.Contains((nameof(IsUnlockedFuYao), id));
        public static bool IsUnlockedGongFa(int id) => unlocked.Contains((nameof(IsUnlockedGongFa), id));
        public static bool IsUnlockedHongDian(int id) => unlocked.Contains((nameof(IsUnlockedHongDian), id));
        public static bool IsUnlockedItem(int id) => unlocked.Contains((nameof(IsUnlockedItem), id));
        public static bool IsUnlockedMap(int id) => unlocked.Contains((nameof(IsUnlockedMap), id));
        public static bool IsUnlockedSkill(int id) => unlocked.Contains((nameof(IsUnlockedSkill), id));
        public static bool IsUnlockedYaoYin(int id) => unlocked.Contains((nameof(IsUnlockedYaoYin), id));
        public static bool IsUnlockedZhuYao(int id) => unlocked.Contains((nameof(IsUnlockedZhuYao), id));
    }
}

namespace GUIPackage
{
    public class Skill
    {
        public string skill_Name;
    }

    /// <summary>Skill data by item id, then level type.</summary>
    public class SkillDatebase : MonoBehaviour
    {
        public Dictionary<int, Dictionary<int, Skill>> Dict = new Dictionary<int, Dictionary<int, Skill>>();
    }

    public class SkillStaticDatebase : MonoBehaviour
    {
        public Dictionary<int, Dictionary<int, Skill>> Dict = new Dictionary<int, Dictionary<int, Skill>>();
    }

    public class Skill_UI
    {
        public List<SkillItem> shownSkills;

        public void initSkill_UI()
        {
            shownSkills = PlayerEx.Player.hasSkillList;
        }
    }

    public class Skill_UIST
    {
        public List<SkillItem> shownSkills;

        public void initSkill_UI()
        {
            shownSkills = PlayerEx.Player.hasStaticSkillList;
        }
    }
}

public class SkillItem
{
    public int itemId;
}

public class Tools
{
    public static Tools instance = new Tools();
    public KBEngine.Avatar player;

    public KBEngine.Avatar getPlayer() => player;
}

public static class PlayerEx
{
    public static KBEngine.Avatar Player => Tools.instance.getPlayer();
}

public class jsonData : MonoBehaviour
{
    public static jsonData instance;

    private void Awake()
    {
        instance = this;
    }
}

public class LunDaoSuccess
{
    /// <summary>The player's inspiration that the debate's result showed.</summary>
    public int shownLingGan;

    public void Init()
    {
        shownLingGan = Tools.instance.getPlayer().lingGan;
    }
}

public static class NPCEx
{
    public static Dictionary<int, int> favor = new Dictionary<int, int>();
    public static Dictionary<int, int> qingFen = new Dictionary<int, int>();

    public static void AddFavor(int npcId, int addCount, bool addQingFen)
    {
        favor[npcId] = favor.GetValueOrDefault(npcId) + addCount;
        if (addQingFen)
            qingFen[npcId] = qingFen.GetValueOrDefault(npcId) + addCount;
    }

    // The stand-in's threaten rolls always fail.
    public static bool SuoQuRoll1(int npcId) => false;

    public static bool SuoQuRoll2(int npcId) => false;
}

public class FpUIMag
{
    public bool fightStarted;

    public void Init()
    {
        // The preparation screen is not drawn here.
    }

    private void StartFight()
    {
        fightStarted = true;
    }
}

public class UIGaoShi
{
    /// <summary>The scene whose notice list was drawn.</summary>
    public string shownScene;

    public void RefreshUI()
    {
        shownScene = GaoShiManager.refreshedScene;
    }
}

public static class GaoShiManager
{
    public static string refreshedScene;

    public static void RefreshGaoShi(string sceneName)
    {
        refreshedScene = sceneName;
    }
}

public static class SceneEx
{
    public static string NowSceneName;
}

public class UI_ErrorHint
{
    public static UI_ErrorHint _instance = new UI_ErrorHint();
    public string shownMsg;

    public void errorShow(string msg, int type)
    {
        shownMsg = msg;
    }
}
