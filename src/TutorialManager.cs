using System.Collections.Generic;

/// <summary>
/// Tutorial progress outside the battle state machine: which battle is a tutorial (node h0 while
/// the map tutorial is at its first battle; node h1 until the store tutorial it leads to is done),
/// the yes/no answer to the first line, hiding or skipping, and the one-off tutorials kept as bits
/// of SaveSystem.TutorialState.
/// </summary>
public sealed class TutorialManager
{
	private static volatile TutorialManager m_Instance;
	private static object syncLock = new object();

	public static TutorialManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new TutorialManager();
				}
				return m_Instance;
			}
		}
	}

	public enum TutorialDialogStates
	{
		No,
		Yes
	}

	/// <summary>
	/// Bits of SaveSystem.TutorialState; TriggerTutorial holds the one to show next on the map.
	/// </summary>
	public enum TutorialID
	{
		Dismount = 1,
		Disinherit = 4
	}

	private static readonly string[] Level2Magic = { "HitPlusOne", "OppHitMinusThree", "HitMinusThree" };

	private BlackJackFSM fsm;
	private bool hidden;

	public bool IsSkipPressed { get; set; }
	public bool IsStoreHidden { get; set; }
	public uint TriggerTutorial { get; set; }
	public CharacterCreateUI StoreScene { get; set; }

	public bool IsHidden
	{
		get { return hidden; }
	}

	private TutorialManager()
	{
	}

	public bool IsFirstTutorial()
	{
		return SaveSystem.Instance.curMapNode == "h0" && SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Battle;
	}

	public bool IsMagicTutorial()
	{
		return SaveSystem.Instance.curMapNode == "h1" && !IsTutorialComplete((uint)TutorialID.Dismount);
	}

	public bool IsTutorial()
	{
		return IsFirstTutorial() || IsMagicTutorial();
	}

	public void StartNewBattle(BlackJackFSM battle)
	{
		fsm = battle;
		hidden = false;
		IsSkipPressed = false;
	}

	/// <summary>
	/// The magic tutorial's spells, cast from their charges rather than the inventory.
	/// </summary>
	public void EquipLevel2Magic(ref List<BlackJackPlayer> team)
	{
		foreach (string id in Level2Magic)
		{
			Spell spell = SpellManager.Instance.GetSpellCopy(id);
			spell.Init(team[0]);
			team[0].equippedSpells.Add(new KeyValuePair<Spell, AISpellData>(spell, null));
		}
	}

	/// <summary>
	/// The answer to the first tutorial line: yes goes on to the overview, no plays the battle
	/// without the tutorial.
	/// </summary>
	public void SetFSMStartDialog(TutorialDialogStates answer)
	{
		if (fsm == null) return;
		if (answer == TutorialDialogStates.Yes)
		{
			fsm.SetTutorialState(BlackJackFSM.TutorialState.Overview);
		}
		else
		{
			SetHidden(true);
			UIManager.Instance.UnloadScene("TutorialDialog");
			fsm.ResetTutorialState(BlackJackFSM.TutorialState.None);
		}
	}

	public void SetHidden(bool val)
	{
		hidden = val;
	}

	public void SetStoreHidden(bool val)
	{
		IsStoreHidden = val;
	}

	public bool IsTutorialComplete(uint id)
	{
		return (SaveSystem.Instance.TutorialState & id) == id;
	}

	public void SetTutorialComplete(uint id)
	{
		SaveSystem.Instance.TutorialState |= id;
		SaveSystem.Instance.Save();
	}

	public void ResetTriggerTutorial()
	{
		TriggerTutorial = 0;
	}

	/// <summary>
	/// Frees the spell slots before the store tutorial has a spell bought and equipped.
	/// </summary>
	public void ResetMagicForStoreTutorial()
	{
		foreach (string spellName in new List<string>(SaveSystem.Instance.characterSaveData.GetEquippedSpellNames()))
		{
			SaveSystem.Instance.UnequipSpell(spellName);
		}
		SaveSystem.Instance.Save();
	}
}
