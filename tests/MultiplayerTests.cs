using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MultiplayerTests
{
    readonly ITestOutputHelper output;
    public MultiplayerTests(ITestOutputHelper o) { output = o; }

    static BlackJackFSM Fsm { get { GameObject go = GameObject.Find("BlackJackFSM"); return go == null ? null : go.GetComponent<BlackJackFSM>(); } }

    static BlackJackPlayer Team(string name)
    {
        FieldInfo f = typeof(BlackJackFSM).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        return ((List<BlackJackPlayer>)f.GetValue(Fsm))[0];
    }
    static BlackJackPlayer Me() { return Team("myTeam"); }
    static BlackJackPlayer Foe() { return Team("oppoTeam"); }

    static void StartPastTutorial()
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "mapTutorialStatus=\"\\w+\"", "mapTutorialStatus=\"Complete\""));
        TestGame.Restart();
    }

    [Fact]
    public void Explore()
    {
        try
        {
            StartPastTutorial();
            TestGame.Run("press MapMultiplayerButton");
            TestGame.RunUntil(() => TestGame.Shows("MPLobbyCreateMatch"), 600);
            TestGame.Run("press MPLobbyCreateMatch", "frames 20", "press MPLobbyCMRandomButton");
            TestGame.RunUntil(() => TestGame.Shows("CCMPExitButton"), 600);
            TestGame.Run("frames 250", "press CCMPExitButton", "frames 20", "press CCMPConfirmButton");
            TestGame.RunUntil(() => TestGame.Shows("MPMessageBoxButton"), 900);
            output.WriteLine(TestGame.Screen());
            GameCenterBinding.localPlayerId = "player2";
            TestGame.Run("frames 30", "press MPMessageBoxButton", "frames 30");
            output.WriteLine(TestGame.Screen());
            TestGame.Run("press MPLobbyCreateMatch", "frames 20");
            output.WriteLine(TestGame.Screen());
            TestGame.Run("press MPLobbyCMRandomButton");
            TestGame.RunUntil(() => TestGame.Shows("CCMPExitButton"), 600);
            TestGame.Run("frames 250", "press CCMPExitButton", "frames 20", "press CCMPConfirmButton");
            TestGame.RunUntil(() => Fsm != null, 900);
            BlackJackFSM.BJState last = BlackJackFSM.BJState.BJS_Preload;
            for (int i = 0; i < 900; i++)
            {
                EngineHost.Frame();
                if (Fsm.CurrentState != last) { last = Fsm.CurrentState; output.WriteLine(i + " " + last); }
                if (last == BlackJackFSM.BJState.BJS_YourTurn) break;
            }
            output.WriteLine(TestGame.Screen());
            int hits = 0;
            for (int i = 0; i < 900 && Fsm.CurrentState != BlackJackFSM.BJState.BJS_MPSubmitPopupWait; i++)
            {
                if (Fsm.CurrentState == BlackJackFSM.BJState.BJS_YourTurn) TestGame.Run(hits++ == 0 ? "touch Button_Hit" : "touch Button_Stay");
                EngineHost.Frame();
                if (Fsm.CurrentState != last) { last = Fsm.CurrentState; output.WriteLine(i + " " + last); }
            }
            output.WriteLine(TestGame.Screen());
            TestGame.Run("type MPSubmitTextField Good luck!", "press MPSubmitButton");
            for (int i = 0; i < 900 && Fsm != null; i++)
            {
                EngineHost.Frame();
                if (Fsm != null && Fsm.CurrentState != last) { last = Fsm.CurrentState; output.WriteLine(i + " " + last); }
            }
            output.WriteLine(TestGame.Screen());
            output.WriteLine(string.Join(",", Foe().GetActiveHandCards().Select(c => c.tex)) + " / me " + string.Join(",", Me().GetActiveHandCards().Select(c => c.tex)));
            TestGame.Run("key Escape", "frames 30", "press ExitCombatOKButton");
            TestGame.RunUntil(() => TestGame.Shows("MapMultiplayerButton"), 900);
            GameCenterBinding.localPlayerId = "player1";
            TestGame.Run("frames 60", "press MapMultiplayerButton");
            TestGame.RunUntil(() => TestGame.Shows("playerTurn0"), 600);
            output.WriteLine(TestGame.Screen());
            TestGame.Run("press playerTurn0");
            TestGame.RunUntil(() => Fsm != null, 900);
            last = BlackJackFSM.BJState.BJS_Preload;
            for (int i = 0; i < 1500; i++)
            {
                EngineHost.Frame();
                if (Fsm.CurrentState != last) { last = Fsm.CurrentState; output.WriteLine(i + " " + last); }
                if (last == BlackJackFSM.BJState.BJS_YourTurn) break;
                if (last == BlackJackFSM.BJState.BJS_CombatDialogWait && TestGame.Shows("AdvanceDialogButton")) TestGame.Run("press AdvanceDialogButton");
            }
            output.WriteLine(string.Join(",", Foe().GetActiveHandCards().Select(c => c.tex)) + " / me " + string.Join(",", Me().GetActiveHandCards().Select(c => c.tex)));
            output.WriteLine(TestGame.Screen());
        }
        finally
        {
            GameCenterBinding.localPlayerId = "player1";
        }
    }
}
