/*
 * Wraps a cloned button model as a touch button with a pressed look, a timed slide and an optional
 * number counter. Textures arrive asynchronously from AssetManager. Its callback, TextureLoadedCb,
 * stores the button images or puts digit images on counter planes, routed by the identifier
 * string. The owner must call Update every frame, since the class is no MonoBehaviour. Update
 * advances a slide started by MoveTo and then polls a single touch, firing pressedCallback when a
 * touch that began on the button ends on it. SetTexture is the one place that derives texture,
 * scale and depth from the down state, the tutorial flag and posZ, so other code calls it after
 * changing any of these.
 */
using System;
using UnityEngine;

public class BattleUIButton
{
	public const float NormalScale = 1.0f;
	public const float PressedScale = 1.1f;
	public const float PressedZOffset = -1.0f;

    protected bool tapped = false;

    /// <summary>
    /// down is whether this frame's touch is over the button. prevDown holds last frame's value, so
    /// SetTexture only runs when the two differ.
    /// </summary>
    protected bool down = false;
    protected bool prevDown = false;

    protected int val = 0;

    protected int tapCt = 0;

    protected GameObject button = null;

    public int pressIndex = -1;

    protected System.Action<BattleUIButton> pressedCallback = null;
	/// <summary>
	/// Set only when a touch begins on the button and cleared when any touch ends, so the callback
	/// needs the whole tap to start on this button.
	/// </summary>
	private bool pressed = false;

    /// <summary>
    /// When false, Update skips input and tutorial flashing, but a running slide still advances.
    /// </summary>
    public bool pressesAllowed = true;

    protected Vector3 startPos = new Vector3(0.0f, 0.0f, 0.0f);
    protected Vector3 endPos = new Vector3(0.0f, 0.0f, 0.0f);
    protected bool moving = false;
    protected float secondsToMove = 0.0f;
    protected float moveTimer = 0.0f;

    private Texture normalTexture=null;
    private Texture touchedTexture=null;


    private float texToggleTimer=0f;
    private bool isActiveInTutorial=false;

    /// <summary>
    /// Resting depth. SetTexture rewrites position.z from it on every call, so depth must be set
    /// through Z, or it is overwritten on the next texture change.
    /// </summary>
    private float posZ = 0.0f;


    /// <summary>
    /// Both textures stay null until AssetManager calls back. Each callback re-runs SetTexture so
    /// the loaded image shows at once.
    /// </summary>
    public BattleUIButton( GameObject buttonBaseModel, string nTex, string pTex, System.Action<BattleUIButton> callback, int index = -1, bool flipped = false, string tutorialTex = "")
    {
            button = UnityEngine.Object.Instantiate(buttonBaseModel) as GameObject;
            // Named after its image (e.g. "Button_Hit"), so each button can be told apart by name.
            button.name = nTex.Substring(nTex.LastIndexOf('/') + 1);

            AssetManager.Instance.LoadAsset( nTex, TextureLoadedCb, "normal" );
        AssetManager.Instance.LoadAsset( pTex, TextureLoadedCb, "touched" );

            pressedCallback = callback;
            pressIndex = index;

            // A horizontal flip negates the scale on x. SetTexture keeps the sign of x when it
            // writes the scale, so the flip stays.
            if (flipped && button != null)
						{
							button.transform.localScale = new Vector3(-button.transform.localScale.x, button.transform.localScale.y, button.transform.localScale.z);
						}
						button.transform.position = new Vector3(TuneMenu.Instance.battleUIOrigin.x, TuneMenu.Instance.battleUIOrigin.y, TuneMenu.Instance.battleUIOrigin.z);
    }

    /// <summary>
    /// Routes by identifier: "normal" and "touched" store a button image, and "d&lt;n&gt;" puts a
    /// digit image on counter slot n. For example "d3" parses to slot 3 and sets counterDigits[3].
    /// Slots outside the array and a bare "d" are ignored.
    /// </summary>
    public void TextureLoadedCb( UnityEngine.Object o, string identifier )
  {
	if (identifier == "normal" || identifier == "touched" || identifier == "tutorial")
	{
		if (identifier == "normal")
		{
			this.normalTexture = (Texture)o;
		}
		if (identifier == "touched")
		{
			this.touchedTexture = (Texture)o;
		}
		if (identifier == "tutorial")
		{
		}

		this.SetTexture();
	}
	else
	{
		if (identifier.Length > 1 && identifier[0] == 'd')
		{
			int slot = int.Parse(identifier.Substring(1));
			
			if (slot >= 0 && slot < this.counterDigits.Length)
			{
				Transform digit = this.counterDigits[slot];
				digit.renderer.material.mainTexture = (Texture)o;
			}
		}
	}
  }

