// The battle scene ("battleScene") and the prefabs the battle loads: Jack and the enemies with
// their animation clips (the lengths the battle waits on), battle buttons, health bar, head bust,
// hand gem, weapons, backgrounds and effects, built for the host. Art stays blank.
using UnityEngine;

namespace Host
{
	public static partial class SceneTable
	{
		// A named node under parent; a blank renderer if drawn, a box collider the size of its scale if tapped.
		static GameObject BNode(string name, GameObject parent, float x, float y, float z, bool drawn = true, bool tapped = false)
		{
			GameObject go = Obj(name, parent, x, y, z);
			if (drawn)
				go.AddComponent<MeshRenderer>();
			if (tapped)
				go.AddComponent<BoxCollider>();
			return go;
		}

		// A character model: Animation with its clips (the first, idle, loops), CharacterTriggers beside
		// it to take the clips' events, and the nodes effects are placed on.
		static GameObject BCharacter(string name, string idle, string[] clips, float[] lengths)
		{
			GameObject go = BNode(name, null, 0f, 0f, 0f, false);
			Animation anim = go.AddComponent<Animation>();
			AnimationClip idleClip = new AnimationClip { name = idle, length = 1f, wrapMode = WrapMode.Loop };
			anim.AddClip(idleClip, idle);
			for (int i = 0; i < clips.Length; i++)
				anim.AddClip(new AnimationClip { name = clips[i], length = lengths[i] }, clips[i]);
			go.AddComponent<CharacterTriggers>();
			BNode("midsectionNode", go, 0f, 1f, 0f, false);
			BNode("topNode", go, 0f, 2f, 0f, false);
			BNode("weapon", go, 0.6f, 1f, 0f, false);
			return go;
		}

		static void BBlank(params string[] paths)
		{
			foreach (string path in paths)
			{
				string p = path;
				Prefabs[p] = () => BNode(p.Substring(p.LastIndexOf('/') + 1), null, 0f, 0f, 0f);
			}
		}

