/*
 * Shows a floating damage or heal number built from five digit slots under this object. SetValue
 * splits the value into slots, asks AssetManager for each slot's texture and starts the motion,
 * and AssetLoadedCb applies each texture and tint when it arrives. Update counts down the display
 * timer, moves the object from its start to an end point, then bounces around that point with a
 * shrinking radius while easing its scale toward endScale.
 */
using UnityEngine;

public class DamagePlanesComponent : MonoBehaviour
{
	enum MoveState
	{
		Idle,
		Moving,
		Bouncing
	};

	public bool left;
	private float endScale;
	private float xSpacing;
	private float ySpacing;
	private float showDamageTimer;
	private Transform[] numbers;
	// The slots of the value last set: -1 is a slot not drawn.
	private int[] digits;
	MoveState moveState;
	Vector3 startPos;
	Vector3 endPos;
	Vector3 bouncePos;
	float bounceRadius;

	public void Show(bool val)
	{
		Renderer[] rs = this.gameObject.GetComponentsInChildren<Renderer>();
		foreach( Renderer r in rs )
		{
			r.enabled = val;
		}
		HideNumbers();
	}

	void Start()
	{
		Setup();
		startPos = this.transform.position;
		float ySpacing = 1.0f;
		// The end point is offset by +1 in x on the left side and -2 otherwise, and by +1 in y.
		float xSpacing = left ? 1.0f : -2.0f;
		endPos = new Vector3( startPos.x + xSpacing, startPos.y + ySpacing, startPos.z );
		endScale = 1.0f;
		moveState = MoveState.Idle;
	}

	/// <summary>
	/// Indexes numbers, so Setup must have run first; Start calls it.
	/// </summary>
	void HideNumbers()
	{
		for( int i = 0; i < 5; ++i )
		{
			numbers[i].renderer.enabled = false;
		}
		moveState = MoveState.Idle;
	}

	public void SetValue(int val, bool isNegative = true)
	{
		this.transform.position = startPos;
		// Scale starts at zero so that Update grows it back to endScale.
		this.transform.localScale = Vector3.zero;
		showDamageTimer = TuneMenu.Instance.showDamageTimer;
		bounceRadius = TuneMenu.Instance.combatNumberBounceRadius;
		// Four digits fit after the sign slot, so values above 9999 are clamped.
		if (val > 9999)
		{
			val = 9999;
		}
		digits = new int[5];
		if (val != 0)
		{
			digits[0] = 0;
			digits[1] = val/1000;
			digits[2] = (val - digits[1] * 1000)/100;
			digits[3] = (val - digits[1] * 1000 - digits[2] * 100)/10;
			digits[4] = val - digits[1] * 1000 - digits[2] * 100 - digits[3] * 10;
			// Leading zero slots become -1 (not drawn), and the slot just before the first nonzero
			// digit becomes -2 (the sign). For example, 345 gives 0,0,3,4,5 and then -1,-2,3,4,5,
			// while 9999 gives -2,9,9,9,9.
			for (int i = 0; i < 5; ++i)
			{
				if (digits[i] != 0)
				{
					digits[i-1] = -2; // the next highest number position will get the negative/plus
					break;
				}
				digits[i] = -1;
			}
		}
		else
		{
			// Zero is drawn as a sign in slot 3 and a 0 in slot 4.
			digits[0] = -1;
			digits[1] = -1;
			digits[2] = -1;
			digits[3] = -2;
			digits[4] = 0;
		}
		
		HideNumbers();		
		for (int i = 0; i < 5; ++i)
		{
			if (digits[i] == -2)
			{
				if (isNegative)
				{
					// The identifier has the form "digit|slot|sign", which AssetLoadedCb splits to
					// find the slot and the tint.
					AssetManager.Instance.LoadAsset("UI/Health Bar/Textures/damage_neg",AssetLoadedCb,"digit|"+i+"|-");
				}
				else
				{
					AssetManager.Instance.LoadAsset("UI/Health Bar/Textures/damage_plus",AssetLoadedCb,"digit|"+i+"|+");
				}
			}
			else if (digits[i] >= 0)
			{
				AssetManager.Instance.LoadAsset("UI/Health Bar/Textures/damage_0"+digits[i],AssetLoadedCb,"digit|"+i+"|"+(isNegative ? "-" : "+"));
			}
		}
		moveState = MoveState.Moving;
	}

