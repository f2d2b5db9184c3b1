using System.Collections.Generic;

/// <summary>
/// One wave of enemies in a single-player battle; BlackJackFSM fills it as the wave's NPCs load and
/// moves its players into the opposing team when the wave comes up.
/// </summary>
public class BattleWave
{
    public List<BlackJackPlayer> players = new List<BlackJackPlayer>();
}
