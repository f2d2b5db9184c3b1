using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The blackjack battle, entered from the map's nodes and played through its buttons.
public class BattleTests
{
    static BlackJackFSM Fsm { get { return GameObject.Find("BlackJackFSM").GetComponent<BlackJackFSM>(); } }
    static BlackJackPlayer Team(string name)
    {
        FieldInfo f = typeof(BlackJackFSM).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        return ((List<BlackJackPlayer>)f.GetValue(Fsm))[0];
    }
    static BlackJackPlayer Jack { get { return Team("myTeam"); } }
    static BlackJackPlayer Foe { get { return Team("oppoTeam"); } }

    static void Until(BlackJackFSM.BJState s, int frames = 900)
    {
        TestGame.RunUntil(() => GameObject.Find("BlackJackFSM") != null && Fsm.CurrentState == s, frames);
    }

    static bool HeartLevelComplete(int level)
    {
        return SaveSystem.Instance.mapProgress.First(m => m.id == MapManager.MAPS.Heart).IsLevelComplete(level);
    }

    // A player past the tutorial who has won h0 and h1 (save edited with the given extra
    // changes), in node h2's battle (Heart soldiers of 60 hearts and 15 damage, a shuffled deck;
    // Jack's sword does 25). The deal starts with the given values: Jack, foe, Jack, foe, then the
    // next draws in order.
    static void StartH2Battle(int[] top, params string[] replacements)
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        string save = File.ReadAllText(path);
        save = Regex.Replace(save, "mapTutorialStatus=\"\\w+\"", "mapTutorialStatus=\"Complete\"");
        save = Regex.Replace(save, "(<map id=\"Heart\"[^>]*)progress=\"\\d+\" completion=\"\\d+\"", "${1}progress=\"7\" completion=\"3\"");
        for (int i = 0; i < replacements.Length; i += 2) save = Regex.Replace(save, replacements[i], replacements[i + 1]);
        File.WriteAllText(path, save);
        TestGame.Restart();
        EnterBattle("h2", top);
    }

    // From the map, the node's battle with the deal starting as StartH2Battle's.
    static void EnterBattle(string node, int[] top)
    {
        TestGame.Run("touch Node-" + node);
        Until(BlackJackFSM.BJState.BJS_InitialDeal);
        DeckManager deck = GameObject.FindGameObjectWithTag("DeckManager").GetComponent<DeckManager>();
        for (int i = top.Length - 1; i >= 0; --i)
            deck.ReplaceCardAtTop(new Card { suit = "S", val = top[i], split = top[i], tex = "Cards/S_" + top[i] });
        YourTurn();
    }

    // Wins the node's one-wave battle from the map by play: the foe on its last hearts, Jack's 20
    // stands against its 17 (a hit busts it); then on from the results.
    internal static void WinByPlay(string node)
    {
        EnterBattle(node, new[] { 10, 10, 10, 7, 10 });
        Foe.Health = 10;
        Tap("Button_Stay");
        TestGame.RunUntil(() => TestGame.Shows("ResultsContinue"), 900);
        TestGame.Run("frames 90", "press ResultsContinue");
    }

    // Back to the player's turn, once the button bar is up.
    static void YourTurn(int frames = 900)
    {
        Until(BlackJackFSM.BJState.BJS_YourTurn, frames);
        TestGame.Run("frames 10");
    }

    static bool Offered(string button) { return GameObject.Find(button).renderer.enabled; }

    // Touches battle buttons (or drags), each given a moment to act.
    static void Tap(params string[] commands)
    {
        foreach (string c in commands) TestGame.Run(c.StartsWith("drag") ? c : "touch " + c, "frames 10");
    }

    [Fact]
    public void TheH0TutorialBattlePlayedThroughTapsShowsVictoryAndSavesTheNodeComplete()
    {
        TestGame.Start();
        TestGame.Run("touch Node-h0");
        TestGame.RunUntil(() => TestGame.Shows("SkipButton"), 300);
        TestGame.Run("press SkipButton");
        TestGame.RunUntil(() => TestGame.Shows("AdvanceDialogButton"), 300);
        TestGame.Run("press AdvanceDialogButton", "frames 10", "press AdvanceDialogButton", "frames 60",
                     "press TutorialButtonYes", "frames 30", "press AdvanceDialogButton", "frames 30",
                     "touch Button_Hit", "frames 60", "touch Button_Stay", "frames 400",
                     "touch Button_Split", "frames 200", "touch Button_Stay", "frames 60",
                     "touch Button_Hit", "frames 60", "touch Button_Stay", "frames 500",
                     "touch Button_Double", "frames 60", "touch Button_Stay");
        TestGame.RunUntil(() => TestGame.Shows("ResultsContinue"), 900);
        Assert.True(TestGame.Shows("ResultsHeaderWin"), TestGame.Screen());
        Assert.False(TestGame.Shows("ResultsHeaderLose"));
        TestGame.Run("frames 90", "press ResultsContinue");
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap", 600);

        TestGame.Restart();
        Assert.True(HeartLevelComplete(0));
        Assert.False(HeartLevelComplete(1));
        Assert.Equal(70, SaveSystem.Instance.Money);
        Assert.Equal(SaveSystem.MapTutorialStatus.GoToNode1, SaveSystem.Instance.mapTutorialStatus);
    }

    // Hide, then keeping the tutorial, brings the dialog back with the current step's line.
    [Fact]
    public void KeepingTheTutorialAfterHideShowsTheCurrentStepAgain()
    {
        TestGame.Start();
        TestGame.Run("touch Node-h0");
        TestGame.PressWhenShown("SkipButton", 0);
        TestGame.PressWhenShown("AdvanceDialogButton");
        TestGame.Run("press AdvanceDialogButton", "frames 60", "press TutorialButtonYes", "frames 30");
        string line = TestGame.Text("ChatText");
        TestGame.PressWhenShown("TutorialButtonHide", 30);
        TestGame.PressWhenShown("TutorialSkipNoButton", 30);
        Assert.True(TestGame.Shows("ChatText") && TestGame.Shows("AdvanceDialogButton"), TestGame.Screen());
        Assert.Equal(line, TestGame.Text("ChatText"));
    }

    // An ace counts 11 unless that busts the hand, each ace on its own; a spell's card adds its
    // value but is no dealt card.
    [Fact]
    public void HandTotalsCountAcesAsOneOnlyWhileElevenWouldBust()
    {
        TestGame.Start(false);
        int[][] hands = { new[] { 11, 6 }, new[] { 11, 6, 9 }, new[] { 11, 11 }, new[] { 11, 11, 9 }, new[] { 11, 11, 10, 10 }, new[] { 10, 5, 6 } };
        int[] totals = { 17, 16, 12, 21, 22, 21 };
        for (int i = 0; i < hands.Length; ++i)
        {
            Hand h = new Hand(Vector3.zero, false);
            foreach (int v in hands[i]) h.AddCard(new Card { suit = "H", val = v, split = v });
            Assert.Equal(totals[i], h.GetTotal(false));
            Assert.False(h.IsBlackJack());
        }
        Hand bj = new Hand(Vector3.zero, false);
        bj.AddCard(new Card { suit = "H", val = 11, split = 1 });
        bj.AddCard(new Card { suit = "H", val = 10, split = 13 });
        Assert.True(bj.IsBlackJack());
        bj.AddCard(new Card { suit = "M", val = -3, addable = false });
        Assert.Equal(18, bj.GetTotal(false));
        Assert.Equal(21, bj.GetTotal(true));
        Assert.Equal(2, bj.GetNumAddableCards());
    }

    // A natural 21 beats a 21 of three cards: the foe hits to a tie and still takes Jack's blow.
    [Fact]
    public void ABlackjackBeatsAThreeCardTwentyOneAndDealsTheWeaponDamage()
    {
        StartH2Battle(new[] { 11, 10, 10, 5, 6 });
        Assert.True(Jack.IsBlackJack(BlackJackPlayer.PlayerHand.MainHand));
        Tap("Button_Stay");
        TestGame.RunUntil(() => Foe.Health < 60 || Jack.Health < 100, 900);
        Assert.Equal(21, Foe.GetActiveHandTotal());
        Assert.Equal(3, Foe.GetActiveHandCards().Count);
        Assert.Equal(35, Foe.Health);
        Assert.Equal(100, Jack.Health);
    }

    // Jack in the iron breastplate (armor 5 of 100) with a shield potion (a quarter off, three
    // defends) defends a 16 against the foe's 20: the foe's 15 damage is cut by both, and the
    // defend charge is used.
    [Fact]
    public void ADefendedLostHandTakesDamageCutByArmorAndShieldAndUsesADefend()
    {
        StartH2Battle(new[] { 10, 10, 6, 10 },
                      "name=\"ChestJ_00_Name\" />\\s*<item slot=\"Leg\"", "name=\"Chest_ArmorDefault_Name\" /><item slot=\"Leg\"",
                      "(<item slot=\"Weapon\"[^>]*>)", "$1<item slot=\"Consumable\" name=\"Potion_Shield_Name\" />",
                      "<consumableInventory />", "<consumableInventory><item name=\"Potion_Shield_Name\" amount=\"1\" /></consumableInventory>",
                      "numDefends=\"0\"", "numDefends=\"3\"");
        Tap("Button_Defend");
        TestGame.RunUntil(() => Foe.Health < 60 || Jack.Health < 100, 900);
        Assert.Equal(100 - 15 * 0.95f * 0.75f, Jack.Health, 3);
        Assert.Equal(60, Foe.Health);
        Assert.Equal(2, SaveSystem.Instance.characterSaveData.numDefends);
    }

    // Split 8s: each hand gets a second card and there is no second split; the main hand doubles
    // down on 11 (one card, then play moves to the split hand); won, the doubled hand hits twice
    // as hard.
    [Fact]
    public void SplitThenDoubleDownDealsOneCardPerHandAndTheDoubledWinDoesTwiceTheDamage()
    {
        StartH2Battle(new[] { 8, 10, 8, 7, 3, 10, 10, 10, 10 });
        Assert.True(Offered("Button_Split"));
        Tap("Button_Split");
        YourTurn();
        Assert.Equal(11, Jack.GetHandTotal(BlackJackPlayer.PlayerHand.MainHand));
        Assert.Equal(18, Jack.GetHandTotal(BlackJackPlayer.PlayerHand.SplitHand));
        Assert.False(Offered("Button_Split"));
        Tap("Button_Double");
        YourTurn();
        Assert.Equal(21, Jack.GetHandTotal(BlackJackPlayer.PlayerHand.MainHand));
        Assert.True(Jack.IsDoubledDown(BlackJackPlayer.PlayerHand.MainHand));
        Assert.Equal(2, Jack.GetActiveHandCards().Count);
        Assert.Equal(18, Jack.GetActiveHandTotal());
        Tap("Button_Stay");
        TestGame.RunUntil(() => Foe.Health < 60 || Jack.Health < 100, 900);
        Assert.Equal(10, Foe.Health);
        Assert.Equal(100, Jack.Health);
    }

    // A and 6 is no pair to split, three cards no hand to double (those buttons are not offered);
    // the Undo spell, cast through the magic menu, takes the last hit back onto the deck, so the
    // next hit draws it again; the cast uses one spell of the inventory.
    [Fact]
    public void OnlyPairsSplitOnlyTwoCardsDoubleAndAnUndoneHitGoesBackOnTopOfTheDeck()
    {
        StartH2Battle(new[] { 11, 10, 6, 10, 9, 2 },
                      "<spellInventory />", "<spellInventory><item name=\"UndoHit\" amount=\"2\" /></spellInventory>",
                      "<equippedSpells />", "<equippedSpells><spell ID=\"UndoHit\" /></equippedSpells>");
        Assert.Equal(17, Jack.GetActiveHandTotal());
        Assert.False(Jack.CanUndoLastHit());
        Assert.False(Offered("Button_Split"));
        Assert.True(Offered("Button_Double"));
        Tap("Button_Hit");
        YourTurn();
        Assert.Equal(16, Jack.GetActiveHandTotal());
        Assert.False(Offered("Button_Double"));
        Tap("Button_Magic", "Button_UndoHit", "drag 512 500 512 200");
        YourTurn();
        Assert.Equal(17, Jack.GetActiveHandTotal());
        Assert.Equal(1, SaveSystem.Instance.GetSpellAmount("UndoHit"));
        Tap("Button_Hit");
        YourTurn();
        Assert.Equal(new[] { 11, 6, 9 }, Jack.GetActiveHandCards().Select(c => c.val));
    }

    // The deck file's standard deck deals 52 different cards; a peek leaves the card on top; the
    // dealt cards go to the discard pile, which is shuffled back in when the deck runs out (a
    // spell's card is not kept).
    [Fact]
    public void TheDeckDealsEveryCardOnceAndReshufflesTheReturnedCardsWhenEmpty()
    {
        StartH2Battle(new int[0]);
        DeckManager dm = new GameObject("TestDeckManager").AddComponent<DeckManager>();
        TestGame.RunUntil(() => dm.Loaded(), 10);
        dm.SetActiveDeck(DeckManager.DeckType.DT_Standard52);
        Card peeked = dm.GetCardFromDeck(false);
        Assert.Same(peeked, dm.GetCardFromDeck(true));
        List<Card> dealt = new List<Card> { peeked };
        for (Card c; (c = dm.GetCardFromDeck(true)) != null; ) dealt.Add(c);
        Assert.Equal(52, dealt.Select(c => c.tex).Distinct().Count());
        Assert.Equal(52, dealt.Count);

        dm.ReturnCardsToDeck(dealt.Concat(new[] { new Card { val = 1, addable = false } }).ToList());
        peeked = dm.GetCardFromDeck(false);
        Assert.Same(peeked, dm.GetCardFromDeck(true));
        List<Card> again = new List<Card> { peeked };
        for (Card c; (c = dm.GetCardFromDeck(true)) != null; ) again.Add(c);
        Assert.Equal(dealt.OrderBy(c => c.tex), again.OrderBy(c => c.tex));
        Assert.NotEqual(dealt, again);
    }

    // Jack on his last hearts loses a hand: the bottled fairy is offered; bought, it costs 50
    // coins (saved), revives Jack and the battle goes on.
    [Fact]
    public void LosingTheBattleOffersTheBottledFairyWhichRevivesJackForItsPrice()
    {
        StartH2Battle(new[] { 10, 10, 7, 10 }, "money=\"\\d+\"", "money=\"120\"", "<Money>\\d+</Money>", "<Money>120</Money>");
        BlackJackPlayer jack = Jack;
        jack.Health = 10;
        Tap("Button_Stay");
        TestGame.RunUntil(() => TestGame.Shows("BottledFairyPurchaseButton"), 900);
        Assert.Equal(0, jack.Health);
        TestGame.Run("frames 60", "press BottledFairyPurchaseButton");
        YourTurn(1500);
        Assert.Same(jack, Jack);
        Assert.True(jack.Health > 0);
        Assert.Equal(70, SaveSystem.Instance.Money);
        Assert.Contains("<Money>70</Money>", TestGame.SaveText());
        Assert.False(TestGame.Shows("ResultsHeaderLose"));
    }

    // The exit popup blocks the battle's buttons; leaving goes back to the map with the node not
    // won and no coins given.
    [Fact]
    public void LeavingThroughTheExitPopupReturnsToTheMapWithoutWinningTheNode()
    {
        StartH2Battle(new[] { 10, 10, 2, 10 });
        Tap("Button_Exit");
        Assert.True(TestGame.Shows("ExitCombatOKButton"), TestGame.Screen());
        Tap("Button_Hit");
        Assert.Equal(2, Jack.GetActiveHandCards().Count);
        int money = SaveSystem.Instance.Money;
        TestGame.Run("press ExitCombatOKButton");
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapOptionsButton"), 600);
        Assert.False(HeartLevelComplete(2));
        Assert.Equal(money, SaveSystem.Instance.Money);
    }
}
