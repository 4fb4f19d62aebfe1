/*
 * Registers a BepInEx plugin that binds nine on/off settings and applies Harmony patches to game
 * methods. Each patch reads its setting's current Value on every call, so a toggle takes effect
 * without a restart. Awake runs in a fixed order: the shared logger, then the config entries, then
 * the patches, because every patch dereferences an Options entry. Most patches are postfixes that
 * force a bool result to true, or prefixes that rewrite by-ref arguments before the game method
 * runs. The skill-sort prefixes reorder the player's skill lists by keys from PinyinUtils, and
 * OnDestroy removes the patches and the settings window component.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ConfigurationManager;
using HarmonyLib;
using KBEngine;
using Microsoft.International.Converters.PinYinConverter;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MiChangSheng.FlagMod
{
    #region Entry
    /// <summary>
    /// ModId doubles as the Harmony instance id, so the same string ties together patching in Awake
    /// and unpatching in OnDestroy; both listed dependencies are loaded before this plugin.
    /// </summary>
    [BepInPlugin(ModId, Name, Version)]
    [BepInDependency("com.bepis.bepinex.configurationmanager")]
    [BepInDependency("com.bepis.messagecenter")]
    public class Entry : BaseUnityPlugin
    {
        public const string ModId = "MiChangSheng.FlagMod";
        public const string Version = "0.1.6";
        public const string Name = "【觅长生】小功能修改器";
        public const string Description = "【觅长生】小功能修改器，游戏内快捷键F1\r\n显示丹药属性\r\n显示图鉴属性\r\n跳过战斗准备\r\n锁定游戏时间\r\n锁定最高灵感\r\n好感一次加满\r\n打开告示前刷新\r\n威胁必定成功\r\n技能拼音排序\r\n";
        /// <summary>
        /// Created in Awake; OnDestroy uses it to remove only the patches applied under ModId,
        /// leaving other plugins' patches in place.
        /// </summary>
        private Harmony _harmony;
        /// <summary>
        /// Static so OnDestroy can destroy the component created in HackDependencies.
        /// </summary>
        private static ConfigurationManager.ConfigurationManager s_configManager;
        private void Awake()
        {
            // Assigned first because Options, the patch classes and HackDependencies all log
            // through Log.Logger, which is null until this line runs.
            Log.Logger = Logger;

            Log.Logger.LogInfo(ModId + "::" + nameof(Awake));

            // Must come before patching, since patched game methods may run at once and every
            // patch reads an Options entry, which would be null if Init had not yet bound it.
            Options.Init(Config);
            // Scans this assembly for classes carrying HarmonyPatch and applies their prefixes and
            // postfixes under the ModId instance id.
            _harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), ModId);
            Log.Logger.LogMessage("按F1打开小功能修改器设置");

            // Logs the two-letter UI language code, for example "zh" on a Chinese system.
            Log.Logger.LogInfo(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            HackDependencies();
        }

        private void HackDependencies()
        {
            // Creates the settings window that the logged message points players to; the reference
            // is kept so OnDestroy can destroy it.
            s_configManager = gameObject.AddComponent<ConfigurationManager.ConfigurationManager>();

            // The null-conditional means a missing Enabled entry logs null instead of throwing.
            Log.Logger?.LogDebug(BepInEx.MessageCenter.Enabled?.Value);
        }

        void OnDestroy()
        {
            // Removes every patch applied under this instance's id, so game methods fall back to
            // their unpatched behaviour.
            _harmony.UnpatchSelf();

            // Guards against the case where Awake stopped before HackDependencies assigned the
            // field.
            if (s_configManager != null)
            {
                Destroy(s_configManager);
            }
        }

        void Update()
        {
        }
    }
    #endregion Entry

    #region Log
    /// <summary>
    /// Lets the static patch classes log without holding a plugin reference; the property stays
    /// null until Awake assigns it.
    /// </summary>
    public static class Log
    {
        public static ManualLogSource Logger { get; set; }
    }
    #endregion Log

    #region Options
    /// <summary>
    /// Holds the bound entries that every patch reads; each is null until Init has run.
    /// </summary>
    public static class Options
    {
        public const string Description = "【觅长生】小功能修改器，游戏内快捷键F1\r\n显示丹药属性\r\n显示图鉴属性\r\n跳过战斗准备\r\n锁定游戏时间\r\n锁定最高灵感\r\n好感一次加满\r\n打开告示前刷新\r\n威胁必定成功\r\n技能拼音排序\r\n";

        // 常规部分


        /// <summary>
        /// 显示丹药属性
        /// </summary>
        public static ConfigEntry<bool> ShowDanyaoShuXing { get; set; }

        /// <summary>
        /// 显示图鉴属性
        /// </summary>
        public static ConfigEntry<bool> ShowFullHandbook { get; set; }

        /// <summary>
        /// 锁定游戏时间
        /// </summary>
        public static ConfigEntry<bool> LockTime { get; set; }

        /// <summary>
        /// 锁定最高灵感
        /// </summary>
        public static ConfigEntry<bool> LockInspiration { get; set; }

        /// <summary>
        /// 好感一次加满
        /// </summary>
        public static ConfigEntry<bool> MaxHaoGanDu { get; set; }

        /// <summary>
        /// 跳过战斗准备
        /// </summary>
        public static ConfigEntry<bool> SkipBattlePrepare { get; set; }

        /// <summary>
        /// 打开告示前刷新
        /// </summary>
        public static ConfigEntry<bool> RefreshTaskListOnOpen { get; set; }

        /// <summary>
        /// 威胁必定成功
        /// </summary>
        public static ConfigEntry<bool> ThreatenMustSucceed { get; set; }

        /// <summary>
        /// 技能拼音排序
        /// </summary>
        public static ConfigEntry<bool> SortSkills { get; set; }

        /// <summary>
        /// Binds every entry under the "设置" section, using the same Chinese text as key and
        /// description; only the two display options default to true. Changing a key string makes
        /// Bind create a new entry, so a value saved under the old key is no longer read.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            ShowDanyaoShuXing = config.Bind(
                "设置", "显示丹药属性", true,
                new ConfigDescription("显示丹药属性"));

            ShowFullHandbook = config.Bind(
                "设置", "显示图鉴属性", true,
                new ConfigDescription("显示图鉴属性"));

            LockTime = config.Bind(
                "设置", "锁定游戏时间", false,
                new ConfigDescription("锁定游戏时间"));

            LockInspiration = config.Bind(
                "设置", "锁定最高灵感", false,
                new ConfigDescription("锁定最高灵感"));
            // SettingChanged fires when the value changes at runtime. Only switching the option on
            // tops up inspiration at once; switching it off does nothing, and the current amount
            // stays.
            LockInspiration.SettingChanged += (sender, e) =>
            {
                var enable = (sender as ConfigEntry<bool>).Value;
                if (enable)
                {
                    var player = Tools.instance.getPlayer();
                    // Asks for the maximum, but with the option on, the AddLingGan prefix rewrites
                    // the amount to 1000 before the game applies it.
                    player.AddLingGan(player.GetLingGanMax());
                }
            };

            MaxHaoGanDu = config.Bind(
                "设置", "好感一次加满", false,
                new ConfigDescription("好感一次加满"));

            SkipBattlePrepare = config.Bind(
                "设置", "跳过战斗准备", false,
                new ConfigDescription("跳过战斗准备"));

            RefreshTaskListOnOpen = config.Bind(
                "设置", "打开告示前刷新", false,
                new ConfigDescription("打开告示前刷新"));

            ThreatenMustSucceed = config.Bind(
                "设置", "威胁必定成功", false,
                new ConfigDescription("威胁必定成功"));

            SortSkills = config.Bind(
                "设置", "技能拼音排序", false,
                new ConfigDescription("技能拼音排序"));
        }
    }
    #endregion Options

    #region Patchers

    #region 图鉴
    /// <summary>
    /// Each of the eight handbook patches is a postfix that hands the unlock check's result to
    /// HandbookPatcherShared, so every category follows the one option.
    /// </summary>
    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedFuYao))]
    public static class HandbookPatcher_IsUnlockedFuYao
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedGongFa))]
    public static class HandbookPatcher_IsUnlockedGongFa
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedHongDian))]
    public static class HandbookPatcher_IsUnlockedHongDian
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedItem))]
    public static class HandbookPatcher_IsUnlockedItem
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedMap))]
    public static class HandbookPatcher_IsUnlockedMap
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedSkill))]
    public static class HandbookPatcher_IsUnlockedSkill
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedYaoYin))]
    public static class HandbookPatcher_IsUnlockedYaoYin
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(YSGame.TuJian.TuJianManager), nameof(YSGame.TuJian.TuJianManager.IsUnlockedZhuYao))]
    public static class HandbookPatcher_IsUnlockedZhuYao
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            HandbookPatcherShared.Postfix(ref __result);
        }
    }

    internal static class HandbookPatcherShared
    {
        /// <summary>
        /// Only ever sets true: when the option is off the original result is left as it was, so
        /// locked entries stay locked instead of being forced shut.
        /// </summary>
        public static void Postfix(ref bool __result)
        {
            if (Options.ShowFullHandbook.Value)
            {
                __result = true;
            }
        }
    }
    #endregion 图鉴

    #region 锁定时间
    /// <summary>
    /// Runs before AddTime so the game method receives the rewritten deltas.
    /// </summary>
    [HarmonyPatch(typeof(KBEngine.Avatar), nameof(KBEngine.Avatar.AddTime))]
    public static class LockTimePatcher
    {
        [HarmonyPrefix]
        public static void Prefix(ref int addday, ref int addMonth, ref int Addyear)
        {
            if (!Options.LockTime.Value)
                return;

            // All three deltas are zeroed, so AddTime still runs but advances by 0 days, 0 months
            // and 0 years.
            addday = 0;
            addMonth = 0;
            Addyear = 0;
        }
    }
    #endregion 锁定时间

    #region 锁定灵感
    /// <summary>
    /// Tops up inspiration before the debate-result Init runs, so that method sees the raised
    /// value.
    /// </summary>
    [HarmonyPatch(typeof(LunDaoSuccess), nameof(LunDaoSuccess.Init))]
    public static class InspirationLock_Patch_LunDaoSuccess_Init_Prefix
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            if (!Options.LockInspiration.Value)
                return;

            var player = Tools.instance.getPlayer();
            // With the option on here, the AddLingGan prefix rewrites this 10000 to 1000 before it
            // is applied.
            player.AddLingGan(10000);
        }
    }

    [HarmonyPatch(typeof(KBEngine.Avatar), nameof(KBEngine.Avatar.AddLingGan))]
    public static class InspirationLock_Patch_Avatar_AddLingGan_Prefix
    {
        [HarmonyPrefix]
        public static void Prefix(ref int addNum)
        {
            if (!Options.LockInspiration.Value)
                return;

            // Every gain becomes exactly 1000 while on, whatever was requested, including 0 or a
            // larger amount such as 5000.
            addNum = 1000;
        }
    }

    [HarmonyPatch(typeof(KBEngine.Avatar), nameof(KBEngine.Avatar.ReduceLingGan))]
    public static class InspirationLock_Patch_Avatar_ReduceLingGan_Prefix
    {
        [HarmonyPrefix]
        public static void Prefix(ref int num)
        {
            if (!Options.LockInspiration.Value)
                return;

            // Every reduction becomes 0, so spending never lowers the stored inspiration.
            num = 0;
        }
    }
    #endregion 锁定灵感

    #region 好感一次加满
    [HarmonyPatch(typeof(NPCEx), nameof(NPCEx.AddFavor))]
    public static class MaxHaoGanDuPatcher
    {
        [HarmonyPrefix]
        public static void Prefix(ref int addCount, ref bool addQingFen)
        {
            if (!Options.MaxHaoGanDu.Value)
                return;

            // Any requested favour change, small or negative, becomes +1000, and addQingFen is set
            // to true on every call while on.
            addCount = 1000;
            addQingFen = true;
        }
    }
    #endregion 好感一次加满

    namespace Patchers
    {
        #region 跳过战斗准备
        /// <summary>
        /// A postfix, so StartFight is called only after Init has set up the preparation screen.
        /// </summary>
        [HarmonyPatch(typeof(FpUIMag), nameof(FpUIMag.Init))]
        public static class SkipBattlePreparePatcher
        {
            [HarmonyPostfix]
            public static void Postfix(FpUIMag __instance)
            {
                if (Options.SkipBattlePrepare.Value)
                {
                    // Public and NonPublic flags together find StartFight whatever its access
                    // level; the lookup is repeated on every Init.
                    var startFightMethod = typeof(FpUIMag).GetMethod("StartFight", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (startFightMethod == null)
                    {
                        // A missing method is only logged; the null-conditional below then skips
                        // the call, and the normal preparation screen stays.
                        Log.Logger.LogError($"Method {nameof(FpUIMag)}.StartFight is missing");
                    }
                    startFightMethod?.Invoke(__instance, null);
                }
            }
        }
        #endregion 跳过战斗准备

        #region 打开告示前刷新
        [HarmonyPatch(typeof(UIGaoShi), nameof(UIGaoShi.RefreshUI))]
        public static class RefreshTaskPatcher
        {
            [HarmonyPrefix]
            public static void Prefix()
            {
                // A prefix, so RefreshUI draws the freshly generated list; the hint is shown on
                // every RefreshUI call while the option is on.
                if (Options.RefreshTaskListOnOpen.Value)
                {
                    // 刷新告示任务列表
                    GaoShiManager.RefreshGaoShi(SceneEx.NowSceneName);
                    UI_ErrorHint._instance.errorShow("告示已刷新", 0);
                }
            }
        }
        #endregion 打开告示前刷新

        #region 威胁必定成功
        /// <summary>
        /// The original roll still runs with its side effects; only its returned bool is replaced.
        /// </summary>
        [HarmonyPatch(typeof(NPCEx), nameof(NPCEx.SuoQuRoll1))]
        public static class ThreatenMustSucceedPatcher_SuoQuRoll1
        {
            [HarmonyPostfix]
            public static void Postfix(ref bool __result)
            {
                if (Options.ThreatenMustSucceed.Value)
                {
                    __result = true;
                }
            }
        }

        [HarmonyPatch(typeof(NPCEx), nameof(NPCEx.SuoQuRoll2))]
        public static class ThreatenMustSucceedPatcher_SuoQuRoll2
        {
            [HarmonyPostfix]
            public static void Postfix(ref bool __result)
            {
                if (Options.ThreatenMustSucceed.Value)
                {
                    __result = true;
                }
            }
        }
        #endregion 威胁必定成功

        #region 技能拼音排序
        /// <summary>
        /// A prefix, so initSkill_UI builds its entries from the already sorted list.
        /// </summary>
        [HarmonyPatch(typeof(GUIPackage.Skill_UI), nameof(GUIPackage.Skill_UI.initSkill_UI))]
        public static class SortSkillListPatcher_Skill_UI
        {
            [HarmonyPrefix]
            public static void Prefix()
            {
                if (!Options.SortSkills.Value)
                    return;

                var player = PlayerEx.Player;
                // A null list yields null from the null-conditional, and null > 0 is false, so
                // both null and empty lists are skipped.
                if (player.hasSkillList?.Count > 0)
                {
                    var databaseComponent = jsonData.instance.gameObject.GetComponent<GUIPackage.SkillDatebase>();
                    // The database Dict is keyed first by itemId, then by this level type, to pick
                    // the skill data whose name is used.
                    var levelType = player.getLevelType();

                    // OrderBy is stable, so skills with equal keys keep their old order, and
                    // skills without database data get an empty key that sorts before every name.
                    // The result is a new list assigned back, so other holders of the old list do
                    // not see the new order.
                    player.hasSkillList = player.hasSkillList
                       .OrderBy(e =>
                       {
                           if (databaseComponent.Dict.TryGetValue(e.itemId, out var dict)
                               && dict.TryGetValue(levelType, out var skill))
                           {
                               return PinyinUtils.GetPinYin(skill.skill_Name);
                           }
                           return string.Empty;
                       })
                       .ToList();
                }
            }
        }

        /// <summary>
        /// Same sort as above, applied to the static skill list and its own database component.
        /// </summary>
        [HarmonyPatch(typeof(GUIPackage.Skill_UIST), nameof(GUIPackage.Skill_UIST.initSkill_UI))]
        public static class SortSkillListPatcher_Skill_UIST
        {
            [HarmonyPrefix]
            public static void Prefix()
            {
                if (!Options.SortSkills.Value)
                    return;

                var player = PlayerEx.Player;
                if (player.hasStaticSkillList?.Count > 0)
                {
                    // Static skills look up their names in SkillStaticDatebase rather than
                    // SkillDatebase.
                    var databaseComponent = jsonData.instance.gameObject.GetComponent<GUIPackage.SkillStaticDatebase>();
                    var levelType = player.getLevelType();

                    player.hasStaticSkillList = player.hasStaticSkillList
                       .OrderBy(e =>
                       {
                           if (databaseComponent.Dict.TryGetValue(e.itemId, out var dict)
                               && dict.TryGetValue(levelType, out var skill))
                           {
                               return PinyinUtils.GetPinYin(skill.skill_Name);
                           }
                           return string.Empty;
                       })
                       .ToList();
                }
            }
        }
        #endregion 技能拼音排序
    }

    #region 丹药属性
    /// <summary>
    /// Each of the three pill-property patches is a postfix that hands the result to
    /// LianDan_Shuxing_Patch_Shared, so all follow ShowDanyaoShuXing.
    /// </summary>
    [HarmonyPatch(typeof(KBEngine.Avatar), nameof(KBEngine.Avatar.GetHasZhuYaoShuXin))]
    public static class LianDan_GetHasZhuYaoShuXin_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            LianDan_Shuxing_Patch_Shared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(KBEngine.Avatar), nameof(KBEngine.Avatar.GetHasFuYaoShuXin))]
    public static class LianDan_GetHasFuYaoShuXin_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            LianDan_Shuxing_Patch_Shared.Postfix(ref __result);
        }
    }

    [HarmonyPatch(typeof(KBEngine.Avatar), nameof(KBEngine.Avatar.GetHasYaoYinShuXin))]
    public static class LianDan_GetHasYaoYinShuXin_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            LianDan_Shuxing_Patch_Shared.Postfix(ref __result);
        }
    }

    internal static class LianDan_Shuxing_Patch_Shared
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            // Forces true only while the option is on; otherwise the game's own result is kept.
            if (Options.ShowDanyaoShuXing.Value)
            {
                __result = true;
            }
        }

    }
    #endregion 丹药属性
    #endregion Patchers
}
