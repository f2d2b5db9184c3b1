using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The store and inventory, opened from the map as a player does.
public class StoreTests
{
    // A player past the tutorial who has cleared the Heart realm's first levels (h0-h4, so the
    // Axe at 150 coins and the Hit +1 spell at 30 are for sale), with the given coins.
    static void StartWithCoins(int coins)
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        string save = File.ReadAllText(path);
        save = Regex.Replace(save, "money=\"\\d+\"", "money=\"" + coins + "\"");
        save = Regex.Replace(save, "<Money>\\d+</Money>", "<Money>" + coins + "</Money>");
        save = Regex.Replace(save, "mapTutorialStatus=\"\\w+\"", "mapTutorialStatus=\"Complete\"");
        save = Regex.Replace(save, "(<map id=\"Heart\"[^>]*completion=\")\\d+", "${1}31");
        File.WriteAllText(path, save);
        TestGame.Restart();
    }

    static void Press(string name, int frames)
    {
        Assert.True(TestGame.Shows(name), name + " is not on screen\n" + TestGame.Screen());
        TestGame.Run("press " + name, "frames " + frames);
    }

    static string Text(string name) { return EngineHost.LastGui.Last(g => g.Name == name).Text; }

    static string WeaponInventory()
    {
        return Regex.Match(TestGame.SaveText(), "<weaponInventory>.*?</weaponInventory>", RegexOptions.Singleline).Value;
    }

    [Fact]
    public void BuyingAnItemWithCoinsLowersTheMoneyAndAfterAReloadItIsOwnedAndEquipped()
    {
        StartWithCoins(1000);
        Press("MapShopButton", 30);
        Press("CCWeaponButton", 5);
        Assert.Equal("Axe", Text("ItemName0"));
        Press("BuyBtn0", 30);
        Press("ConfirmPurchaseConfirmButton", 60);
        Assert.True(TestGame.Shows("CCPurchaseSuccessText"));
        Assert.Equal("850", Text("CCYourCoins"));
        Press("CCPurchaseSuccessOKButton", 30);
        Press("CCOwnedFilterButton", 5);
        Assert.Equal("Axe", Text("ItemName1"));
        Press("EquipBtn1", 5);
        Press("CCExitButton", 60);
        Assert.True(TestGame.Shows("MapShopButton"));

        TestGame.Restart();
        Assert.Equal("850", Text("MapCoinLabel"));
        Assert.Contains("<item slot=\"Weapon\" name=\"Weapon_Axe_Name\" />", TestGame.SaveText());
        Press("MapInventoryButton", 30);
        Press("CCWeaponButton", 5);
        Assert.Equal("Axe", Text("ItemName1"));
        Assert.True(TestGame.Shows("InUseLabel1"), TestGame.Screen());
        Assert.True(TestGame.Shows("EquipBtn0"));
    }

    [Fact]
    public void BuyingWithoutEnoughMoneyShowsTheNotEnoughMoneyPopupAndChangesNothing()
    {
        StartWithCoins(100);
        string weaponsBefore = WeaponInventory();
        Press("MapShopButton", 30);
        Press("CCWeaponButton", 5);
        Press("BuyBtn0", 30);
        Press("ConfirmPurchaseConfirmButton", 60);
        Assert.True(TestGame.Shows("NotEnoughMoneyText"), TestGame.Screen());
        Assert.False(TestGame.Shows("CCPurchaseSuccessText"));
        Assert.Equal("100", Text("CCYourCoins"));
        Press("NotEnoughMoneyOKButton", 40);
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
        Press("MapShopButton", 30);
        Press("CCSpellButton", 5);
        Assert.Equal("30", Text("ItemCost0"));
        Press("BuyBtn0", 30);
        Press("ConfirmPurchaseIncrementCount", 5);
        Press("ConfirmPurchaseIncrementCount", 30);
        Assert.Equal("3", Text("ConfirmPurchaseQuantity"));
        Assert.Equal("90", Text("ConfirmItemCost"));
        Press("ConfirmPurchaseConfirmButton", 60);
        Assert.Equal("910", Text("CCYourCoins"));
        Assert.Equal("3", Text("OwnedStat0"));
        Assert.Contains("<item name=\"HitPlusOne\" amount=\"3\" />", TestGame.SaveText());
    }

    // The app store answers unpaid: the coin pack is not credited and the store's error is shown.
    [Fact]
    public void AnUnpaidCoinPackReportsTheFailureAndAddsNoCoins()
    {
        StartWithCoins(1000);
        Press("MapShopButton", 30);
        Assert.Equal("Pouch of Coins", Text("ItemName0"));
        Press("BuyBtn0", 30);
        Press("ConfirmPurchaseConfirmButton", 60);
        Assert.True(TestGame.Shows("CCPurchaseErrorText"), TestGame.Screen());
        Assert.False(TestGame.Shows("CCPurchaseSuccessText"));
        Assert.Equal("1000", Text("CCYourCoins"));
        Press("CCPurchaseSuccessOKButton", 30);
        Assert.Equal(1000, SaveSystem.Instance.Money);
    }
}
