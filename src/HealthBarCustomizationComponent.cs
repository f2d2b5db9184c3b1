/*
 * Drives a floating heart display of health and armor that follows a head bust object, plus a
 * five-slot row of damage or heal digits. Setup must run before anything else. It fixes the
 * maximums and the ally side, and it finds the digit planes that SetValue, HideNumbers and
 * AssetLoadedCb index. The damage and heal methods change health, then SetValue either forwards
 * the amount to a DamagePlanesComponent or requests digit textures from AssetManager, and its
 * callback fills the planes. Update eases position, scale and bar widths toward their targets each
 * frame at TuneMenu speeds, and hides the digits when the display timer runs out.
 */
using UnityEngine;

public class HealthBarCustomizationComponent : MonoBehaviour {
	float armor;
	float health;
	float maxHealth;
	float maxArmor;
	private Vector3 targetPos;
	private float targetScale;
	private GameObject headBust;
	private bool ally;
	private GameObject heartFX;
	private float xSpacing;
	private float ySpacing;
	private float showDamageTimer;
	private Transform healthBar;
	private Transform healthFxNode;
	private Transform armorBar;
	private Transform armorFxNode;
	/// <summary>
	/// Five digit planes found in Setup by name; for non-allies each plane's x scale is negated,
	/// offsetting the negated x scale of the whole display.
	/// </summary>
	private Transform[] numbers;
	
	private bool collapsed;
	public DamagePlanesComponent dpc;
	private GameObject healthFx;

	private GameObject armorFx;
	
