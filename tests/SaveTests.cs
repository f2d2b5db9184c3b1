using System.IO;
using UnityEngine;
using Xunit;
using SLOTS = CharacterInventory.SLOTS;

// The save: a new game, node progress, money and gear, through the SaveSystem members the battle and
// the store call, read back after a reload.
public class SaveTests
{
    static SaveSystem Save { get { return SaveSystem.Instance; } }

    // A won battle on the node, as BlackJackFSM records it; true on the node's first win.
    static bool Win(string node)
    {
        Save.SetCurMapNode(node);
        Save.AddCurLevelRewards(MapManager.Instance.IsLevelReplayed());
        if (!Save.SetCurrentLevelComplete())
            return false;
        string cutscene = null;
        Save.UnlockNextLevels(ref cutscene);
        MapManager.Instance.IncrementCurLevelAchievements();
        MapManager.Instance.UnlockCurLevelAllies();
        return true;
    }

    static MapSaveData.NodeStatus Heart(int level) { return Save.GetNodeStatus(MapManager.MAPS.Heart, level); }

    [Fact]
    public void ANewGameIsWrittenAndReadBack()
    {
        TestGame.Start();
        Assert.Contains("money=\"50\"", TestGame.SaveText());
        Assert.Contains("curMapNode=\"h0\"", TestGame.SaveText());
        TestGame.Restart();
        Assert.Equal("50", UIManager.Instance.GetUILabel("MapCoinLabel").content.text);
        Assert.Equal(50, Save.Money);
        Assert.Equal(MapManager.MAPS.Heart, Save.curMap);
        Assert.Equal(SaveSystem.MapTutorialStatus.Battle, Save.mapTutorialStatus);
        Assert.Equal(MapSaveData.NodeStatus.Unlocked, Heart(0));
        Assert.Equal(MapSaveData.NodeStatus.Locked, Heart(1));
        Assert.False(Save.IsMapUnlocked(MapManager.MAPS.Club));
        Assert.Equal(new[] { "Weapon_Sword_Name" }, Save.GetEquippedItemNames(SLOTS.Weapon));
    }

    // Winning a node marks it complete, unlocks the nodes its map lists and pays its gold (replays
    // pay the replay gold and unlock nothing new); a reload keeps it.
    [Fact]
    public void WinningANodeUnlocksTheNodesItsMapListsAndAReloadKeepsIt()
    {
        TestGame.Start();
        Assert.True(Win("h0"));
        Assert.True(Win("h1"));
        TestGame.Restart();
        Assert.Equal(MapSaveData.NodeStatus.Complete, Heart(0));
        Assert.Equal(MapSaveData.NodeStatus.Complete, Heart(1));
        Assert.Equal(MapSaveData.NodeStatus.Unlocked, Heart(2));
        Assert.Equal(MapSaveData.NodeStatus.Locked, Heart(3));
        Assert.Equal(50 + 20 + 25, Save.Money);
        Assert.Equal(1, Save.GetSpellAmount("HitPlusOne"));

        Assert.False(Win("h1"));
        Assert.Equal(50 + 20 + 25 + 5, Save.Money);
        Assert.Equal(1, Save.GetSpellAmount("HitPlusOne"));
        Assert.Equal(MapSaveData.NodeStatus.Locked, Heart(3));
    }

    // A realm's boss opens the next realm (its overworld waits to show the unlock); a node can
    // unlock an ally.
    [Fact]
    public void TheBossNodeOpensTheNextRealmAndANodeCanUnlockAnAlly()
    {
        TestGame.Start();
        Assert.True(Win("h11"));
        Assert.True(Save.IsMapUnlocked(MapManager.MAPS.Club));
        Assert.Equal(MapSaveData.NodeStatus.Unlocked, Save.GetNodeStatus(MapManager.MAPS.Club, 0));
        Assert.Equal(SaveSystem.OverworldLockStatus.PendingUnlock, Save.GetOverworldLockStatus(MapManager.MAPS.Club));
        Assert.False(Save.AllyIsUnlocked("WhiteKnight"));
        Assert.True(Win("c1"));
        TestGame.Restart();
        Assert.True(Save.AllyIsUnlocked("WhiteKnight"));
        System.Collections.Generic.List<bool> unlocked;
        System.Collections.Generic.List<MapManager.MAPS> realms;
        MapManager.Instance.GetMapNamesAndUnlocks(out unlocked, out realms);
        Assert.Equal(new[] { true, true, false, false, false }, unlocked);
    }

    [Fact]
    public void MoneyEquipmentAndInventoryChangesSurviveAReload()
    {
        TestGame.Start();
        Save.Money -= 30;
        Save.AddItemToInventory(SLOTS.Weapon, "Weapon_Axe_Name");
        Save.UpdateEquippedItem(SLOTS.Weapon, "Weapon_Axe_Name");
        Save.AddItemToInventory(SLOTS.Consumable, "Potion_Heart_Name");
        Save.AddItemToInventory(SLOTS.Consumable, "Potion_Heart_Name");
        Save.RemoveItemFromInventory(SLOTS.Consumable, "Potion_Heart_Name");
        TestGame.Restart();
        Assert.Equal(20, Save.Money);
        Assert.Equal("20", UIManager.Instance.GetUILabel("MapCoinLabel").content.text);
        Assert.Equal(new[] { "Weapon_Axe_Name" }, Save.GetEquippedItemNames(SLOTS.Weapon));
        Assert.Equal(35, Save.GetEquippedItem(SLOTS.Weapon) is Weapon w ? w.damage : 0);
        Assert.Contains("Weapon_Axe_Name", Save.GetItemsInInventory(SLOTS.Weapon));
        Assert.Equal(1, Save.characterSaveData.inventory.GetItemCount(SLOTS.Consumable, "Potion_Heart_Name"));
    }