		static partial void RegisterBattle()
		{
			Scenes["battleScene"] = () =>
			{
				Cam("Main Camera", 0f, 0f, 5f, 0f).tag = "MainCamera";
				BNode("DeckManager", null, 0f, 0f, 0f, false).AddComponent<DeckManager>().gameObject.tag = "DeckManager";
				// A tap on the table hits, a swipe across it stands: it lies behind everything else, in the
				// band of the cards (screen y 131 to 361), clear of every battle dialog's and popup's buttons.
				BNode("SwipeAndTapHandler", null, 0f, 1.8f, 5f, false, true).transform.localScale = new Vector3(14f, 3f, 0.1f);
				// The deck: each card is a copy of it; its face takes the second material.
				GameObject template = BNode("TemplateCard", null, 0f, 2.6f, 0f, false);
				GameObject face = BNode("heartAce", BNode("centerBone", template, 0f, 0f, 0f, false), 0f, 0f, 0f);
				face.renderer.materials = new Material[] { new Material((Shader)null), new Material((Shader)null) };
				BNode("cardShadow", face, 0.05f, -0.05f, 0.01f);
				BNode("cardShadow001", face, 0.05f, -0.05f, 0.01f);
				for (int i = 1; i <= 4; i++)
					BNode("stack" + i, null, 0.1f * i, 2.6f, 0.1f * i);
				// The opponent's move banner waits out of sight until shown at TuneMenu.enemyTurnInfoPos.
				BNode("enemyTurnInfo", null, 0f, 100f, -3f);
				for (int side = 0; side < 2; side++)
				{
					GameObject planes = BNode(side == 0 ? "damagePlanesLeft" : "damagePlanesRight", null, side == 0 ? -3.5f : 3.5f, 1.5f, -2f, false);
					for (int i = 0; i < 5; i++)
						BNode("damage_" + i, planes, 0.3f * i, 0f, 0f);
					planes.AddComponent<DamagePlanesComponent>().left = side == 0;
				}
				new GameObject("BlackJackFSM").AddComponent<BlackJackFSM>();
			};

			// Jack: the bones his armour textures go on, the attach bones of his gear, his clips.
			Prefabs["Character/Jack/JackPrefab"] = () =>
			{
				GameObject jack = BCharacter("JackPrefab", "jackIdle",
					new[] { "jackStoreIdle", "jackAttack", "jackDoubleDown", "jackSplitAttack", "jackSplitAttack2", "jackSpell", "jackDefend", "jackDamage", "jackWin", "jackLoss", "jackNoDamageBust", "jackJumpIn", "jackJumpOut_Trigger" },
					new[] { 1f, 1f, 1f, 1f, 1f, 1f, 0.8f, 0.6f, 1.5f, 1.5f, 1f, 0.6f, 0.6f });
				foreach (string bone in CharacterCustomizationComponent.transforms)
					BNode(bone, jack, 0f, 1f, 0f);
				jack.AddComponent<CharacterCustomizationComponent>();
				return jack;
			};
			string[] npcClips = { "attack", "spell", "defend", "damage", "win", "loss", "dualBust", "push", "jumpIn", "jumpOut" };
			float[] npcLengths = { 1f, 1f, 0.8f, 0.6f, 1.5f, 1.5f, 1f, 1f, 0.6f, 0.6f };
			foreach (string path in new[] { "Character/CardSoldier/CardSoldierPrefab", "Character/CardKing/CardKingPrefab", "Character/Joker/JokerPrefab", "Character/Knight/KnightPrefab" })
			{
				string p = path;
				Prefabs[p] = () => BCharacter(p.Substring(p.LastIndexOf('/') + 1), "idle", npcClips, npcLengths);
			}

			Prefabs["UI/Head Bust/headBustPrefab"] = () => BNode("headBustPrefab", null, 0f, 0f, 0f, true, true);
			Prefabs["UI/Health Bar/healthBarPrefab"] = () =>
			{
				GameObject bar = BNode("healthBarPrefab", null, 0f, 0f, 0f, false);
				foreach (string part in new[] { "hb_Bar", "hb_armorBar", "hb_Null", "ab_Null" })
					BNode(part, bar, 0f, 0f, 0f);
				for (int i = 1; i <= 5; i++)
					BNode("numberPlane0" + i, bar, 0.3f * i, -0.5f, 0f);
				for (int i = 1; i <= 3; i++)
					BNode("itemSlot_0" + i, bar, 0.5f * i, -1f, 0f);
				bar.AddComponent<HealthBarCustomizationComponent>();
				return bar;
			};
			// The gem beside a hand: its total on a TextMesh, and the indicator of the hand in play.
			Prefabs["UI/Hand/gemPrefab"] = () =>
			{
				GameObject gem = BNode("gemPrefab", null, 0f, 0f, 0f);
				BNode("total", gem, 0f, 0f, -0.1f).AddComponent<TextMesh>();
				BNode("activeIndicator", gem, 0f, -0.6f, 0f);
				return gem;
			};
			// 3D battle buttons (BattleUIButton scales them to one unit): a tap is a raycast on the box.
			Prefabs["UI/Battle Buttons/battleUI_buttonPrefab"] = () => BNode("battleUI_buttonPrefab", null, 0f, 0f, 0f, true, true);
			Prefabs["UI/Battle Buttons/battleUI_endPiecePrefab"] = () => BNode("battleUI_endPiecePrefab", null, 0f, 0f, 0f);
			Prefabs["UI/Battle Buttons/battleUI_spellButtonPrefab"] = () =>
			{
				GameObject button = BNode("battleUI_spellButtonPrefab", null, 0f, 0f, 0f, true, true);
				for (int i = 1; i <= 5; i++)
					BNode("digitPlane_0" + i, button, -0.4f + 0.2f * i, -0.3f, -0.1f);
				return button;
			};

			BBlank("Weapons/Sword", "Weapons/Axe", "Weapons/Mace", "Weapons/Shield", "Weapons/SwordSheath",
				"Background/HeartBackground", "Background/ClubBackground", "Background/DiamondBackground", "Background/SpadeBackground", "Background/JokerBackground",
				"Particles/UIFX/BlackJackCelebrationFX_01", "Particles/UIFX/SelectionFX_01", "Particles/UIFX/JokerDeath", "Particles/UIFX/Fairy",
				"Particles/UIFX/HeartFade", "Particles/UIFX/ShieldBreak", "Particles/AttackFX/SwordSlash", "Particles/AttackFX/EnemySlash",
				"Particles/SpellFX/MagicSparkle", "Particles/SpellFX/JokerStrike");
		}
	}
}