	/// <summary>
	/// Toggles every child renderer, then hides the digits even when showing, so no digits appear
	/// until SetValue loads new ones.
	/// </summary>
	public void Show(bool val)
	{
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)	r.enabled = val;
		HideNumbers();		
	}

	/// <summary>
	/// Current value as a 0 to 100 share of the maximum.
	/// </summary>
	public float HealthPercent { get {return (health / maxHealth) * 100f; } }
	public float ArmorPercent	{ get {return (armor / maxArmor) * 100f; } }

	/// <summary>
	/// Bars and fx nodes are looked up by name; Update skips any bar whose lookup gave null.
	/// </summary>
	void Start()
	{
		healthBar = transform.Search("hb_Bar");
		armorBar = transform.Search("hb_armorBar");
		healthFxNode = transform.Search("hb_Null");
		armorFxNode = transform.Search("ab_Null");	
	}

	void HideNumbers()
	{
		for (int i=0; i<5; i++)
			numbers[i].renderer.enabled = false;		
	}

	/// <summary>
	/// When dpc is set, the whole display is handed over to it and no timer or textures are touched
	/// here.
	/// </summary>
	void SetValue(int val, bool isNegative = true)
	{
		if(dpc != null)
		{
			dpc.SetValue(val, isNegative);
			return;
		}
		// Restarts the display countdown; Update hides the digits when it reaches zero.
		showDamageTimer = TuneMenu.Instance.showDamageTimer;
		
		//Cap number at 9999
		if (val > 9999)
			val = 9999;	
		
		// Slot codes: -1 is empty, -2 is the sign placed just left of the first nonzero digit. For
		// example, 42 gives [0,0,0,4,2] and then [-1,-1,-2,4,2]. The 9999 cap keeps slot 0 free
		// for the sign.
		int[] digits = new int[5];
		if (val != 0)
		{
			digits[0] = 0;
			digits[1] = val / 1000;
			digits[2] = (val - (digits[1] * 1000)) / 100;
			digits[3] = (val - (digits[1] * 1000) - (digits[2] * 100)) / 10;
			digits[4] = val - (digits[1] * 1000) - (digits[2] * 100) - (digits[3] * 10);
			
			//get rid of leading 0's
			for (int i=0; i<5; i++)
			{
				// digits[0] is always 0, so index 0 is marked empty before any i-1 lookup, which
				// only happens at i of 1 or more.
				if (digits[i] != 0) {
					digits[i-1] = -2;	
					break;
				} else digits[i] = -1;
					
			}
		}
		else
		{
			// Zero is shown as a sign followed by a single 0.
			digits[0] = -1;
			digits[1] = -1;
			digits[2] = -1;
			digits[3] = -2;
			digits[4] = 0;	
		}
		
	
		// Textures arrive later through AssetLoadedCb, so old digits are hidden first and each
		// slot reappears only when its texture lands.
		HideNumbers();
		for (int i=0; i<5; i++)
		{
			// The slot index is mirrored (4-i) for non-allies. The identifier carries the slot and
			// sign so the callback can place the texture and choose its colour.
			if (digits[i] == -2)
			{
				if (isNegative)
				{
					AssetManager.Instance.LoadAsset("UI/Health Bar/Textures/hb_dash", new AssetManager.AssetDownloadedCallback(AssetLoadedCb),
						"digit|" + (ally ? i : 4-i) + "|-");
				}
				else
				{
					AssetManager.Instance.LoadAsset("UI/Health Bar/Textures/hb_plus", new AssetManager.AssetDownloadedCallback(AssetLoadedCb), 
						"digit|" + (ally ? i : 4-i) + "|+");
				}
			}
			else if (digits[i] >= 0)
				AssetManager.Instance.LoadAsset("UI/Health Bar/Textures/hb_0"+digits[i], new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "digit|" + (ally ? i : 4-i) + "|" + (isNegative ? "-" : "+"));
		}
	}

	void Update()
	{		
		// Clamped at 0 so the equality check below fires only on the frame the countdown ends.
		if (showDamageTimer > 0f)
		{
			showDamageTimer = Mathf.Max(0f, showDamageTimer - Time.deltaTime);	
			if (showDamageTimer == 0f)
				for (int i=0; i<5; i++)
					numbers[i].renderer.enabled = false;
		}
		
		if (headBust != null)
		{
			if (ally)
			{
				// Keeps the target one unit beyond the bust on z, as Setup does.
				targetPos = new Vector3(headBust.transform.position.x, headBust.transform.position.y, headBust.transform.position.z + 1f);
			}
			else
			{
				targetPos = new Vector3(headBust.transform.position.x, headBust.transform.position.y, headBust.transform.position.z + 1f);
			}
		}
		
		// Steps toward the target at heartMoveSpeed per second, comparing squared lengths; if the
		// step would overshoot, it snaps to targetPos.
		Vector3 diff = targetPos - transform.position;
		float mag = diff.sqrMagnitude;
		diff.Normalize();
		diff *= TuneMenu.Instance.heartMoveSpeed * Time.deltaTime;
		if (diff.sqrMagnitude > mag)	transform.position = targetPos;
		else	transform.position += diff;
		
		
		// Collapsing eases the scale to 0. The y scale is the reference value, and x takes a
		// negative sign for non-allies.
		float ts = collapsed ? 0f : targetScale;
		if (transform.localScale.y > ts)
		{
			float scale = transform.localScale.y - TuneMenu.Instance.heartScaleSpeed * Time.deltaTime;
			if (scale < ts)
				transform.localScale = new Vector3(ally ? ts : -ts, ts, 1f);
			else
				transform.localScale = new Vector3(ally ? scale : -scale, scale, 1f);
		}
		else if (transform.localScale.y < ts)
		{
			float scale = transform.localScale.y + TuneMenu.Instance.heartScaleSpeed * Time.deltaTime;
			if (scale > ts)
				transform.localScale = new Vector3(ally ? ts : -ts, ts, 1f);
			else
				transform.localScale = new Vector3(ally ? scale : -scale, scale, 1f);	
		}
		
		// Set when the armor bar moves this frame; the health bar then waits.
		bool armorAnimating = false;

		//update armor visual
		if (armorBar != null)
		{
			if (maxArmor == 0f)
			{
				// With no armor capacity the bar is emptied and its children are detached.
				armorBar.transform.DetachChildren();
				armorBar.localScale = new Vector3(0f, armorBar.localScale.y, armorBar.localScale.z);
			}
			else
			{
				float per = armor / maxArmor;
				// Below 10 percent, the bar's children are detached so they no longer scale with
				// it.
				if (per < 0.1f)
					armorBar.transform.DetachChildren();

				if (armorBar.localScale.x > per)
				{
					float scale = Mathf.Max(per, armorBar.localScale.x - TuneMenu.Instance.healthBarSpeed * Time.deltaTime);
					armorBar.localScale = new Vector3(scale, armorBar.localScale.y, armorBar.localScale.z);
					armorAnimating = true;
				}
				else if (armorBar.localScale.x < per)
				{
					float scale = Mathf.Min(per, armorBar.localScale.x + TuneMenu.Instance.healthBarSpeed * Time.deltaTime);
					armorBar.localScale = new Vector3(scale, armorBar.localScale.y, armorBar.localScale.z);
					armorAnimating = true;
				}
			}
		}

		//update heart HP visual
		if (healthBar != null && !armorAnimating)
		{
			// Runs only once the armor bar has reached its target, so armor changes play out
			// before health changes.
			float per = health / maxHealth;
			if (per < 0.1f)
				healthBar.transform.DetachChildren();

			if (healthBar.localScale.x > per)
			{
				float scale = Mathf.Max(per, healthBar.localScale.x - TuneMenu.Instance.healthBarSpeed * Time.deltaTime);
				healthBar.localScale = new Vector3(scale, healthBar.localScale.y, healthBar.localScale.z);
			}
			else if (healthBar.localScale.x < per)
			{
				float scale = Mathf.Min(per, healthBar.localScale.x + TuneMenu.Instance.healthBarSpeed * Time.deltaTime);
				healthBar.localScale = new Vector3(scale, healthBar.localScale.y, healthBar.localScale.z);
			}
		}
	}

	public void SetScale(float val)
	{
		targetScale = val;	
	}
	
	/// <summary>
	/// maxHealth comes from the starting health, and armor is capped at TuneMenu's maxArmor.
	/// Position and scale snap at once, so Update starts from these values.
	/// </summary>
	public void Setup(float _health, float _armor, GameObject _headBust, bool _ally)
	{
		ally = _ally;
		headBust = _headBust;
		maxHealth = health = _health;
		maxArmor = TuneMenu.Instance.maxArmor;
		armor = Mathf.Min(_armor, maxArmor);
		
		
		if (headBust != null)
		{
			targetPos = new Vector3(headBust.transform.position.x, headBust.transform.position.y, headBust.transform.position.z + 1f);
			transform.position = targetPos;
		}
		
		targetScale = TuneMenu.Instance.activeCharacterHeartScale;
		transform.localScale = new Vector3(ally ? targetScale : -targetScale, targetScale, 1f);
		
		numbers = new Transform[5];
		for (int i=0; i<5; i++)
		{
			numbers[i] = transform.Search("numberPlane0"+(i+1));
			
			if (!ally)
				numbers[i].localScale = new Vector3(-numbers[i].localScale.x, numbers[i].localScale.y, numbers[i].localScale.z);
		}
	}

	public void TakeDamage(float amt)
	{
		// Passes the delta returned by TakeHealthDamage, truncated to int, to SetValue.
		SetValue((int)TakeHealthDamage(amt));
	}

	public float TakeHealthDamage(float amount)
	{
		float pastHealth = health;
		// Clamped at 0, so delta is the health actually lost: health 30 and amount 50 give health
		// 0 and delta 30.
		health = Mathf.Max(0f, health - amount);
		float delta = pastHealth - health;

		// if damage is applied, show fx
		if (delta > 0)
		{
			AssetManager.Instance.LoadAsset("Particles/UIFX/HeartFade", new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "healthFx");
		}

		SetValue((int)delta);

		return delta;
	}

	public float TakeHealthDamagePct(float amount)
	{
		float pastHealth = health;

		float convertFromPct = amount / 100f;
		// The percent applies to current health: health 200 and amount 25 remove 50.
		float amountToDecreaseBy = convertFromPct * health;
		health = Mathf.Max(0, health - amountToDecreaseBy );
		float delta = pastHealth - health;

		if (delta > 0)
		{
			AssetManager.Instance.LoadAsset("Particles/UIFX/HeartFade", new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "healthFx");
		}

		SetValue((int)delta);

		return delta;
	}

	public void AssetLoadedCb(Object o, string identifier)
	{
		// Identifiers are "digit|slot|sign", "healthFx" or "armorFx".
		string[] args = identifier.Split('|');
		if (args[0] == "digit")
		{
			int slot = int.Parse(args[1]);
			numbers[slot].renderer.material.mainTexture = o as Texture;
			numbers[slot].renderer.enabled = true;
			numbers[slot].renderer.material.color = (args[2] == "+" ? TuneMenu.Instance.healColor : TuneMenu.Instance.damageColor);
		}

		else if (args[0] == "healthFx")
		{
			if (healthFx != null)
			{
				// Destroys the previous effect so at most one of each exists.
				Destroy(healthFx);
			}

			healthFx = Instantiate(o as GameObject) as GameObject;

			healthFx.transform.parent = healthFxNode;
			healthFx.transform.position = new Vector3(healthFxNode.position.x, healthFxNode.position.y, healthFxNode.position.z - 5);
		}

		else if (args[0] == "armorFx")
		{
			if (armorFx != null)
			{	
				Destroy(armorFx);
			}

			armorFx = Instantiate(o as GameObject) as GameObject;
			
			armorFx.transform.parent = healthFxNode; // yep this is right!
			armorFx.transform.position = new Vector3(armorFxNode.position.x, armorFxNode.position.y, armorFxNode.position.z - 5);
		}
	}

	public void HealDamage(float amount)
	{
		float pastHealth = health;
		// Capped at maxHealth. isNegative is false, so the digits show a plus and use healColor.
		health = Mathf.Min(maxHealth, health + amount);
		float delta = health - pastHealth;
		SetValue((int)delta, false);

		if (delta > 0)
		{
			AssetManager.Instance.LoadAsset("Particles/UIFX/HeartFade", new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "healthFx");
		}
	}

	public void HealDamagePct(float amount)
	{
		float pastHealth= health;

		float convertFromPct = amount / 100f;
		// The percent applies to maxHealth: max 200, health 195 and amount 10 give health 200 and
		// delta 5.
		float amountToDecreaseBy = convertFromPct * maxHealth;

		health = Mathf.Min(maxHealth, health + amountToDecreaseBy );
		float delta = health - pastHealth;
		SetValue((int)delta, false);

		if (delta > 0)
		{
			AssetManager.Instance.LoadAsset("Particles/UIFX/HeartFade", new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "healthFx");
		}

	}

	public void SetHealth(ref float hp)
	{
		// Leftover beyond the maximum is written back: hp 150 and max 100 give health 100 and hp
		// 50.
		health = Mathf.Min(hp, maxHealth);
		hp = hp - health;
	}

	public void SetArmor(ref float ap)
	{
		// Same overflow handoff as SetHealth, against maxArmor.
		armor = Mathf.Min(ap, maxArmor);
		ap = ap - armor;
	}

	public float Health { get { return health; } }
	public float Armor { get { return armor; } }

	public bool IsArmorFull()
	{
		// Exact float comparison; true when armor was capped to maxArmor or set to exactly that
		// value.
		return armor == maxArmor;
	}

	/// <summary>
	/// Only sets the flag; Update eases the scale toward 0 or back to targetScale.
	/// </summary>
	public void Collapse(bool val) {collapsed = val;}
	public void ToggleCollapse() {Collapse(!collapsed);}
}