	void BeginBounce()
	{
		// Picks a random offset of up to bounceRadius in both x and y from endPos.
		bouncePos = new Vector3(endPos.x + bounceRadius * Mathf.Cos(Random.Range(0.0f,360.0f)), endPos.y + bounceRadius * Mathf.Sin(Random.Range(0.0f,360.0f)), endPos.z);
		moveState = MoveState.Bouncing;
	}

	void Update()
	{
		if (showDamageTimer > 0.0f)
		{
			showDamageTimer = Mathf.Max(0.0f,showDamageTimer-Time.deltaTime);
			if (showDamageTimer == 0.0f)
			{
				HideNumbers();
			}
		}
		
		switch(moveState)
		{
		case MoveState.Moving:
		{
			// Squared lengths are compared, so a step that would overshoot snaps to the target
			// instead.
			Vector3 delta = (endPos-this.transform.position);
			float distance = delta.sqrMagnitude;
			delta.Normalize();
			delta *= TuneMenu.Instance.heartMoveSpeed*Time.deltaTime;
			if (delta.sqrMagnitude > distance)
			{
				transform.position = endPos;
				BeginBounce();
			}
			else
			{
				transform.position += delta;
			}
			break;
		}
		case MoveState.Bouncing:
		{
			Vector3 delta = (bouncePos-this.transform.position);
			float distance = delta.sqrMagnitude;
			delta.Normalize();
			delta *= TuneMenu.Instance.heartMoveSpeed*Time.deltaTime;
			if (delta.sqrMagnitude > distance)
			{
				transform.position = bouncePos;
				// Each bounce shrinks the radius. Once it reaches zero, the bounce point is endPos
				// itself and the object comes to rest there.
				bounceRadius = Mathf.Max(0.0f,bounceRadius-TuneMenu.Instance.combatNumberBounceDecrement);
				moveState = MoveState.Moving;
			}
			else
			{
				transform.position += delta;
			}
			break;
		}
		}
		
		// Only y is eased; x is set to endScale straight away and z to 1.
		if( this.transform.localScale.y > endScale )
		{
			float scaleY = this.transform.localScale.y - (TuneMenu.Instance.heartScaleSpeed * Time.deltaTime);
			if( scaleY < endScale )
			{
				this.transform.localScale = new Vector3( endScale, endScale, 1.0f );
			}
			else
			{
				this.transform.localScale = new Vector3( endScale, scaleY, 1.0f );
			}
		}
		else if( this.transform.localScale.y < endScale )
		{
			float scaleY = this.transform.localScale.y + (TuneMenu.Instance.heartScaleSpeed * Time.deltaTime);
			if( scaleY > endScale )
			{
				this.transform.localScale = new Vector3( endScale, endScale, 1.0f );
			}
			else
			{
				this.transform.localScale = new Vector3( endScale, scaleY, 1.0f );
			}
		}
	}
	
	public void Setup()
	{
		numbers = new Transform[5];
		for( int i = 0; i < 5; ++i )
		{
			numbers[i] = this.transform.Search("damage_"+i);
		}
	}	
	
	
	public void AssetLoadedCb(UnityEngine.Object o, string identifier)
	{
		string[] parms = identifier.Split('|');
		if( parms[0] == "digit" )
		{
			int slot = int.Parse(parms[1]);
			numbers[slot].renderer.material.mainTexture = o as Texture;
			// A load that finishes after a newer value or after the timer shows no stale slot.
			numbers[slot].renderer.enabled = showDamageTimer > 0.0f && digits[slot] != -1;
			// The sign part of the identifier picks healColor for "+" and damageColor for "-".
			numbers[slot].renderer.material.color = parms[2] == "+" ? TuneMenu.Instance.healColor : TuneMenu.Instance.damageColor;
		}
	}
}
