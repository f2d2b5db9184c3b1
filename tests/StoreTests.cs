/*
 * Each test starts from an edited save: StartWithCoins rewrites Save.xml in the fresh save folder
 * and restarts so the game loads it, then the test presses controls by name and checks the drawn
 * text, the save file or SaveSystem. The second argument of Press is the number of frames run
 * after the press, so the asserts that follow see the screen as it is once those frames have
 * passed.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The store and inventory, opened from the map as a player does.
public class StoreTests
{
    // A player past the tutorial who has cleared the Heart realm's first levels (h0-h4, so the
    // Axe at 150 coins and the Hit +1 spell at 30 are for sale), with the given coins (save edited
    // with the given extra changes).
    static void StartWithCoins(int coins, params string[] replacements)
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        string save = File.ReadAllText(path);
        // The coins appear in two places, an attribute and an element, and both are set so that
        // neither copy keeps the old amount.
        save = Regex.Replace(save, "money=\"\\d+\"", "money=\"" + coins + "\"");
        save = Regex.Replace(save, "<Money>\\d+</Money>", "<Money>" + coins + "</Money>");
        save = Regex.Replace(save, "mapTutorialStatus=\"\\w+\"", "mapTutorialStatus=\"Complete\"");
        // The ${1} group keeps the Heart map tag and its other attributes up to completion=", and
        // only the digits after it are replaced.
        save = Regex.Replace(save, "(<map id=\"Heart\"[^>]*completion=\")\\d+", "${1}31");
        // Extra changes come as pattern and replacement pairs, applied in order after the fixed
        // edits; an odd count fails on the i + 1 index.
        for (int i = 0; i < replacements.Length; i += 2) save = Regex.Replace(save, replacements[i], replacements[i + 1]);
        File.WriteAllText(path, save);
        // Restart boots the game again on the same folder, so the edited file is the save it
        // reads.
        TestGame.Restart();
    }

    static string WeaponInventory()
    {
        // Singleline lets the lazy .*? cross line breaks, so the whole first weaponInventory block
        // is returned; with no match the result is an empty string.
        return Regex.Match(TestGame.SaveText(), "<weaponInventory>.*?</weaponInventory>", RegexOptions.Singleline).Value;
    }

    [Fact]
    public void BuyingAnItemWithCoinsLowersTheMoneyAndAfterAReloadItIsOwnedAndEquipped()
    {
        // After the Axe is bought the coins are 1000 - 150 = 850.
        StartWithCoins(1000);
        TestGame.Press("MapShopButton", 30);
        TestGame.Press("CCWeaponButton", 5);
        Assert.Equal("Axe", TestGame.Text("ItemName0"));
        TestGame.Press("BuyBtn0", 30);
        TestGame.Press("ConfirmPurchaseConfirmButton", 60);
        Assert.True(TestGame.Shows("CCPurchaseSuccessText"));
        Assert.Equal("850", TestGame.Text("CCYourCoins"));
        TestGame.Press("CCPurchaseSuccessOKButton", 30);
        TestGame.Press("CCOwnedFilterButton", 5);
        // The Owned filter lists the Axe in the second row, so its controls carry index 1.
        Assert.Equal("Axe", TestGame.Text("ItemName1"));
        TestGame.Press("EquipBtn1", 5);
        TestGame.Press("CCExitButton", 60);
        Assert.True(TestGame.Shows("MapShopButton"));

        TestGame.Restart();
        Assert.Equal("850", TestGame.Text("MapCoinLabel"));
        Assert.Contains("<item slot=\"Weapon\" name=\"Weapon_Axe_Name\" />", TestGame.SaveText());
        TestGame.Press("MapInventoryButton", 30);
        TestGame.Press("CCWeaponButton", 5);
        Assert.Equal("Axe", TestGame.Text("ItemName1"));
        Assert.True(TestGame.Shows("InUseLabel1"), TestGame.Screen());
        // With the Axe in row 1 marked in use, row 0 still offers its Equip button.
        Assert.True(TestGame.Shows("EquipBtn0"));
    }

    [Fact]
    public void BuyingWithoutEnoughMoneyShowsTheNotEnoughMoneyPopupAndChangesNothing()
    {
        StartWithCoins(100);
        // The inventory is taken before the store opens, so the last comparison shows that the
        // refused purchase wrote no weapon.
        string weaponsBefore = WeaponInventory();
        TestGame.Press("MapShopButton", 30);
        TestGame.Press("CCWeaponButton", 5);
        TestGame.Press("BuyBtn0", 30);
        TestGame.Press("ConfirmPurchaseConfirmButton", 60);
        Assert.True(TestGame.Shows("NotEnoughMoneyText"), TestGame.Screen());
        Assert.False(TestGame.Shows("CCPurchaseSuccessText"));
        // 100 coins are below the Axe's 150, so the shown coins stay unchanged.
        Assert.Equal("100", TestGame.Text("CCYourCoins"));
        TestGame.Press("NotEnoughMoneyOKButton", 40);
        Assert.False(TestGame.Shows("NotEnoughMoneyText"));
        Assert.True(TestGame.Shows("BuyBtn0"));
        Assert.Equal(100, SaveSystem.Instance.Money);
        Assert.Equal(weaponsBefore, WeaponInventory());
        Assert.DoesNotContain("Weapon_Axe_Name", weaponsBefore);
    }

    // The confirm popup's quantity charges the unit price that many times, once.
    [Fact]
    public void BuyingSeveralOfAStackableChargesTheUnitPriceTimesTheQuantity()
    {
        StartWithCoins(1000);
        TestGame.Press("MapShopButton", 30);
        TestGame.Press("CCSpellButton", 5);
        Assert.Equal("30", TestGame.Text("ItemCost0"));
        TestGame.Press("BuyBtn0", 30);
        // Two increments take the quantity from 1 to 3, so the confirm popup shows 3 x 30 = 90 and
        // the coins fall from 1000 to 910.
        TestGame.Press("ConfirmPurchaseIncrementCount", 5);
        TestGame.Press("ConfirmPurchaseIncrementCount", 30);
        Assert.Equal("3", TestGame.Text("ConfirmPurchaseQuantity"));
        Assert.Equal("90", TestGame.Text("ConfirmItemCost"));
        TestGame.Press("ConfirmPurchaseConfirmButton", 60);
        Assert.Equal("910", TestGame.Text("CCYourCoins"));
        Assert.Equal("3", TestGame.Text("OwnedStat0"));
        Assert.Contains("<item name=\"HitPlusOne\" amount=\"3\" />", TestGame.SaveText());
    }

    // The app store answers unpaid: the coin pack is not credited and the store's error is shown.
    [Fact]
    public void AnUnpaidCoinPackReportsTheFailureAndAddsNoCoins()
    {
        StartWithCoins(1000);
        TestGame.Press("MapShopButton", 30);
        Assert.Equal("Pouch of Coins", TestGame.Text("ItemName0"));
        TestGame.Press("BuyBtn0", 30);
        TestGame.Press("ConfirmPurchaseConfirmButton", 60);
        Assert.True(TestGame.Shows("CCPurchaseErrorText"), TestGame.Screen());
        Assert.False(TestGame.Shows("CCPurchaseSuccessText"));
        Assert.Equal("1000", TestGame.Text("CCYourCoins"));
        // The error popup is closed with the same OK button as a successful purchase.
        TestGame.Press("CCPurchaseSuccessOKButton", 30);
        Assert.Equal(1000, SaveSystem.Instance.Money);
    }

    // Jack's helmet and chest in the save are no longer in the catalogue: the store still dresses
    // Jack and shows his stats, and the owned Iron Helm and Iron Breastplate can be put on.
    [Fact]
    public void EquippedArmourMissingFromTheCatalogueLeavesTheStoreUsable()
    {
        // The pairs rename the equipped helmet and chest in the save to names the catalogue does
        // not hold.
        StartWithCoins(100, "HelmJ_00_Name", "Helm_Retired_Name", "ChestJ_00_Name", "Chest_Retired_Name");
        TestGame.Press("MapInventoryButton", 30);
        TestGame.Press("CCCharacterButton", 30);
        Assert.Equal("25", TestGame.Text("CCHealthDamageInfo"));
        TestGame.Press("CCOwnedFilterButton", 30);
        TestGame.Press("CCHelmetButton", 30);
        Assert.Equal("Iron Helm", TestGame.Text("ItemName0"));
        Assert.Equal("+100", TestGame.Text("CreateStatLabel_delta0_0"));
        TestGame.Press("EquipBtn0", 30);
        TestGame.Press("CCChestButton", 30);
        TestGame.Press("EquipBtn0", 30);
        TestGame.Press("CCCharacterButton", 30);
        Assert.Equal("100", TestGame.Text("CCHealthInfo"));
        Assert.Equal("5", TestGame.Text("CCArmorInfo"));
        TestGame.Press("CCExitButton", 60);
        // The equipped helmet is stored under its item name, not under the Iron Helm text the
        // store shows.
        Assert.Contains("<item slot=\"Helmet\" name=\"Helm_ArmorDefault_Name\" />", TestGame.SaveText());
    }
}
