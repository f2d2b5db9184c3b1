/*
 * Models one fighter in a card battle where blackjack hands drive the attacks. It owns two hands,
 * the spell modifiers that change totals and damage, and the model, head bust and health bar
 * objects. The constructor maps animation clips, adds clip events and starts asset loads. Their
 * results arrive in AssetLoadedCb, which can start further loads and calls the load callback once,
 * when IsLoaded first turns true. Update must run every frame to tick spells and hands and to
 * slide the model and head bust toward their targets. Health and armor live in the health bar
 * component, so they read zero and ignore writes until that bar exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BlackJackPlayer
{
    /// <summary>
    /// Indexes locationPositions: OnScreen is 0 and OffScreen is 1.
    /// </summary>
    public enum Location
    {
        OnScreen,
        OffScreen
    }

    /// <summary>
    /// Indexes both the hands list and handWins: MainHand is 0 and SplitHand is 1.
    /// </summary>
    public enum PlayerHand
    {
        MainHand,
        SplitHand
    }

    /// <summary>
    /// Each value is the index of its clip name in animNames, and the number of values sets that
    /// array's size.
    /// </summary>
    public enum Animations
    {
        Attack,
        Spell,
        Idle,
        Defend,
        Damage,
        Win,
        Lose,
        DoubleDownAttack,
        SplitAttack,
        SplitAttack2,
        DualBust,
        Push,
        JumpIn,
        JumpOut
    }

    public PlayerHand activeHand;
    public List<Hand> hands;
    /// <summary>
    /// Added to every hand total read through GetHandTotal, IsBusted and
    /// IsActiveHandOneLessThanBustValue. A value of 2 turns a 19 into a 21.
    /// </summary>
    public int handTotalMod;
    /// <summary>
    /// GetWeaponDmg multiplies by this only when it differs from 1.0. Both the constructor and
    /// Reset restore it to 1.0.
    /// </summary>
    public double damageMultiplierMod;
    public double defenseMultiplierMod;
    public bool bustDefenseActive;
    public bool blockDoubleDownActive;
    public bool blockSplitActive;
    public bool blockBlackJackActive;
    public bool reflectDamageActive;
    public string name;
    public float maxHealth;
    public float weaponDmg;
    public float shieldReductionAmount;
    public bool split;
    public bool inCurWave;
    private bool ally;
    /// <summary>
    /// The AISpellData half of each pair is null for spells added through the EquippedSpellData
    /// overload of EquipSpells.
    /// </summary>
    public List<KeyValuePair<Spell, AISpellData>> equippedSpells = new List<KeyValuePair<Spell, AISpellData>>();
    private GameObject healthBar;
    private HealthBarCustomizationComponent hbcc;
    public GameObject model;
    public GameObject headBust;
    private Vector3 headBustTargetPos;
    /// <summary>
    /// Holds world positions indexed by Location, with x mirrored for enemies. Update slides the
    /// model toward the entry chosen by location.
    /// </summary>
    private Vector3[] locationPositions;
    /// <summary>
    /// This is the target that Update moves toward, not where the model is now. Move only changes
    /// this field.
    /// </summary>
    private Location location;
    /// <summary>
    /// Indexes TuneMenu's head bust positions and scales. Reset treats 0, together with inCurWave,
    /// as the fighter in front.
    /// </summary>
    public int teamIdx;
    private string[] animNames;
    /// <summary>
    /// Counts the shield's remaining blocks. InitShield shows the shield while this is above zero,
    /// and Defend counts it down.
    /// </summary>
    private int numDefends;
    private GameObject sfx;
    private GameObject projectileSfx;
    private GameObject deathSfx;

    public BlackJackAI AI;

    private string attackSoundString;
    private string pushSoundString;
    private string dualBustSoundString;
    private string winSoundString;
	private string loseSoundString;

    public bool playersCharacter;

    public float damageToGive;
    public float rawDamage;

    public bool defended;
    /// <summary>
    /// Records wins per hand, indexed by PlayerHand. WonHand sets an entry and
    /// DetermineSplitDoubleWin reads and clears both.
    /// </summary>
    private bool[] handWins = new bool[2];

    /// <summary>
    /// These three flags, together with every hand's own state, make up IsLoaded.
    /// </summary>
    private bool headBustLoaded;
    private bool healthBarLoaded;
    private bool attackFxLoaded;

    public GameObject fairyFxGameObj;

    public GameObject attackFxGameObj;
    public GameObject projectileFxGameObj;
    public GameObject deathFxGameObj;
    public GameObject possessionFxGameObj;

    public ConversationInfo[] conversations;

    public delegate void PlayerLoadedCb(BlackJackPlayer p);
    /// <summary>
    /// Called at most once per transition of IsLoaded from false to true, from inside
    /// AssetLoadedCb.
    /// </summary>
    private PlayerLoadedCb onLoadCb;

    /// <summary>
    /// If loadHeadBust is false, the head bust and health bar are marked loaded without being
    /// created. hbcc then stays null, so Health, Armor and HealthPercent all read zero.
    /// </summary>
    public BlackJackPlayer(ConversationInfo[] _conversations, GameObject _model, string playerName, float _shieldReductionAmount, float _hearts, 
        float _armor, float _weaponDmg, bool _ally, string _attackAnim, 
        string _spellAnim, string _idleAnim, string _defendAnim, string _damageAnim, string _winAnim, string _lossAnim, 
        string _doubleDownAnim, string _splitAnim, string _split2Anim, string _dualBustAnim, string _pushAnim, string _jumpInAnim, string _jumpOutAnim,
        string _attackFX, float _attackTriggerDelay, float _splitAttackTriggerDelay, float _split2AttackTriggerDelay, float _doubleDownAttackTriggerDelay, 
        string _headBustTexture, string _attackSoundString, bool _playersCharacter, string _pushSoundString, 
        string _dualBustSoundString, float _jumpOutTriggerDelay, string _winSoundString, string _loseSoundString,
        string _projectileFX, float _projectileTriggerDelay, string _possessionFX = "", bool loadHeadBust = true, PlayerLoadedCb loadCb = null)
    {
        if (_conversations != null)
        {
            // The caller's array is copied into a new array, so swapping entries in the caller's
            // array later does not affect this fighter.
            conversations = new ConversationInfo[_conversations.Length];
            _conversations.CopyTo(conversations, 0);
        }

        onLoadCb = loadCb;

        headBustLoaded = false;
        healthBarLoaded = false;
        attackFxLoaded = false;
        attackFxGameObj = null;

        playersCharacter = _playersCharacter;

        model = _model;
        attackSoundString = _attackSoundString;
        pushSoundString = _pushSoundString;
        dualBustSoundString = _dualBustSoundString;
        winSoundString = _winSoundString;
        loseSoundString = _loseSoundString;

        // Fills one slot for each Animations value, using the enum value as the index.
        animNames = new string[Enum.GetNames(typeof(Animations)).Length];
        animNames[(int)Animations.Attack] = _attackAnim;
        animNames[(int)Animations.Spell] = _spellAnim;
        animNames[(int)Animations.Idle] = _idleAnim;
        animNames[(int)Animations.Defend] = _defendAnim;
        animNames[(int)Animations.Damage] = _damageAnim;
        animNames[(int)Animations.Win] = _winAnim;
        animNames[(int)Animations.Lose] = _lossAnim;
        animNames[(int)Animations.DoubleDownAttack] = _doubleDownAnim;
        animNames[(int)Animations.SplitAttack] = _splitAnim;
        animNames[(int)Animations.SplitAttack2] = _split2Anim;
        animNames[(int)Animations.DualBust] = _dualBustAnim;
        animNames[(int)Animations.Push] = _pushAnim;
        animNames[(int)Animations.JumpIn] = _jumpInAnim;
        animNames[(int)Animations.JumpOut] = _jumpOutAnim; ;


        // Models with no Animation component skip the idle start, and AddTrigger returns early for
        // them.
        Animation anim = model.GetComponentInChildren<Animation>();
        if (anim != null)
        {
            // Idle loops so that the idle queued after every other clip keeps playing until the
            // next clip starts.
            anim[animNames[(int)Animations.Idle]].wrapMode = WrapMode.Loop;
            anim.Play(animNames[(int)Animations.Idle]);
        }

        // The clips tell the battle when a blow lands, a projectile flies or a jumper leaves: each
        // trigger delay becomes an animation event that the model's CharacterTriggers passes on.
        string[] attackClips = { _attackAnim, _splitAnim, _split2Anim, _doubleDownAnim };
        // Kept in the same order as attackClips, so index i pairs each clip with its own delay.
        float[] attackDelays = { _attackTriggerDelay, _splitAttackTriggerDelay, _split2AttackTriggerDelay, _doubleDownAttackTriggerDelay };
        for (int i = 0; i < attackClips.Length; ++i)
        {
            AddTrigger(anim, attackClips[i], attackDelays[i], "ProcessAttack");
            // The projectile event is added only when a projectile effect path is given. It uses
            // one delay for all four attack clips.
            if (!string.IsNullOrEmpty(_projectileFX))
            {
                AddTrigger(anim, attackClips[i], _projectileTriggerDelay, "FireProjectile");
            }
        }
        AddTrigger(anim, _jumpOutAnim, _jumpOutTriggerDelay, "JumpOut");

        // Enemies mirror the tuned x. If the on-screen x is -3 for allies, an enemy stands at +3
        // with the same y and z.
        locationPositions = new Vector3[] {
            new Vector3(_ally ? TuneMenu.Instance.characterOnScreenPos.x : -TuneMenu.Instance.characterOnScreenPos.x, 
                TuneMenu.Instance.characterOnScreenPos.y,
                TuneMenu.Instance.characterOnScreenPos.z), 
            new Vector3(_ally ? TuneMenu.Instance.characterOffScreenPos.x : -TuneMenu.Instance.characterOffScreenPos.x, 
                TuneMenu.Instance.characterOffScreenPos.y,
                TuneMenu.Instance.characterOffScreenPos.z) 
        };

        // Snapping the model off screen and setting that as the target keeps it out of view until
        // Move(OnScreen) gives Update a new target.
        model.transform.position = locationPositions[(int)Location.OffScreen];
        Move(Location.OffScreen);
        name = playerName;

        hands = new List<Hand>();

        weaponDmg = _weaponDmg;
        handTotalMod = 0;
        damageMultiplierMod = 1.0;
        defenseMultiplierMod = 1.0;
        bustDefenseActive = false;
        blockDoubleDownActive = false;
        blockSplitActive = false;
        blockBlackJackActive = false;
        reflectDamageActive = false;
        shieldReductionAmount = _shieldReductionAmount;
        ally = _ally;

        if (loadHeadBust)
        {
            // The identifier packs "headBust|texture path|hearts|armor". AssetLoadedCb splits it
            // on '|' and forwards the later fields to the texture and health bar loads.
            AssetManager.Instance.LoadAsset("UI/Head Bust/headBustPrefab", AssetLoadedCb, "headBust|Character Textures/" + _headBustTexture + "|" + _hearts.ToString() + "|" + _armor.ToString());
        }
        else
        {
            headBustLoaded = true;
            healthBarLoaded = true;
        }
        // The attack effect is always requested, and IsLoaded waits for it.
        AssetManager.Instance.LoadAsset(_attackFX, AssetLoadedCb, "attackFx");

        if (_projectileFX != string.Empty)
        {
            AssetManager.Instance.LoadAsset(_projectileFX, AssetLoadedCb, "projectileFx");
        }

        if (!string.IsNullOrEmpty(_possessionFX))
        {
            AssetManager.Instance.LoadAsset(_possessionFX, AssetLoadedCb, "possessionFx");
        }

        // Only enemies load the death effect. PlayDeathFx also needs a possession effect before it
        // uses it.
        if (!ally)
        {
            AssetManager.Instance.LoadAsset("Particles/UIFX/JokerDeath", AssetLoadedCb, "deathFx");
        }
        
        // The list was created empty just above, so two hands are always built here. Index 0 is
        // the main hand and index 1 is the split hand, raised by splitHandYOffset.
        if(hands.Count == 0)
        {
            Vector3 handPos = new Vector3(ally ? TuneMenu.Instance.allyHandPos.x : TuneMenu.Instance.enemyHandPos.x,
                                          ally ? TuneMenu.Instance.allyHandPos.y : TuneMenu.Instance.enemyHandPos.y,
                                          ally ? TuneMenu.Instance.allyHandPos.z : TuneMenu.Instance.enemyHandPos.z);
            for(int i = 0; i < 2; ++i)
            {
                hands.Insert(hands.Count, new Hand(handPos, ally));

                handPos.y += TuneMenu.Instance.splitHandYOffset;
            }
        }
    }

    // Once per clip and function: models of one prefab share its clips, and an NPC plays one
    // attack clip for its plain, split and double-down attacks (the first delay holds).
    private static void AddTrigger(Animation anim, string clipName, float time, string function)
    {
        // Returns silently when there is no Animation component, no clip name, or no clip by that
        // name on the model.
        if (anim == null || string.IsNullOrEmpty(clipName) || anim[clipName] == null)
        {
            return;
        }
        AnimationClip clip = anim[clipName].clip;
        // Matches by function name only. Any existing event for this function on the clip, at any
        // time, stops a second one from being added.
        foreach (AnimationEvent e in clip.events)
        {
            if (e.functionName == function)
            {
                return;
            }
        }
        AnimationEvent trigger = new AnimationEvent();
        trigger.time = time;
        trigger.functionName = function;
        clip.AddEvent(trigger);
    }

    /// <summary>
    /// Projectile, death and possession effects are not part of this check. A fighter can count as
    /// loaded before they arrive.
    /// </summary>
    public bool IsLoaded()
    {
        foreach (Hand h in hands)
        {
            if (!h.IsLoaded()) 
            { 
                return false; 
            }
        }

        return headBustLoaded && healthBarLoaded && attackFxLoaded;
    }

    /// <summary>
    /// Dispatches on the first '|' field of the identifier. Some branches start follow-up loads:
    /// the head bust starts its texture and health bar loads, and the health bar starts consumable
    /// icons.
    /// </summary>
    public void AssetLoadedCb(UnityEngine.Object o, string identifier)
    {
        // Taken before any state changes, so that onLoadCb fires only when this call completes
        // loading, and not again on later callbacks.
        bool wasLoaded = IsLoaded();

        string[] broken = identifier.Split('|');
        if (broken[0] == "headBust")
        {
            headBust = GameObject.Instantiate((o as GameObject)) as GameObject;
            if (ally)
            {
                headBust.transform.position = TuneMenu.Instance.headBustPos[0];
            }
            else
            {
                // Enemy head busts sit at the mirrored position and are flipped by negating their
                // x scale.
                headBust.transform.position = new Vector3(-TuneMenu.Instance.headBustPos[0].x, TuneMenu.Instance.headBustPos[0].y, TuneMenu.Instance.headBustPos[0].z);
                headBust.transform.localScale = new Vector3(-headBust.transform.localScale.x, headBust.transform.localScale.y, headBust.transform.localScale.z);
            }
            AssetManager.Instance.LoadAsset(broken[1], AssetLoadedCb, "headBustTexture");
            // Passes the hearts and armor text from the original identifier on to the health bar
            // branch.
            AssetManager.Instance.LoadAsset("UI/Health Bar/healthBarPrefab", AssetLoadedCb, "healthBar|" + broken[2] + "|" + broken[3]);
        }
        else if (broken[0] == "headBustTexture")
        {
            // headBust is set here, because this texture load is only requested after the headBust
            // branch has instantiated it.
            headBust.transform.renderer.material.mainTexture = (Texture)(o);
            headBustLoaded = true;
        }
        else if (broken[0] == "healthBar")
        {
            float hearts = float.Parse(broken[1]);
            float armor = float.Parse(broken[2]);

            healthBar = GameObject.Instantiate((o as GameObject)) as GameObject;
            hbcc = healthBar.GetComponent<HealthBarCustomizationComponent>();
            hbcc.Setup(hearts, armor, headBust, ally);
            // maxHealth takes the starting hearts value given to the health bar.
            maxHealth = hearts;

            if (ally)
            {
                // Allies attach the left damage planes and enemies the right ones. If that object
                // is missing, dpc is left unchanged.
                GameObject dmgPlanesObj = GameObject.Find("damagePlanesLeft");
                if (dmgPlanesObj != null)
                {
                    hbcc.dpc = dmgPlanesObj.GetComponent<DamagePlanesComponent>();
                }
            }
            else
            {
                GameObject dmgPlanesObj = GameObject.Find("damagePlanesRight");
                if (dmgPlanesObj != null)
                {
                    hbcc.dpc = dmgPlanesObj.GetComponent<DamagePlanesComponent>();
                }
            }

            // Only the player's own character shows consumable icons on its health bar.
            if (playersCharacter)
            {
                List<string> itemNames = SaveSystem.Instance.characterSaveData.GetEquippedItemNames(CharacterInventory.SLOTS.Consumable);
                // Slots are numbered 1 to 3. Only consumables that are found and not of NULL type
                // use up a number. For equipped items A, an unknown B and C, A takes slot 1 and C
                // takes slot 2. Items beyond the third valid one are skipped.
                int consumableIdx = 1;
                foreach(string consumableName in itemNames)
                {
                    if (consumableIdx <= 3)
                    {
                        Consumable consumable = ItemManager.Instance.GetConsumableByName(consumableName);
                        if (consumable != null && consumable.type != Consumable.CONSUMABLE_TYPE.NULL)
                        {
                            AssetManager.Instance.LoadAsset(consumable.icon, AssetLoadedCb, "consumable|" + consumableIdx.ToString());
                            consumableIdx++;
                        }
                    }
                }
            }

            // Set before the consumable icons arrive, so IsLoaded does not wait for them.
            healthBarLoaded = true;
        }
        else if (broken[0] == "consumable")
        {
            // Slot number 2 searches for "itemSlot_02". A slot that is not found only logs.
            Transform item = healthBar.transform.Search("itemSlot_0" + broken[1]);
            if (item != null)
            {
                (item.renderer.material.mainTexture) = (o as Texture2D);
                // Shifts the slot by a fixed offset once its icon is set.
                item.position = new Vector3(item.position.x + 2.266f, item.position.y, item.position.z - 0.09f);
            }

            Debug.Log(identifier + ":" + (o != null).ToString() + " " + (item!=null).ToString());
        }
        else if (broken[0] == "fairyFX")
        {
            // A new fairy effect replaces any earlier one, so at most one exists per fighter.
            if (fairyFxGameObj != null)
            {
                GameObject.Destroy(fairyFxGameObj);
            }
            fairyFxGameObj = GameObject.Instantiate((o as GameObject)) as GameObject;
            // Placed 2 units above the model's origin at the time the load finishes.
            fairyFxGameObj.transform.position = new Vector3(model.transform.position.x, model.transform.position.y + 2.0f, model.transform.position.z);

            // Plays Lose in reverse. Because backwards is true, PlayAnimation skips the death
            // effect and queues idle afterward.
            PlayAnimation(BlackJackPlayer.Animations.Lose, true);
        }
        else if (broken[0] == "attackFx")
        {
            // Holds the loaded asset itself, not an instance.
            attackFxGameObj = o as GameObject;
            attackFxLoaded = true;
        }
        else if (broken[0] == "projectileFx")
        {
            // Stored as the prefab, which other fighters may share; FireProjectile mirrors each
            // enemy's instance.
            projectileFxGameObj = o as GameObject;
        }
        else if (broken[0] == "deathFx")
        {
            deathFxGameObj = o as GameObject;
        }
        else if (broken[0] == "possessionFx")
        {
            // Without CharacterTriggers on the model, the possession effect is dropped and never
            // instantiated.
            CharacterTriggers ct = model.GetComponentInChildren<CharacterTriggers>();
            if (ct != null)
            {
                possessionFxGameObj = GameObject.Instantiate((o as GameObject)) as GameObject;

                Transform parentTransform = ct.GetTransform("topNode");
                possessionFxGameObj.transform.position = parentTransform.position;
                
                // The added script is given the effect and the topNode transform. Remove and
                // PlayDeathFx destroy both the script and the effect.
                PossessionEffectScript pfx = model.AddComponent<PossessionEffectScript>();
                pfx.fx = possessionFxGameObj;
                pfx.transformToFollow = parentTransform;
            }
        }

        // With wasLoaded false and this true, this callback finished loading, so the load callback
        // runs exactly once.
        bool allLoaded = IsLoaded();
        if (!wasLoaded && allLoaded && onLoadCb != null)
        {
            onLoadCb(this);
        }
    }

    public void SetNumDefends(int val)
    {
        numDefends = val;
    }

    public int GetNumDefends()
    {
        return numDefends;
    }

    /// <summary>
    /// Shows the shield only while numDefends is above zero. playFx plays the break effect whatever
    /// the count.
    /// </summary>
    public void InitShield(bool playFx)
    {
        if (model != null)
        {
            CharacterCustomizationComponent cc = model.GetComponentInChildren<CharacterCustomizationComponent>();
            if (cc != null)
            {
                cc.SetShieldVisible(numDefends > 0);

                if (playFx)
                {
                    cc.PlayShieldBreakFX();
                }
            }
        }
    }

    /// <summary>
    /// Cleans up every hand, then destroys the possession script and effect, the model, the head
    /// bust and the health bar. Each one is skipped if it is already null.
    /// </summary>
    public void Remove()
    {
        if (this.hands != null)
        {
            foreach (Hand h in this.hands)
            {
                h.Cleanup();
            }
        }

        if (model != null)
        {
            if (possessionFxGameObj != null)
            {
                GameObject.Destroy(possessionFxGameObj);
                PossessionEffectScript pfx = model.GetComponent<PossessionEffectScript>();
                if (pfx != null)
                {
                    GameObject.Destroy(pfx);
                }
            }
            GameObject.Destroy(model);
        }

        if (headBust != null)
        {
            GameObject.Destroy(headBust);
        }

        if (healthBar != null)
        {
            GameObject.Destroy(healthBar);
        }
    }

    /// <summary>
    /// Only sets the target location. Update then slides the model there over the following frames.
    /// </summary>
    public void Move(Location _location)
    {
        location = _location;
    }

    public bool ShouldBeOffScreen()
    {
        return location == Location.OffScreen;
    }

    /// <summary>
    /// Uses exact equality, which can hold because Update snaps to the target once a step would
    /// overshoot. A missing model counts as off screen.
    /// </summary>
    public bool IsOffScreen()
    {
        if (this.model != null)
        {
            return (this.model.transform.position - locationPositions[(int)Location.OffScreen]).sqrMagnitude == 0.0f;
        }

        return true;
    }

    /// <summary>
    /// Uses exact equality with the on-screen point. A missing model also counts as on screen.
    /// </summary>
    public bool IsOnScreen()
    {
        if (this.model != null)
        {
            return (this.model.transform.position - locationPositions[(int)Location.OnScreen]).sqrMagnitude == 0.0f;
        }

        return true;
    }

    public void ShowUI(bool val)
    {
        foreach (Hand h in this.hands)
        {
            h.ShowUI(val);
        }
    }

    /// <summary>
    /// Appends to what is already equipped, so calling this twice with the same list equips
    /// duplicates. Spells that cannot be retrieved are skipped, and each kept spell is initialised
    /// with this fighter.
    /// </summary>
    public void EquipSpells(List<AISpellData> spells)
    {
        List<KeyValuePair<Spell, AISpellData>> retrievedSpells = new List<KeyValuePair<Spell, AISpellData>>();

        foreach (AISpellData spell in spells)
        {
            Spell retrievedSpell = spell.RetrieveSpell();

            if (retrievedSpell != null)
            {
                retrievedSpell.Init(this);
                retrievedSpells.Add(new KeyValuePair<Spell, AISpellData>(retrievedSpell, spell));
            }
        }

        equippedSpells.AddRange(retrievedSpells);
    }

    /// <summary>
    /// Pairs each spell with a null AISpellData. resetUsed clears the used flag only on the spells
    /// added by this call.
    /// </summary>
    public void EquipSpells(List<EquippedSpellData> spells, bool resetUsed)
    {
        List<KeyValuePair<Spell, AISpellData>> retrievedSpells = new List<KeyValuePair<Spell, AISpellData>>();

        foreach (EquippedSpellData spell in spells)
        {
            Spell retrievedSpell = spell.RetrieveSpell();

            if (retrievedSpell != null)
            {
                retrievedSpell.Init(this);
                retrievedSpells.Add(new KeyValuePair<Spell, AISpellData>(retrievedSpell, null));
            }
        }

        equippedSpells.AddRange(retrievedSpells);

        if (resetUsed)
        {
            foreach (KeyValuePair<Spell, AISpellData> spell in retrievedSpells)
            {
                spell.Key.used = false;
            }
        }
    }

    /// <summary>
    /// Clears split and all spell modifiers and makes the main hand active. It shows the main gem
    /// and hides the split gem. handWins is not cleared here.
    /// </summary>
    public void Reset(int idx, bool _inCurWave)
    {
        this.inCurWave = _inCurWave;
        this.teamIdx = idx;
        this.split = false;

        this.activeHand = PlayerHand.MainHand;

        this.handTotalMod = 0;
        this.damageMultiplierMod = 1.0;
        this.defenseMultiplierMod = 1.0;
        this.bustDefenseActive = false;
        this.blockDoubleDownActive = false;
        this.blockSplitActive = false;
        this.blockBlackJackActive = false;
        this.reflectDamageActive = false;
        
        // Builds the two hands again if the list is empty, the same way the constructor does, so
        // the indexing below has both entries.
        if (this.hands.Count == 0)
        {
            Vector3 handPos = new Vector3(ally ? TuneMenu.Instance.allyHandPos.x : TuneMenu.Instance.enemyHandPos.x,
                                      ally ? TuneMenu.Instance.allyHandPos.y : TuneMenu.Instance.enemyHandPos.y,
                                      ally ? TuneMenu.Instance.allyHandPos.z : TuneMenu.Instance.enemyHandPos.z);

            for (int i = 0; i < 2; ++i)
            {
                this.hands.Insert(this.hands.Count, new Hand(handPos, ally));
                handPos.y += TuneMenu.Instance.splitHandYOffset;
            }
        }

        this.hands[(int)PlayerHand.MainHand].Reset();
        this.hands[(int)PlayerHand.MainHand].SetGemVisible(true);
        this.hands[(int)PlayerHand.MainHand].SetActiveIndicatorVisible(false);
        this.hands[(int)PlayerHand.MainHand].HideGemTotal();

        this.hands[(int)PlayerHand.SplitHand].Reset();
        this.hands[(int)PlayerHand.SplitHand].SetGemVisible(false);
        this.hands[(int)PlayerHand.SplitHand].SetActiveIndicatorVisible(false);
        this.hands[(int)PlayerHand.SplitHand].HideGemTotal();

        // Only teamIdx 0 in the current wave gets an expanded bar at the active scale. Every other
        // fighter is collapsed at the queued scale.
        CollapseHealthBar(this.teamIdx != 0 || !this.inCurWave);
        SetHealthBarScale(this.teamIdx == 0 && this.inCurWave ? TuneMenu.Instance.activeCharacterHeartScale : TuneMenu.Instance.queuedCharacterHeartScale);
    }

    public void CollapseHealthBar(bool val)
    {
        if (hbcc != null)
        {
            hbcc.Collapse(val);
        }
    }

    public void SetHealthBarScale(float val)
    {
        if (hbcc != null)
        {
            hbcc.SetScale(val);
        }
    }

    public void ToggleHeartCollapse()
    {
        if (hbcc != null)
        {
            hbcc.ToggleCollapse();
        }
    }

    /// <summary>
    /// Acts only when there are exactly two hands. hideTotal leaves both gems showing their
    /// previous values.
    /// </summary>
    public void DrawGUI(bool hideTotal)
    {
        if (this.hands != null)
        {
            if (this.hands.Count == 2)
            {
                if (this.hands[(int)PlayerHand.MainHand] != null && !hideTotal)
                {
                    this.hands[(int)PlayerHand.MainHand].SetGemValue(GetHandTotal(PlayerHand.MainHand));
                }

                if (this.hands[(int)PlayerHand.SplitHand] != null && !hideTotal)
                {
                    this.hands[(int)PlayerHand.SplitHand].SetGemValue(GetHandTotal(PlayerHand.SplitHand));
                }
            }
        }
    }

    /// <summary>
    /// True when the active hand has exactly two addable cards and at least one of them is addable,
    /// revealed and worth 11. An 11 beside a hidden card qualifies, and so does a revealed 11
    /// beside a hidden ten.
    /// </summary>
    public bool CouldHaveBlackJack()
    {
        if (DoesActiveHandHave2Cards())
        {
            foreach (Card c in this.hands[(int)this.activeHand].cards)
            {
                c.Print();
                if (c.addable && c.revealed && (c.val == 11))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts every card, unlike DoesHandHave2Cards, which counts only addable cards.
    /// </summary>
    public bool DoesHandHaveOnly2Cards(PlayerHand hand)
    {
        return (this.hands[(int)hand].GetNumCards() == 2);
    }

    public bool DoesActiveHandHave2Cards()
    {
        return (DoesHandHave2Cards(this.activeHand));
    }

    public bool DoesHandHave2Cards(PlayerHand hand)
    {
        return (this.hands[(int)hand].GetNumAddableCards() == 2);
    }

    public int GetActiveHandCount()
    {
        return this.hands[(int)this.activeHand].GetNumAddableCards();
    }

    public Hand GetActiveHand()
    {
        return this.hands[(int)this.activeHand];
    }

    public int GetHandCount(PlayerHand handType)
    {
        return (this.hands[(int)handType].GetNumAddableCards());
    }

    public bool IsActiveHandReady()
    {
        return this.hands[(int)this.activeHand].IsReady();
    }

    public int GetActiveHandTotal(bool onlyAddablesCount = false)
    {
        return GetHandTotal(this.activeHand, onlyAddablesCount);
    }

    public void LockActiveHand()
    {
        this.hands[(int)this.activeHand].LockHand();
    }

    /// <summary>
    /// Adds handTotalMod to the hand's own total. With a modifier of -1, a hand of 22 reads 21.
    /// </summary>
    public int GetHandTotal(PlayerHand handType, bool onlyAddablesCount = false)
    {
        return this.hands[(int)handType].GetTotal(onlyAddablesCount) + this.handTotalMod;
    }

    public void AddCardToActiveHand(Card c)
    {
        AddCardToHand(this.activeHand, c);
    }

    public void AddCardToHand(PlayerHand handType, Card c)
    {
        this.hands[(int)handType].AddCard(c);
        c.SetShadowVisibility(true, this.ally);
    }

    /// <summary>
    /// Moves one card from the main hand to the split hand and shows the split gem. split is set
    /// even if no card was removed, and CanSplit then refuses further splits until Reset.
    /// </summary>
    public void Split()
    {
        this.split = true;

        Card theCard = this.hands[0].RemoveCardForSplitting();
        if (theCard != null)
        {
            this.hands[1].AddCard(theCard);
        }

        this.hands[1].SetGemVisible(true);
        this.hands[1].SetActiveIndicatorVisible(false);
    }

    //Called when the player chooses to surrender the hands that they have
    public List<Card> SurrenderCards()
    {
        // Gives the caller every card from both hands and leaves each hand with a new empty list.
        List<Card> returnCards = new List<Card>();

        foreach (Hand h in this.hands)
        {
            if (h != null && h.cards != null)
            {
                returnCards.AddRange(h.cards);
                h.cards = new List<Card>();
            }
        }

        return returnCards;
    }

    public bool CanActiveHandDoubleDown()
    {
        return this.hands[(int)this.activeHand].CanDoubleDown();
    }

    public bool CanSplit()
    {
        return this.hands[(int)this.activeHand].CanSplit() && !this.split;
    }

    public bool CanUndoLastHit()
    {
        return this.hands[(int)this.activeHand].CanUndoLastHit();
    }

    /// <summary>
    /// Returns null when the active hand cannot undo.
    /// </summary>
    public Card UndoLastHit()
    {
        Card returnCard = null;
        if (this.CanUndoLastHit())
        {
            returnCard = this.hands[(int)this.activeHand].UndoLastHit();
        }
        return returnCard;
    }

    public List<Card> GetActiveHandCards()
    {
        return this.hands[(int)this.activeHand].cards;
    }

    /// <summary>
    /// Weapon damage 5 doubles to 10 on a double down, and a multiplier of 1.5 then makes it 15.
    /// </summary>
    public float GetWeaponDmg(PlayerHand handType)
    {
        //double the weapon damage if the user is doubling down
        float dmg = IsDoubledDown(handType) ? this.weaponDmg + this.weaponDmg : this.weaponDmg;

        //then apply the multiplier if there is one
        if (this.damageMultiplierMod != 1.0)
        {
            dmg = (float)(dmg * this.damageMultiplierMod);
        }
        return dmg;
    }

    public void RevealHands()
    {
        foreach (Hand h in this.hands)
        {
            h.RevealHand();
        }

        // Gem values include handTotalMod, the same as GetHandTotal.
        this.hands[(int)PlayerHand.MainHand].SetGemValue(GetHandTotal(PlayerHand.MainHand));
        this.hands[(int)PlayerHand.SplitHand].SetGemValue(GetHandTotal(PlayerHand.SplitHand));
    }

    /// <summary>
    /// Reveals at most the first two cards of each hand. Hands with fewer cards reveal what they
    /// have.
    /// </summary>
    public void UncoverBaseHands()
    {
        Debug.Log("Uncovering opponent base hands");
        foreach (Hand h in this.hands)
        {
            for (int i = 0; i < 2; ++i)
            {
                if (i < h.cards.Count)
                {
                    h.cards[i].Reveal(true);
                }
            }
        }
    }

    /// <summary>
    /// Reveals the first hidden card in each hand, so one call can reveal up to two cards.
    /// </summary>
    public void RevealOneCard()
    {
        foreach (Hand h in this.hands)
        {
            for (int i = 0; i < h.cards.Count; ++i)
            {
                if (!h.cards[i].revealed)
                {
                    h.cards[i].Reveal(true);
                    break;
                }
            }
        }
    }

    public bool IsActiveHandDoubledDown()
    {
        return IsDoubledDown(this.activeHand);
    }

    public bool IsDoubledDown(PlayerHand handType)
    {
        return this.hands[(int)handType].doubleDown;
    }

    public bool IsDefending(PlayerHand handType)
    {
        return this.hands[(int)handType].defending;
    }

    public bool AnyHandDefending()
    {
        return IsDefending(PlayerHand.MainHand) || IsDefending(PlayerHand.SplitHand);
    }

    public bool IsActiveHandBusted(int BustValue)
    {
        return IsBusted(activeHand, BustValue);
    }

    /// <summary>
    /// True only when the total plus handTotalMod equals BustValue exactly. With BustValue 21, a
    /// hand of 21 returns true and 20 returns false.
    /// </summary>
    public bool IsActiveHandOneLessThanBustValue(int BustValue)
    {
        return (this.hands[(int)this.activeHand].GetTotal(false) + this.handTotalMod == BustValue);
    }

    /// <summary>
    /// Busts only above BustValue. With 21, a total of 22 busts and 21 does not.
    /// </summary>
    public bool IsBusted(PlayerHand handType, int BustValue)
    {
        return (this.hands[(int)handType].GetTotal(false) + this.handTotalMod > BustValue);
    }

    /// <summary>
    /// Uses the modified total and the count of all cards. Two cards totalling 20 with handTotalMod
    /// 1 count as blackjack.
    /// </summary>
    public bool IsBlackJack(PlayerHand handType)
    {
        return (GetHandTotal(handType) == 21 && DoesHandHaveOnly2Cards(handType));
    }

    public void SetActiveHandDefending(bool val)
    {
        this.hands[(int)this.activeHand].defending = val;
    }

    public void SetActiveHandDoubleDown(bool val)
    {
        this.hands[(int)this.activeHand].doubleDown = val;
    }

    /// <summary>
    /// Stores nothing. It only plays the bust sound, and only for allies.
    /// </summary>
    public void SetActiveHandBusted(bool val)
    {
        if (val == true && this.ally == true)
        {
            SoundManager.Instance.PlaySound("BJ_Bust");
        }
    }

    public Vector3 GetGemPos()
    {
        return this.hands[(int)this.activeHand].gem.transform.position;
    }

    /// <summary>
    /// Returns true when no spells are equipped.
    /// </summary>
    public bool AreSpellCooldownsOver()
    {
        if (equippedSpells != null)
        {
            foreach (KeyValuePair<Spell, AISpellData> equippedSpell in equippedSpells)
            {
                if (!equippedSpell.Key.IsSpellCooledDown())
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Ticks spells and hands, then moves the model and head bust toward their targets.
    /// </summary>
    public void Update()
    {
        if (equippedSpells != null)
        {
            foreach (KeyValuePair<Spell, AISpellData> equippedSpell in equippedSpells)
            {
                equippedSpell.Key.Update();
            }
        }

        foreach (Hand h in this.hands)
        {
            h.Update();
        }

        if (model != null)
        {
            Vector3 targetLoc = locationPositions[(int)location];
            Vector3 diff = targetLoc - model.transform.position;
            // Keeps the squared remaining distance to compare against the squared step below.
            float preSqMag = diff.sqrMagnitude;

            diff.Normalize();

            // The step is the unit direction times speed times frame time. With 0.3 left, speed 10
            // and a 0.05 frame, the step is 0.5. Its square, 0.25, exceeds 0.09, so the model
            // snaps to the target and does not overshoot.
            diff *= TuneMenu.Instance.characterSlideSpeed * Time.deltaTime;
            if (diff.sqrMagnitude > preSqMag)
            {
                model.transform.position = targetLoc;
            }
            else
            {
                model.transform.position += diff;
            }
        }

        if (headBust != null)
        {
            Vector3 targetHeadBustLoc = TuneMenu.Instance.headBustPos[teamIdx];

            float scaleX = headBust.transform.localScale.x;
            float scaleY = headBust.transform.localScale.y;
            // Fighters in the current wave use the per-slot position and scale. Others use the
            // extra-wave position and one shared scale. Enemies mirror x and flip the x scale in
            // both cases.
            if (inCurWave)
            {
                targetHeadBustLoc = TuneMenu.Instance.headBustPos[teamIdx];
                if (!ally)
                {
                    targetHeadBustLoc = new Vector3(-TuneMenu.Instance.headBustPos[teamIdx].x, TuneMenu.Instance.headBustPos[teamIdx].y, TuneMenu.Instance.headBustPos[teamIdx].z);
                }


                scaleX = scaleY = TuneMenu.Instance.headBustScale[teamIdx];
                if (!ally)
                {
                    scaleX *= -1;
                }
            }
            else
            {
                targetHeadBustLoc = TuneMenu.Instance.headBustExtraWavePos[teamIdx];
                scaleX = scaleY = TuneMenu.Instance.headBustExtraWaveScale;
                if (!ally)
                {
                    targetHeadBustLoc = new Vector3(-TuneMenu.Instance.headBustExtraWavePos[teamIdx].x, 
                                                    TuneMenu.Instance.headBustExtraWavePos[teamIdx].y, 
                                                    TuneMenu.Instance.headBustExtraWavePos[teamIdx].z);
                    scaleX *= -1;
                }
            }

            Vector3 diff = targetHeadBustLoc - headBust.transform.position;
            float preSqMag = diff.sqrMagnitude;
            diff.Normalize();

            //Scale Diff
            Vector3 targetScale = new Vector3(scaleX, scaleY, 1.0f);
            Vector3 scaleDiff = targetScale - headBust.transform.localScale;
            float preSqScaleMag = scaleDiff.sqrMagnitude;

            // Scale moves toward the target at headBustScaleSpeed per second, with z held at 1.
            Vector3 scaleVec = Vector3.MoveTowards(headBust.transform.localScale, new Vector3(scaleX, scaleY, 1.0f), TuneMenu.Instance.headBustScaleSpeed * Time.deltaTime);
            Vector3 scaleVecDiff = scaleVec - headBust.transform.localScale;
            float scaleVecDiffSqmag = scaleVecDiff.sqrMagnitude;
            if (scaleVecDiffSqmag > preSqScaleMag)
            {
                headBust.transform.localScale = targetScale;
            }
            else
            {
                headBust.transform.localScale = scaleVec;
            }
            

            // Position uses heartMoveSpeed and the same overshoot snap as the model.
            diff *= TuneMenu.Instance.heartMoveSpeed * Time.deltaTime;
            if (diff.sqrMagnitude > preSqMag)
            {
                headBust.transform.position = targetHeadBustLoc;
            }
            else
            {
                headBust.transform.position += diff;
            }
        }
    }

    /// <summary>
    /// Toggles the root renderer, every child renderer and the health bar. Without a head bust,
    /// nothing changes.
    /// </summary>
    public void ShowHeadBust(bool val)
    {
        if (headBust != null)
        {
            headBust.renderer.enabled = val;
            Renderer[] rends = headBust.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rends)
            {
                r.enabled = val;
            }

            if (hbcc != null)
            {
                hbcc.Show(val);
            }
        }
    }

    /// <summary>
    /// Backwards play runs at speed -1 from just before the clip's end, so it plays through to the
    /// start. A forward Lose triggers the death effect and queues nothing, so the model holds its
    /// final pose. Every other case queues idle afterward.
    /// </summary>
    public void PlayAnimation(Animations anim, bool backwards = false)
    {
        if (model != null)
        {
            Animation a = model.GetComponentInChildren<Animation>();
            if (a != null)
            {
                if (backwards)
                {
                    a[animNames[(int)anim]].speed = -1.0f;
                    a[animNames[(int)anim]].time = a[animNames[(int)anim]].length - 0.01f;
                }
                else
                {
                    a[animNames[(int)anim]].speed = 1.0f;
                    a[animNames[(int)anim]].time = 0.0f;
                }

                a.Play(animNames[(int)anim]);
                if (anim == Animations.Lose && !backwards)
                {
                    PlayDeathFx();
                }
                else
                {
                    a.PlayQueued(animNames[(int)Animations.Idle]);
                }
            }
        }
    }

    /// <summary>
    /// Returns false when there is no model or Animation component.
    /// </summary>
    public bool AnimIsPlaying(Animations anim)
    {
        if (model != null)
        {
            Animation a = model.GetComponentInChildren<Animation>();
            if (a != null)
            {
                return (a.IsPlaying(animNames[(int)anim]));
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the target location, not the model's position, so it plays only while the target is
    /// still off screen.
    /// </summary>
    public void JumpIn()
    {
        if (location == Location.OffScreen)
        {
            SoundManager.Instance.PlaySound("PlayerJumpIn");
            PlayAnimation(Animations.JumpIn);
        }
    }

    public void JumpOut()
    {
        PlayAnimation(Animations.JumpOut);
    }

    public void Attack()
    {
        PlayAnimation(Animations.Attack);
    }

    public void SplitAttack()
    {
        PlayAnimation(Animations.SplitAttack);
    }

    public void SplitAttack2()
    {
        PlayAnimation(Animations.SplitAttack2);
    }

    public void DoubleDownAttack()
    {
        PlayAnimation(Animations.DoubleDownAttack);
    }

    /// <summary>
    /// With decDefends set, a count of 1 drops to 0. If breakShield is also true, the saved shield
    /// is then destroyed.
    /// </summary>
    public void Defend(bool breakShield, bool decDefends = true)
    {
        PlayAnimation(Animations.Defend);

        if (decDefends)
        {
            this.numDefends--;
        }

        if (breakShield && this.numDefends <= 0)
        {
            SaveSystem.Instance.DestroyShield();
        }
    }

    public void PlayAttackSound()
    {
        SoundManager.Instance.PlaySound(attackSoundString);
    }

    /// <summary>
    /// Replaces any earlier projectile instance. The new one is mirrored for enemies and placed 5
    /// units toward lower z from the weapon node. If the weapon node is missing, it keeps its
    /// prefab position.
    /// </summary>
    public void FireProjectile()
    {
        if (projectileFxGameObj != null)
        {
            if (projectileSfx != null)
            {
                GameObject.Destroy(projectileSfx);
            }
            projectileSfx = GameObject.Instantiate(projectileFxGameObj) as GameObject;

            if (!ally)
            {
                projectileSfx.transform.localScale = new Vector3(-projectileSfx.transform.localScale.x, projectileSfx.transform.localScale.y, projectileSfx.transform.localScale.z);
            }

            Transform weaponTransform = model.transform.Search("weapon");
            if (weaponTransform != null)
            {
                projectileSfx.transform.position = new Vector3(weaponTransform.position.x, weaponTransform.position.y, weaponTransform.position.z - 5.0f);
            }
        }
    }

    /// <summary>
    /// Acts only when both the death effect and a possession effect exist. It removes the
    /// possession script and effect, then plays the death effect at topNode.
    /// </summary>
    public void PlayDeathFx()
    {
        if (deathFxGameObj != null && possessionFxGameObj != null)
        {
            PossessionEffectScript pfx = model.GetComponent<PossessionEffectScript>();
            if (pfx != null)
            {
                GameObject.Destroy(pfx);
            }

            GameObject.Destroy(possessionFxGameObj);

            if (deathSfx != null)
            {
                GameObject.Destroy(deathSfx);
            }
            deathSfx = GameObject.Instantiate(deathFxGameObj) as GameObject;

            Transform topNode = model.transform.Search("topNode");
            if (topNode != null)
            {
                deathSfx.transform.position = new Vector3(topNode.position.x, topNode.position.y, topNode.position.z - 5.0f);

                // The sound plays only when topNode is found.
                SoundManager.Instance.PlaySound("Joker/Joker3");
            }
        }
    }

    /// <summary>
    /// Skips the damage clip while Defend is playing. It replaces the earlier hit effect and places
    /// the new one 5 units toward lower z from the midsection, or from the model origin if there is
    /// no midsection. It then checks for a loss and refreshes the shield when defended.
    /// </summary>
    public void GetHit(GameObject fxToPlay)
    {
        if (!AnimIsPlaying(Animations.Defend))
        {
            PlayAnimation(Animations.Damage);
        }

        if (sfx != null)
        {
            GameObject.Destroy(sfx);
        }
        sfx = GameObject.Instantiate(fxToPlay) as GameObject;

        Transform midsection = model.transform.Search("midsectionNode");
        if (midsection != null)
        {
            sfx.transform.position = new Vector3(midsection.position.x, midsection.position.y, midsection.position.z - 5.0f);
        }
        else
        {
            sfx.transform.position = new Vector3(model.transform.position.x, model.transform.position.y, model.transform.position.z - 5.0f);
        }

        CheckLose();

        if (defended)
        {
            InitShield(true);
        }
    }

    /// <summary>
    /// Health reads zero without a health bar, so a fighter without one plays Lose here.
    /// </summary>
    public void CheckLose()
    {
        if (this.Health == 0.0f)
        {
            PlayAnimation(Animations.Lose);
        }
    }

    /// <summary>
    /// Does the same as GetHit without an effect or shield refresh.
    /// </summary>
    public void GetHitNoFx()
    {
        if (!AnimIsPlaying(Animations.Defend))
        {
            PlayAnimation(Animations.Damage);
        }

        if (this.Health == 0.0f)
        {
            PlayAnimation(Animations.Lose);
        }
    }

    public void CastSpell()
    {
        PlayAnimation(Animations.Spell);
    }

    public void Win()
    {
        PlayAnimation(Animations.Win);
        if (winSoundString != string.Empty)
        {
            SoundManager.Instance.PlaySound(winSoundString);
        }
    }

    /// <summary>
    /// The sound is skipped only for an empty string.
    /// </summary>
    public void Lose()
    {
        PlayAnimation(Animations.Lose);
        if (loseSoundString != string.Empty)
        {
            SoundManager.Instance.PlaySound(loseSoundString);
        }
    }

    /// <summary>
    /// Plays the clip directly instead of through PlayAnimation. The sound plays only when an
    /// Animation component exists.
    /// </summary>
    public void DoubleBust()
    {
        if (model != null)
        {
            Animation anim = model.GetComponentInChildren<Animation>();
            if (anim != null)
            {
                anim.Play(animNames[(int)BlackJackPlayer.Animations.DualBust]);
                anim.PlayQueued(animNames[(int)BlackJackPlayer.Animations.Idle]);

                if (dualBustSoundString != string.Empty)
                {
                    SoundManager.Instance.PlaySound(dualBustSoundString);
                }
            }
        }
    }

    public void Push()
    {
        if (model != null)
        {
            Animation anim = model.GetComponentInChildren<Animation>();
            if (anim != null)
            {
                anim.Play(animNames[(int)BlackJackPlayer.Animations.Push]);
                anim.PlayQueued(animNames[(int)BlackJackPlayer.Animations.Idle]);

                if (pushSoundString != string.Empty)
                {
                    SoundManager.Instance.PlaySound(pushSoundString);
                }
            }
        }
    }

    /// <summary>
    /// Returns the dialogs of every conversation whose threshold this hit crossed downward, in
    /// array order. With a threshold of 50, a drop from 60 to 40 fires it, but a drop from 50 to 30
    /// does not. Each conversation fires once, because spoken is set.
    /// </summary>
    public List<Dialog> TakeDamage(float healthDamage)
    {
        var convDialogs = new List<Dialog>();

        float preMovePct = this.HealthPercent;

        if(this.hbcc != null)
        {
            this.hbcc.TakeDamage(healthDamage);
        }

        float postMovePct = this.HealthPercent;

        if(conversations!=null)
        {
            for(int i=0; i<conversations.Length; ++i)
            {
                Debug.Log("convo check prepct " + preMovePct + " triggerpct " + conversations[i].val + "postPct " + postMovePct);

                if (!conversations[i].spoken && preMovePct > conversations[i].val && postMovePct <= conversations[i].val)
                {
                    conversations[i].spoken = true;
                    Conversation c = ConversationManager.Instance.GetConversation(conversations[i].ID);
                    if (c != null)
                    {
                        convDialogs.AddRange(c.dialogs);
                    }
                }
            }
        }

        return convDialogs;
    }

    public void HealDamage(float amount)
    {
        if (hbcc != null)
        {
            hbcc.HealDamage(amount);
        }
    }

    public void HealDamagePct(float amount)
    {
        if (hbcc != null)
        {
            hbcc.HealDamagePct(amount);
        }
    }

    public float HealthPercent
    {
        get { return hbcc != null ? hbcc.HealthPercent : 0.0f; }
    }

    /// <summary>
    /// The setter hands the health bar a copy by ref. Any value it adjusts is not kept here.
    /// </summary>
    public float Health
    {
        get { return hbcc != null ? hbcc.Health : 0.0f; }
        set
        {
            float newVal = value;
            if (hbcc != null)
            {
                hbcc.SetHealth(ref newVal);
            }
        }
    }

    public float Armor
    {
        get { return hbcc != null ? hbcc.Armor : 0.0f; }
        set
        {
            float newVal = value;
            if (hbcc != null)
            {
                hbcc.SetArmor(ref newVal);
            }
        }
    }

    public float ArmorPercent
    {
        get { return hbcc != null ? hbcc.ArmorPercent : 0.0f; }
    }

    /// <summary>
    /// Hides the indicator on the old hand before showing it on the new one, so only one indicator
    /// is lit.
    /// </summary>
    public void SetActiveHand(PlayerHand h)
    {
        this.hands[(int)this.activeHand].SetActiveIndicatorVisible(false);
        this.activeHand = h;
        this.hands[(int)this.activeHand].SetActiveIndicatorVisible(true);
    }

    public void SetActive(bool val)
    {
        this.hands[(int)this.activeHand].SetActiveIndicatorVisible(val);
    }

    /// <summary>
    /// Every equipped spell whose ID matches a snapshot is updated from it, duplicates included.
    /// </summary>
    public void UpdateSpells(List<MultiplayerTurn.SpellSnapshot> snaps)
    {
        foreach (MultiplayerTurn.SpellSnapshot s in snaps)
        {
            foreach (KeyValuePair<Spell, AISpellData> p in equippedSpells)
            {
                if (s.spellId == p.Key.ID)
                {
                    p.Key.UpdateFromSnapshot(s);
                }
            }
        }
    }

    public List<MultiplayerTurn.SpellSnapshot> GetSpellSnapshots()
    {
        List<MultiplayerTurn.SpellSnapshot> retList = new List<MultiplayerTurn.SpellSnapshot>();
        foreach (KeyValuePair<Spell, AISpellData> p in equippedSpells)
        {
            retList.Add(p.Key.GetSnapshot());
        }
        return retList;
    }

    /// <summary>
    /// Returns true as soon as any one equipped spell can be cast, and false when none can or none
    /// are equipped.
    /// </summary>
    public bool HasSpellsToCast(bool useInventory)
    {
        bool hasAllSpells = false;
        foreach (KeyValuePair<Spell, AISpellData> spellPair in equippedSpells)
        {
            if (spellPair.Key.CanCast(this, useInventory))
            {
                hasAllSpells = true;
                break;
            }
        }

        return hasAllSpells;
    }

    /// <summary>
    /// The double-down and blackjack achievements count for any fighter. Only the split achievement
    /// checks playersCharacter.
    /// </summary>
    public void WonHand(PlayerHand hand)
    {
        this.handWins[(int)hand] = true;

        if (this.hands[(int)hand].doubleDown)
        {
            AchievementManager.Instance.IncrementAchievement("ACH_WDDN", 1);
        }

        if (this.hands[(int)hand].IsBlackJack())
        {
            AchievementManager.Instance.IncrementAchievement("ACH_WBJK", 1);
        }
    }

    /// <summary>
    /// True when both hands are marked won. Both flags are cleared either way, so each call uses up
    /// the record.
    /// </summary>
    public bool DetermineSplitDoubleWin()
    {
        bool doubleWin = false;

        if (this.handWins[0] && this.handWins[1])
        {
            if (this.playersCharacter)
            {
                AchievementManager.Instance.IncrementAchievement("ACH_WSPL", 1);
            }

            doubleWin = true;
        }

        this.handWins[0] = false;
        this.handWins[1] = false;

        return doubleWin;
    }

    /// <summary>
    /// Returns whatever the health bar reports, or 0 when there is no health bar.
    /// </summary>
    public float DealHealthDamage(int amount)
    {
        return hbcc != null ? hbcc.TakeHealthDamage(amount) : 0f;
    }

    public float DealHealthDamagePct(float amount)
    {
        return hbcc != null ? hbcc.TakeHealthDamagePct(amount) : 0f;
    }

    public bool IsAlly()
    {
        return this.ally;
    }

    public float GetShieldReductionAmount()
    {
        return this.shieldReductionAmount;
    }

    /// <summary>
    /// The load result is handled by the fairyFX branch of AssetLoadedCb, which places the effect
    /// and plays Lose in reverse.
    /// </summary>
    public void PlayFairyFX()
    {
        AssetManager.Instance.LoadAsset("Particles/UIFX/Fairy", AssetLoadedCb, "fairyFX");
    }
}