    // After a battle the potions are used up, the shield stays while it has charges; a spell cast
    // uses one owned spell and the equipped spells fit the spell slots.
    [Fact]
    public void ConsumablesShieldChargesAndSpellsFollowTheBattleRules()
    {
        TestGame.Start();
        Save.EquipConsumable("Potion_Shield_Name");
        Save.EquipConsumable("Potion_Heart_Name");
        Assert.Equal(3, Save.GetDefendCount());
        Save.ExpendEquippedConsumables();
        Assert.Equal(new[] { "Potion_Shield_Name" }, Save.GetEquippedItemNames(SLOTS.Consumable));
        Save.UseDefend();
        TestGame.Restart();
        Assert.Equal(2, Save.GetDefendCount());
        Save.UseDefend();
        Save.UseDefend();
        Assert.False(Save.HasDefends());
        Assert.Empty(Save.GetEquippedItemNames(SLOTS.Consumable));

        Save.AddItemToInventory(SLOTS.Spell, "HitPlusOne");
        Save.AddItemToInventory(SLOTS.Spell, "HitMinusThree");
        Save.EquipSpell(SpellManager.Instance.GetSpellCopy("HitPlusOne"));
        Save.EquipSpell(SpellManager.Instance.GetSpellCopy("HitMinusThree"));
        Save.CapEquippedSpells();
        Assert.Equal(new[] { "HitPlusOne" }, Save.characterSaveData.GetEquippedSpellNames());
        Save.DecrementSpell(SpellManager.Instance.GetSpellCopy("HitPlusOne"));
        Save.RemoveExhaustedSpells();
        Assert.Empty(Save.characterSaveData.GetEquippedSpellNames());
        Assert.Equal(1, Save.GetSpellAmount("HitMinusThree"));
    }

    // Store items show after their visibleAfter node and unlock after their unlockAfter node; what
    // just showed up is flagged new.
    [Fact]
    public void StoreItemsShowAndUnlockWithTheNodesTheyName()
    {
        TestGame.Start();
        Weapon axe = ItemManager.Instance.GetWeaponByName("Weapon_Axe_Name");
        Assert.Equal(Item.StoreStatus.Invisible, Save.GetItemStoreStatus(axe));
        Win("h0"); Win("h1");
        Assert.DoesNotContain("Weapon_Axe_Name", Save.newWeapons);
        Win("h2");
        Assert.Equal(Item.StoreStatus.Locked, Save.GetItemStoreStatus(axe));
        Assert.Contains("Weapon_Axe_Name", Save.newWeapons);
        Win("h3");
        Assert.Equal(Item.StoreStatus.Unlocked, Save.GetItemStoreStatus(axe));
    }

    // Achievement progress is capped at its maximum and reported done once.
    [Fact]
    public void AchievementProgressIsCappedAndKept()
    {
        TestGame.Start();
        Achievement ach = AchievementManager.Instance.achievements.Find(a => a.id == "ACH_WDDN");
        Assert.False(Save.UpdateAchievementProgress(ach, 8));
        Assert.True(Save.UpdateAchievementProgress(ach, 5));
        Assert.False(Save.UpdateAchievementProgress(ach, 1));
        TestGame.Restart();
        Assert.Equal(10, Save.GetAchievementProgress(ach).cur);
    }

    // While the map tutorial sends the player to the store nothing is written; the next save after
    // the step writes it all.
    [Fact]
    public void DuringTheGoToStoreStepNothingIsWritten()
    {
        TestGame.Start();
        Save.mapTutorialStatus = SaveSystem.MapTutorialStatus.GoToStore;
        Save.Money = 80;
        Save.AddItemToInventory(SLOTS.Consumable, "Potion_Heart_Name");
        Assert.Contains("money=\"50\"", TestGame.SaveText());
        Save.mapTutorialStatus = SaveSystem.MapTutorialStatus.GoToInventory;
        Save.Save();
        TestGame.Restart();
        Assert.Equal(80, Save.Money);
        Assert.Equal(1, Save.characterSaveData.inventory.GetItemCount(SLOTS.Consumable, "Potion_Heart_Name"));
        Assert.Equal(SaveSystem.MapTutorialStatus.GoToInventory, Save.mapTutorialStatus);
    }

    // A save of an older version, or one that can't be read, starts a new game.
    [Fact]
    public void AnOldOrUnreadableSaveStartsANewGame()
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        Win("h0");
        File.WriteAllText(path, TestGame.SaveText().Replace("version=\"1.419\"", "version=\"1.3\""));
        TestGame.Restart();
        Assert.Equal(50, Save.Money);
        Assert.Equal(MapSaveData.NodeStatus.Unlocked, Heart(0));
        Win("h0");
        File.WriteAllText(path, "<saveSystem money=");
        TestGame.Restart();
        Assert.Equal(50, Save.Money);
        Assert.Contains("version=\"1.419\"", TestGame.SaveText());
        Assert.Equal(MapSaveData.NodeStatus.Unlocked, Heart(0));
    }
}