    /// <summary>
    /// Renderer bounds are in world space and so include scale: a button with a base width of 2
    /// reports 2.2 while pressed at PressedScale.
    /// </summary>
    public float Width
	{
    	get
    	{
			if (button != null)
			{
            	return button.transform.renderer.bounds.size.x;
			}
			
        	return 0.0f;
    	}
	}

    public void Update()
    {
        if (moving == true)
        {
                moveTimer += Time.deltaTime;
                // With secondsToMove 0.5, after 0.2 s t is 0.4. Clamping stops a long frame from
                // overshooting endPos.
                float t = Mathf.Clamp(moveTimer/secondsToMove,0f,1f);

            if (button != null)
                button.transform.position = Vector3.Lerp(startPos, endPos, t);

            if (t >= 1.0f)
            {
                    button.transform.position = endPos;

                moving = false;
                startPos = new Vector3(0.0f, 0.0f, 0.0f);
                endPos = new Vector3(0.0f, 0.0f, 0.0f);
                moveTimer = 0.0f;
                secondsToMove = 0.0f;
            }
        }
        if (moving == false&&pressesAllowed&&!ExitCombatPopupManager.Instance.IsActive())
        {
            if (button != null)
            {
                // Saved before down is recomputed below, so the comparison further down sees the
                // change made this frame.
                prevDown = down;
                bool visible=button.transform.renderer.enabled;

                if(visible){
                    // Click input.
                    if (Input.touchCount == 1)
                    {
                        if (Input.GetTouch(0).phase == TouchPhase.Began)
                        {
                            tapped = true;
                        }
                    }

                    // tapped is cleared when the finger drags or lifts. Nothing in this class
                    // reads it.
                    if ((Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved) || Input.touchCount == 0)
                    {
                        tapped = false;
                    }

                    // Reset every frame; it becomes true again only while the ray hits the button.
                    down = false;

                    if (Input.touchCount == 1)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit hit = new RaycastHit();
                        if (Physics.Raycast(ray, out hit))
                        {
                            // Compares with the root object, so only the root's collider counts as
                            // a hit.
                            if (hit.transform.gameObject == button)
                            {
                                down = true;
                                if (Input.GetTouch(0).phase == TouchPhase.Began)
                                {
                                    pressed = true;
                                }
                                else if (Input.GetTouch(0).phase == TouchPhase.Ended)
                                {
                                    tapped = false;
                                    if (pressedCallback != null&&pressed)
                                    {
                                        pressedCallback(this);
                                    }
                                    down = false;
                                }
                            }
                        }

                        // Cleared wherever the touch ends, so a later touch that ends on the
                        // button without beginning there does not fire.
                        if (Input.GetTouch(0).phase == TouchPhase.Ended)
                        {
                            pressed = false;
                        }
                    }
                    // END click input

                    if (prevDown != down)
                    {
                        SetTexture();
                    }
                }
                else
                {
                    // A hidden button never counts as down. prevDown was already updated, so no
                    // texture change is triggered.
                    down = false;
                }
            }


            // Flashing lives inside the input gate, so it pauses while the button slides or
            // presses are disallowed.
            if(isActiveInTutorial){
                texToggleTimer+=Time.deltaTime;
                if(texToggleTimer>=TuneMenu.Instance.tutorialFlashTimer){
                    texToggleTimer = 0;
                    SetTexture();
                }
            }
        }
    }

		/// <summary>
		/// A positive time starts a linear slide from the current position. Zero or a negative time
		/// jumps at once and cancels any slide in progress.
		/// </summary>
		public void MoveTo(Vector3 endPosition, float timeToMove)
		{
            if (timeToMove > 0.0f)
            {
                if (button != null)
                {
                    startPos = new Vector3(button.transform.position.x, button.transform.position.y, button.transform.position.z);
                    endPos = endPosition;
                    secondsToMove = timeToMove;
                    moving = true;
                    moveTimer = 0.0f;
                }
            }
            else if (button != null)
            {
                button.transform.position = endPosition;

                moving = false;
                startPos = new Vector3(0.0f, 0.0f, 0.0f);
                endPos = new Vector3(0.0f, 0.0f, 0.0f);
                moveTimer = 0.0f;
                secondsToMove = 0.0f;
            }
        }


        /// <summary>
        /// Switches the root renderer, all child renderers and the root collider. The collider is
        /// what the raycast in Update hits.
        /// </summary>
        public void SetVisible(bool show)
        {
            if (button != null)
            {
                button.transform.renderer.enabled =  show;
                Renderer[] rs = button.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in rs) r.enabled = show;

                if (button.transform.collider != null)
                {
                    button.transform.collider.enabled = show;
                }

                // Runs after the child loop, which may have switched on counter planes that are
                // not in use; this turns those slots back off.
                UpdateDigitVisibility( show );

                SetTexture();
            }
        }
        /// <summary>
        /// While down, it shows the touched image with scale 1.1 and z at posZ - 1. Otherwise it
        /// shows the normal image at scale 1 and z at posZ. The sign of x is read from the current
        /// scale, so a flipped (-1,1,1) becomes (-1.1,1.1,1) when pressed.
        /// </summary>
        public void SetTexture()
        {
            if (button != null)
            {
                if (down == true)
                {
                button.transform.renderer.material.mainTexture = touchedTexture;
                button.transform.localScale = new Vector3(button.transform.localScale.x < 0.0f ? -PressedScale : PressedScale,PressedScale, 1.0f);
                    button.transform.position = new Vector3(button.transform.position.x, button.transform.position.y, (posZ) + PressedZOffset);
                }
                else
                {
                    // In tutorial mode each call swaps the two images, so calls from SetVisible or
                    // a texture load also advance the flash.
                    if(isActiveInTutorial){
                        if (button.transform.renderer.material.mainTexture == normalTexture){
                            button.transform.renderer.material.mainTexture = touchedTexture;
                        }else{
                            button.transform.renderer.material.mainTexture = normalTexture;
                        }
                    }else{
                        button.transform.renderer.material.mainTexture = normalTexture;	
                    }

                button.transform.localScale = new Vector3(button.transform.localScale.x < 0.0f ? -1.0f : 1.0f, 1.0f, 1.0f);
                    button.transform.position = new Vector3(button.transform.position.x, button.transform.position.y, (posZ)+0);
                }
            }

        }


        public void SetAlpha(float alpha)
        {
        }


        public void Destroy()
        {
            if (button != null)
            {
                UnityEngine.Object.Destroy(button);
            }

            pressedCallback = null;
        }
		
		/// <summary>
		/// Transform.position is a struct, so it is copied, changed and written back. Assigning
		/// position.x directly would not compile.
		/// </summary>
		public float X
			{
				set
				{
					if (button != null)
					{
						Vector3 position = button.transform.position;
						position.x = value;
						button.transform.position = position;
					}
				}
						
				get
				{
					if (button == null)
					{
						return 0.0f;
					}
					
					return button.transform.position.x;
				}
			}
			
			public float Y
			{
				set
				{
					if (button != null)
					{
						Vector3 position = button.transform.position;
						position.y = value;
						button.transform.position = position;
					}
				}
						
				get
				{
					if (button == null)
					{
						return 0.0f;
					}
					
					return button.transform.position.y;
				}
			}
			
			/// <summary>
			/// The getter returns posZ, not the transform's z, which sits at posZ - 1 while the
			/// button is pressed.
			/// </summary>
			public float Z
			{
				set
				{
                    posZ = value;
					if (button != null)
					{
						Vector3 position = button.transform.position;
						position.z = posZ;
						button.transform.position = position;
					}
				}
							
				get
				{
					return posZ;
				}
			}

            public bool IsVisible
            {
                get
                {
                    return button.transform.renderer.enabled;
                }
            }



			/// <summary>
			/// Resetting the timer puts the next flash a full interval away. Turning the mode on
			/// swaps the image at once if the button is not down; turning it off restores the
			/// normal image.
			/// </summary>
			public void SetTutorial(bool active){
				isActiveInTutorial = active;
				texToggleTimer = 0;
				SetTexture();
			}



			
			
			/// <summary>
			/// Five planes: slots 0–2 hold hundreds, tens and ones for three digits, slots 3–4 hold
			/// a two-digit number, and slot 1 alone shows a single digit.
			/// </summary>
			Transform[] counterDigits = null;
            bool[] digitVisible = null;
			
			/// <summary>
			/// Looks up digitPlane_01 to digitPlane_05. A plane that is not found stays null and is
			/// skipped later. All slots start hidden.
			/// </summary>
			public void InitializeCounterDigits()
			{
            if (button == null) return;
            
            counterDigits = new Transform[5];

            for (int x = 0; x < counterDigits.Length; x++)
            {
                counterDigits[x] = button.transform.Search("digitPlane_0" + (x+1));
            }

            digitVisible = new bool[5];
            for (int x = 0; x < digitVisible.Length; x++)
            {
                digitVisible[x] = false;
            }

            UpdateDigitVisibility();	
			}

            /// <summary>
            /// A slot's renderer is on only if that slot is in use and vis is true.
            /// </summary>
            public void UpdateDigitVisibility(bool vis=true)
            {
                if (counterDigits == null) return;

                for (int x = 0; x < counterDigits.Length; x++){
                    if (counterDigits[x] != null){
                        counterDigits[x].renderer.enabled = digitVisible[x] && vis;
                    }
                }
            }
			
			/// <summary>
			/// Clamps to 0–999, so negatives show 0 and 1234 shows 999. For example, 257 gives 2, 5
			/// and 7 in slots 0–2, and 105 still uses three slots with a middle 0. 42 gives 4 and 2
			/// in slots 3–4, and 7 or 0 goes alone in slot 1. The parameter hides the val field.
			/// </summary>
			public void SetCounter(int val)
			{
            if (counterDigits == null) return;

			val = Mathf.Clamp(val,0,999);

			int digit1 = 0;
			int digit2 = 0;
			int digit3 = 0;

			digit1 = val / 100;
			val %= 100;

			digit2 = val / 10;
			val %= 10;

			digit3 = val;

			if (digit1 != 0)
			{
				// There are three digits.
				AssetManager.Instance.LoadAsset("UI/Battle Buttons/Textures/" + digit1, TextureLoadedCb, "d" + 0);
				AssetManager.Instance.LoadAsset("UI/Battle Buttons/Textures/" + digit2, TextureLoadedCb, "d" + 1);
				AssetManager.Instance.LoadAsset("UI/Battle Buttons/Textures/" + digit3, TextureLoadedCb, "d" + 2);

				digitVisible[0] = true;
				digitVisible[1] = true;
				digitVisible[2] = true;
				digitVisible[3] = false;
				digitVisible[4] = false;
			}
			else if (digit2 != 0)
			{
				// There are two digits.
				AssetManager.Instance.LoadAsset("UI/Battle Buttons/Textures/" + digit2, TextureLoadedCb, "d" + 3);
				AssetManager.Instance.LoadAsset("UI/Battle Buttons/Textures/" + digit3, TextureLoadedCb, "d" + 4);

				digitVisible[0] = false;
				digitVisible[1] = false;
				digitVisible[2] = false;
				digitVisible[3] = true;
				digitVisible[4] = true;
			}
			else
			{
				// Just decimal place 1 visible.
				AssetManager.Instance.LoadAsset("UI/Battle Buttons/Textures/" + digit3, TextureLoadedCb, "d" + 1);

				digitVisible[0] = false;
				digitVisible[1] = true;
				digitVisible[2] = false;
				digitVisible[3] = false;
				digitVisible[4] = false;
			}

			// The new layout shows at once on a visible button, and stays hidden on a hidden one.
			UpdateDigitVisibility(button.transform.renderer.enabled);
			}

			/// <summary>
			/// Kept only on this object; it is never written to the GameObject's tag.
			/// </summary>
			private string mTag = string.Empty;
			
			public string Tag
			{
    			get    
    			{
        			return mTag;
    			}
			    set
			    {
			        mTag = value;
			    }
			}
}
