using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Turn-based matches between two local players (GameCenterBinding.localPlayerId switches who is
// signed in), from the map's Multiplayer button through the lobby, the loadout and the battle.
public class MultiplayerTests
{
    static BlackJackFSM Fsm { get { GameObject go = GameObject.Find("BlackJackFSM"); return go == null ? null : go.GetComponent<BlackJackFSM>(); } }
    static bool In(BlackJackFSM.BJState s) { return Fsm != null && Fsm.CurrentState == s; }
    static BlackJackPlayer Front(string team)
    {
        return ((List<BlackJackPlayer>)typeof(BlackJackFSM).GetField(team, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Fsm))[0];
    }
    static string Hand(string team) { return string.Join(",", Front(team).GetActiveHandCards().Select(c => c.tex)); }

    // player1, past the tutorial (the save edited with the given extra changes), in the lobby.
    static void StartInLobby(params string[] replacements)
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        string save = Regex.Replace(File.ReadAllText(path), "mapTutorialStatus=\"\\w+\"", "mapTutorialStatus=\"Complete\"");
        for (int i = 0; i < replacements.Length; i += 2) save = Regex.Replace(save, replacements[i], replacements[i + 1]);
        File.WriteAllText(path, save);
        TestGame.Restart();
        Lobby();
    }

    static void Lobby()
    {
        TestGame.Run("press MapMultiplayerButton");
        TestGame.RunUntil(() => TestGame.Shows("MPLobbyCreateMatch"), 600);
    }

    // Create match, random opponent, then the loadout confirmed.
    static void CreateRandomMatch()
    {
        TestGame.Run("press MPLobbyCreateMatch", "frames 20", "press MPLobbyCMRandomButton");
        TestGame.RunUntil(() => TestGame.Shows("CCMPExitButton"), 600);
        TestGame.Run("frames 250", "press CCMPExitButton", "frames 20", "press CCMPConfirmButton");
    }

    // player1 makes a match with an open seat; player2 takes it and is in the battle.
    static void Player2JoinsPlayer1sMatch()
    {
        StartInLobby();
        CreateRandomMatch();
        TestGame.RunUntil(() => TestGame.Shows("MPMessageBoxButton") && TestGame.Shows("oppTurn0"), 900);
        GameCenterBinding.localPlayerId = "player2";
        TestGame.Run("frames 30", "press MPMessageBoxButton", "frames 30");
        CreateRandomMatch();
        TestGame.RunUntil(() => Fsm != null, 900);
    }

    // Dialogs advanced; on the live turn the given button first if it is up, then stays.
    static void PlayUntil(BlackJackFSM.BJState target, string first = "Button_Stay")
    {
        for (int i = 0; i < 4000 && !In(target); i++)
        {
            if (In(BlackJackFSM.BJState.BJS_YourTurn) && GameObject.Find("Button_Stay").collider.enabled)
            {
                TestGame.Run("touch " + (GameObject.Find(first).collider.enabled ? first : "Button_Stay"));
                first = "Button_Stay";
            }
            else if (TestGame.Shows("AdvanceDialogButton")) TestGame.Run("press AdvanceDialogButton");
            EngineHost.Frame();
        }
        Assert.True(In(target), "not in " + target + "\n" + TestGame.Screen());
    }

    static void Send(string message)
    {
        TestGame.Run("type MPSubmitTextField " + message, "press MPSubmitButton");
        TestGame.RunUntil(() => In(BlackJackFSM.BJState.BJS_MPWaitForResponse), 60);
    }

    // player2 answers player1's new match (player1's loadout and deck) with a double down (its turn
    // ends by itself) and a message; player1 finds it under "Your Turn", sees the message, watches
    // player2's cards and moves again and plays on; player1's turn sent, the battle left waiting
    // stays until player2 is signed in, then reloads and shows player1's message.
    [Fact]
    public void AMatchCreatedByOnePlayerAndAnsweredByTheOtherCarriesEachTurnAndMessageAcross()
    {
        try
        {
            Player2JoinsPlayer1sMatch();
            PlayUntil(BlackJackFSM.BJState.BJS_MPSubmitPopupWait, "Button_Double");
            Assert.False(TestGame.Shows("MPLobbyCreateMatch"), TestGame.Screen());
            string p2Hand = Hand("myTeam"), p2FoeHand = Hand("oppoTeam");
            Send("Good luck!");

            TestGame.Run("key Escape", "frames 30", "press ExitCombatOKButton");
            TestGame.RunUntil(() => TestGame.Shows("MapMultiplayerButton"), 900);
            GameCenterBinding.localPlayerId = "player1";
            TestGame.Run("frames 60");
            Lobby();
            TestGame.RunUntil(() => TestGame.Shows("playerTurn0"), 300);
            Assert.False(TestGame.Shows("oppTurn0"));
            TestGame.Run("press playerTurn0");
            TestGame.RunUntil(() => TestGame.Screen().Contains("\"Good luck!\""), 900);
            PlayUntil(BlackJackFSM.BJState.BJS_YourTurn);
            Assert.Equal(p2Hand, Hand("oppoTeam"));
            Assert.Equal(p2FoeHand, Hand("myTeam"));

            PlayUntil(BlackJackFSM.BJState.BJS_MPSubmitPopupWait);
            Send("Your go");
            TestGame.Run("frames 500");
            Assert.True(In(BlackJackFSM.BJState.BJS_MPWaitForResponse));
            GameCenterBinding.localPlayerId = "player2";
            TestGame.RunUntil(() => TestGame.Screen().Contains("\"Your go\""), 1200);
        }
        finally
        {
            GameCenterBinding.localPlayerId = "player1";
        }
    }

    // A won match ends: the results show the win, and the lobby lists it under "Completed" for the
    // winner and the loser, in no other section.
    [Fact]
    public void AWonMatchShowsItsResultsAndIsListedAsCompletedForBothPlayers()
    {
        try
        {
            Player2JoinsPlayer1sMatch();
            TuneMenu.Instance.autoWin = true;
            TestGame.RunUntil(() => TestGame.Shows("ResultsContinue"), 1500);
            Assert.True(TestGame.Shows("ResultsHeaderWin"), TestGame.Screen());
            TestGame.Run("frames 90", "press ResultsContinue");
            foreach (string player in new[] { "player2", "player1" })
            {
                TestGame.RunUntil(() => TestGame.Shows("MapMultiplayerButton"), 900);
                GameCenterBinding.localPlayerId = player;
                TestGame.Run("frames 120");
                Lobby();
                TestGame.RunUntil(() => TestGame.Shows("complete0"), 300);
                Assert.False(TestGame.Shows("playerTurn0") || TestGame.Shows("oppTurn0"), TestGame.Screen());
                TestGame.Run("press MPLobbyExitButton");
            }
        }
        finally
        {
            GameCenterBinding.localPlayerId = "player1";
        }
    }

    // A match played to its end (both on their last heart from player2's first deal, so player1's
    // reply ends it), then opened again twice by each player: each replay ends on that player's
    // result, and the stored match stays as it was.
    [Fact]
    public void ACompletedMatchOpenedAgainByEitherPlayerShowsItsResultAndStaysAsItWas()
    {
        try
        {
            Player2JoinsPlayer1sMatch();
            TestGame.RunUntil(() => In(BlackJackFSM.BJState.BJS_InitialDeal), 900);
            // A deal that no push can leave undecided: player2 stands on 20, player1 on 17.
            Deck deck = (Deck)typeof(BlackJackFSM).GetField("mpDeck", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Fsm);
            foreach (int val in new[] { 7, 10, 10, 10 })
                deck.ReplaceCardAtTop(new Card { suit = "S", val = val, split = val, tex = "Cards/S_" + val });
            Front("myTeam").Health = Front("oppoTeam").Health = 1;
            PlayUntil(BlackJackFSM.BJState.BJS_MPSubmitPopupWait);
            Send("Last heart");
            TestGame.Run("key Escape", "frames 30", "press ExitCombatOKButton");
            string file = null, stored = null, loser = null;
            foreach (string player in new[] { "player1", "player1", "player2", "player1", "player2" })
            {
                TestGame.RunUntil(() => TestGame.Shows("MapMultiplayerButton"), 900);
                GameCenterBinding.localPlayerId = player;
                TestGame.Run("frames 120");
                Lobby();
                TestGame.PressWhenShown(file == null ? "playerTurn0" : "complete0");
                PlayUntil(BlackJackFSM.BJState.BJS_ShowResultsWaitingToContinue);
                TestGame.RunUntil(() => TestGame.Shows("ResultsContinue"), 300);
                loser = loser ?? (TestGame.Shows("ResultsHeaderLose") ? "player1" : "player2");
                Assert.True(TestGame.Shows(player == loser ? "ResultsHeaderLose" : "ResultsHeaderWin"), player + "\n" + TestGame.Screen());
                file = file ?? Directory.GetFiles(Path.Combine(TestGame.SaveFolder, "GameCenter"), "0*.xml").Single();
                stored = stored ?? File.ReadAllText(file);
                Assert.Equal(stored, File.ReadAllText(file));
                TestGame.Run("frames 90", "press ResultsContinue");
            }
        }
        finally
        {
            GameCenterBinding.localPlayerId = "player1";
        }
    }

    // A turn sent while another player is signed in is refused: the lobby says so, and the match
    // still waits on player2.
    [Fact]
    public void ATurnSentWhenItIsNotTheSignedInPlayersTurnIsRefusedAndTheTurnStays()
    {
        try
        {
            Player2JoinsPlayer1sMatch();
            PlayUntil(BlackJackFSM.BJState.BJS_MPSubmitPopupWait);
            GameCenterBinding.localPlayerId = "player1";
            TestGame.Run("press MPSubmitButton");
            TestGame.RunUntil(() => TestGame.Shows("oppTurn0") && TestGame.Shows("MPMessageBoxLabel"), 900);
            Assert.Equal("It is not the local player's turn.", UIManager.Instance.GetUILabel("MPMessageBoxLabel").content.text);
            Assert.False(TestGame.Shows("playerTurn0"));
        }
        finally
        {
            GameCenterBinding.localPlayerId = "player1";
        }
    }

    // A match still waiting for its opponent, picked again after each notice is closed: the notice
    // comes back each time, and closing it leaves the lobby ready for the next pick.
    [Fact]
    public void AWaitingMatchPickedAgainAfterItsNoticeIsClosedShowsTheNoticeEachTime()
    {
        StartInLobby();
        CreateRandomMatch();
        TestGame.RunUntil(() => TestGame.Shows("MPMessageBoxButton") && TestGame.Shows("oppTurn0"), 900);
        TestGame.Run("frames 30", "press MPMessageBoxButton", "frames 60");
        for (int i = 0; i < 3; i++)
        {
            TestGame.Press("oppTurn0", 30);
            Assert.Equal("Waiting on the other player.", TestGame.Text("MPMessageBoxLabel"));
            TestGame.Press("MPMessageBoxButton", 60);
        }
    }

    // Jack's helmet and chest in the save are no longer in the catalogue: the match is still made,
    // his snapshot counting them as no helmet and no chest.
    [Fact]
    public void AMatchIsMadeWhenTheEquippedArmourIsMissingFromTheCatalogue()
    {
        StartInLobby("HelmJ_00_Name", "Helm_Retired_Name", "ChestJ_00_Name", "Chest_Retired_Name");
        CreateRandomMatch();
        TestGame.RunUntil(() => TestGame.Shows("MPMessageBoxButton") && TestGame.Shows("oppTurn0"), 900);
    }

    // Once the match is made, the map's store is the plain store again: its exit button, not the
    // match's loadout button.
    [Fact]
    public void AfterCreatingAMatchTheMapsStoreNoLongerSetsUpAMatch()
    {
        StartInLobby();
        CreateRandomMatch();
        TestGame.RunUntil(() => TestGame.Shows("MPMessageBoxButton"), 900);
        TestGame.Run("frames 30", "press MPMessageBoxButton", "frames 30", "press MPLobbyExitButton");
        TestGame.RunUntil(() => TestGame.Shows("MapShopButton"), 900);
        TestGame.Run("frames 120", "press MapShopButton");
        TestGame.RunUntil(() => TestGame.Shows("CCCharacterButton"), 600);
        Assert.True(TestGame.Shows("CCExitButton") && !TestGame.Shows("CCMPExitButton"), TestGame.Screen());
    }
}
