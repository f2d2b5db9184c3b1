using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class Card
{
	// Card suit character id
	[XmlAttribute("suit")]
	public string suit;
	// Card value
	[XmlAttribute("value")]
	public int val;
	// Card split
	[XmlAttribute("split")]
	public int split;
	// Card texture name
	[XmlAttribute("tex")]
	public string tex;
	
	[XmlIgnore]
	public bool revealed;
	[XmlIgnore]
	public bool addable = true;
	[XmlIgnore]
	public GameObject mesh;

	[XmlIgnore]
	private Vector3 targetPos;
	[XmlIgnore]
	private float rotFan;
	[XmlIgnore]
	private float rotFanMaxSqMag;
	
	[XmlIgnore]
	private float rotRate;
	
	[XmlIgnore]
	private Transform cardMeshTransform;
	[XmlIgnore]
	private Transform centerTransform;
	[XmlIgnore]
	private Transform shadowTransform1;
	[XmlIgnore]
	private Transform shadowTransform2;
	
	public Card()
	{
		revealed = false;
		rotRate = 180.0f;
		rotFanMaxSqMag = 1;
	}
	
	// position getter/setters
	[XmlIgnore]
	public float X
	{
		get 
		{ 
			if (mesh != null)
				return mesh.transform.position.x;
			else
				return 0.0f;
		}
		
		set 
		{ 
			if (mesh != null)
				mesh.transform.position = new Vector3(value, mesh.transform.position.y, mesh.transform.position.z);
		}
	}
	
	[XmlIgnore]
	public float Y
	{
		get 
		{ 
			if (mesh != null)
				return mesh.transform.position.y;
			else
				return 0.0f;
		}
		
		set 
		{ 
			if (mesh != null)
				mesh.transform.position = new Vector3(mesh.transform.position.x, value, mesh.transform.position.z);
		}
	}
	
	[XmlIgnore]
	public float Z
	{
		get 
		{ 
			if (mesh != null)
				return mesh.transform.position.z;
			else
				return 0.0f;
		}
		
		set 
		{ 
			if (mesh != null)
				mesh.transform.position = new Vector3(mesh.transform.position.x, mesh.transform.position.y, value);
		}
	}
	
	// return if the card's at its target position.
	public bool AtTargetPos
	{
		get
		{
			return mesh != null && mesh.transform.position == targetPos;
		}
	}
	
	// Per frame
	public void Update()
	{
		if (mesh != null)
		{
			// update fan
			Vector3 fanVec = mesh.transform.position - targetPos;
			float curFanSqMag = fanVec.sqrMagnitude;
			// Scale runs from 0 where FanTo was called up to 1 at the target, e.g. max 4 and
			// current 1 gives 0.75 of rotFan. A zero max gives full rotFan at once.
			float fanScale = 1.0f - (rotFanMaxSqMag != 0 ? curFanSqMag / rotFanMaxSqMag : 0);
			mesh.transform.eulerAngles = new Vector3(0, 0, fanScale * rotFan);
			
			// do movement over time
			Vector3 vec = targetPos - mesh.transform.position;
			float vecSqMag = vec.sqrMagnitude;
			vec.Normalize();
			vec *= TuneMenu.Instance.cardMoveSpeed * Time.deltaTime;
			
			// if the step vector is too big, just snap it to its destination
			if (vec.sqrMagnitude > vecSqMag)
			{
				mesh.transform.position = targetPos;
			}
			else
			{
				mesh.transform.position = mesh.transform.position + vec;
			}
		}
	}
	
	public void MoveTo(float x, float y, float z)
	{
		targetPos = new Vector3(x, y, z);
	}
	
	// is this card in its target position?
	public bool IsInPosition()
	{
		if (mesh != null)
		{
			Vector3 diff = (mesh.transform.position - targetPos);
			float sqMag = diff.sqrMagnitude;
			// Squared tolerance of 0.01 means within 0.1 units of the target.
			return sqMag < 0.01f;
		}
		
		return false;
	}
	
	// fan to where we're going. only used in setup.
	public void FanTo(float _rotFan)
	{
		// calc max angle
		Vector3 fanVec = mesh.transform.position - targetPos;
		rotFanMaxSqMag = fanVec.sqrMagnitude;
		rotFan = _rotFan;
	}
	
	// debug
	public void Print()
	{
		
	}	
	
	// create the mesh
	public void CreateMesh()
	{
		// can only call this function on a card once.
		if (mesh == null)
		{
			mesh = UnityEngine.Object.Instantiate(GameObject.Find("TemplateCard")) as GameObject;
			
			cardMeshTransform = mesh.transform.Search("heartAce");
			centerTransform = mesh.transform.Search("centerBone");
			shadowTransform1 = cardMeshTransform.Search("cardShadow");
			shadowTransform2 = cardMeshTransform.Search("cardShadow001");
			
			// Start the target at the spawn spot so the card does not drift before MoveTo is
			// called.
			targetPos = mesh.transform.position;
			// no spinny cards
			rotFanMaxSqMag = 1;
			rotFan = 0;
			
			AssetManager.Instance.LoadAsset
			(
				tex, 
				new AssetManager.AssetDownloadedCallback(AssetLoadedCb),
				"tex");
		}
	}
	
	public void AssetLoadedCb(UnityEngine.Object o, string identifier)
	{
		if (cardMeshTransform != null)
		{
			// The texture goes on the second material of the card mesh.
			cardMeshTransform.renderer.materials[1].mainTexture = (Texture)o;
		}
	}
	
	// destroy the mesh
	public void ReleaseMesh()
	{
		UnityEngine.Object.Destroy(mesh);
		mesh = null;
		// The next mesh starts unrevealed, keeping Reveal's state change check in step with it.
		revealed = false;
	}
	
	// this belongs in a data level script
	public void SetShadowVisibility(bool val, bool ally)
	{
		if (mesh != null)
		{
			if (shadowTransform1 != null)
			{
				shadowTransform1.renderer.enabled = val;
				
				// so the shadow doesn't jut out from under the card
				shadowTransform1.localScale = new Vector3(ally ? -0.94f : 1.0f,
										   			   shadowTransform1.localScale.y,
										   			   shadowTransform1.localScale.z);
			}
				
			if (shadowTransform2 != null)
			{
				shadowTransform2.renderer.enabled = val;
				
				// so the shadow doesn't jut out from under the card
				shadowTransform2.localScale = new Vector3(ally ? -0.94f : 1.0f,
										   			   shadowTransform2.localScale.y,
										   			   shadowTransform2.localScale.z);
			}						   
		}
	}
	
	// this belongs in a data level script
	public void Reveal(bool reveal)
	{
		// Rotate only on a state change, so repeated calls do not flip the card again. Needs
		// CreateMesh first.
		if (revealed != reveal)
		{
			revealed = reveal;
			
			// if we're doing direction changes at all, the card looks at the camera.
			// this is also true if we called Reveal() before the CardManager has updated.
			// in either case, we want to allow the rotation in case we need to turn around.
			float dot = Vector3.Dot(cardMeshTransform.forward, GameObject.Find("Main Camera").transform.forward);
			
			// revealing
			if (revealed && dot > -1)
			{
				// rotRate is 180, so each call turns the card over by half a turn.
				centerTransform.Rotate(Vector3.up * rotRate);
			}
			
			// flipping back
			else if (!revealed && dot < 1)
			{
				centerTransform.Rotate(Vector3.up * -rotRate);
			}
		}
	}
	
	public bool IsJoker()
	{
		// Throws if suit was never loaded.
		return suit.Equals("J");
	}
}
