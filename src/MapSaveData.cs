using System;
using System.Xml.Serialization;
using UnityEngine;

// Single save per player.  No more clueless checks everywhere to see if a save file exists for the diamond class.  If there's a save file
// we know all the classes are there (there will be no failure points where one or more classes wasn't added)

public class MapSaveData
{
	public enum NodeStatus { Invisible, Locked, Unlocked, Complete };

	[XmlAttribute("id")]
	public MapManager.MAPS id = 0;
	[XmlIgnore]
	private ulong progress = 0;		// What's available.
	[XmlIgnore]
	private ulong completion = 0;		// Tracks completion of levels that are unlocked.
	[XmlIgnore]
	private ulong visibility = 0;		// What's visible
	[XmlIgnore]
	private ulong visuallyUnlocked = 0;	// What's been tapped
	[XmlAttribute("vinesLifted")]
	public bool vinesLifted = false;	// Have the vines been tapped
	[XmlAttribute("vineLiftPending")]
	public bool vineLiftPending = false; // Has the player passed the node that causes the vine to lift?
	[XmlAttribute("avatarNode")]
	public int avatarNode = 0;			// Index of the node the avatar currently in that FSM knows.
	
	[XmlAttribute("progress")]
	public string progressString
	{
		get { return progress.ToString(); }
		set
		{
			// Falls back to a signed parse so negative values, e.g. "-1", load as their bit
			// pattern (all bits set).
			try
			{
				progress = UInt64.Parse( value );
			}
			catch( System.Exception ex )
			{
				Debug.Log( ex.Message );
				progress = (ulong)(Int64.Parse( value ));
			}
		}
	}
	
	[XmlAttribute("completion")]
	public string completionString
	{
		get { return completion.ToString(); }
		set
		{
			try
			{
				completion = UInt64.Parse( value );
			}
			catch( System.Exception ex )
			{
				Debug.Log( ex.Message );
				completion = (ulong)(Int64.Parse( value ));
			}
		}
	}
	
	[XmlAttribute("visibility")]
	public string visibilityString
	{
		get { return visibility.ToString(); }
		set
		{
			try
			{
				visibility = UInt64.Parse( value );
			}
			catch( System.Exception ex )
			{
				Debug.Log( ex.Message );
				visibility = (ulong)(Int64.Parse( value ));
			}
		}
	}
	
	[XmlAttribute("visuallyUnlocked")]
	public string visuallyUnlockedString
	{
		get { return visuallyUnlocked.ToString(); }
		set
		{
			try
			{
				visuallyUnlocked = UInt64.Parse( value );
			}
			catch( System.Exception ex )
			{
				Debug.Log( ex.Message );
				visuallyUnlocked = (ulong)(Int64.Parse( value ));
			}
		}
	}
	
	public void Setup( MapManager.MAPS _id, ulong _progress )
	{
		id = _id;
		if ( TuneMenu.Instance.fullUnlockForTesting )
		{
			// Testing unlock also marks every unlocked level complete and visually unlocked.
			completion = visuallyUnlocked = _progress;
		}
		// All levels start visible; UpdateInvisibility hides them one at a time.
		visibility = UInt64.MaxValue;
		progress = _progress;
	}
	
	// returns true if the level was previously locked
	public bool UpdateProgress( int unlockedLevel, ref SaveSystem.OverworldLockStatus owStatus )
	{
		// The first unlock on an empty map marks the overworld lock as pending.
		if( this.progress == 0 ) owStatus = SaveSystem.OverworldLockStatus.PendingUnlock;

		bool ret = !(IsLevelUnlocked( unlockedLevel ));
		
		// For levels 32..63 the upper half is shifted down, the bit set and the saved lower 32
		// bits put back, so level 40 sets bit 40.
		uint lower = (uint)this.progress;
		bool high = false;
		if ( unlockedLevel >= 32 )
		{
			high = true;
			unlockedLevel -= 32;
			this.progress = this.progress >> 32;
		}
		this.progress |= ((ulong)1 << (unlockedLevel & 63));
		if ( high == true )
		{
			this.progress = this.progress << 32;
			this.progress |= lower;
		}
		
		return ret;
	}
	
	public void UpdateProgressReverse( int lockedLevel )
	{
		uint lower = (uint)this.progress;
		bool high = false;
		if ( lockedLevel >= 32 )
		{
			high = true;
			lockedLevel -= 32;
			this.progress = this.progress >> 32;
		}
		this.progress &= ~((ulong)1 << ( lockedLevel & 63 ) );
		if ( high == true )
		{
			this.progress = this.progress << 32;
			this.progress |= lower;
		}
	}

	public void UpdateCompletion( int completeLevel )
	{
		uint lower = (uint)this.completion;
		bool high = false;
		if ( completeLevel >= 32 )
		{
			high = true;
			completeLevel -= 32;
			this.completion = this.completion >> 32;
		}
		this.completion |= ((ulong)1 << (completeLevel & 63));
		if ( high == true )
		{
			this.completion = this.completion << 32;
			this.completion |= lower;
		}
	}
	
	// visibility is used to tell which levels are visible.  This is a separate structure because certain
	// levels will locally store difference visibility information through avatar positions, etc
	public void UpdateVisibility( int visibleLevel )
	{
		uint lower = (uint)this.visibility;
		bool high = false;
		if ( visibleLevel >= 32 )
		{
			high = true;
			visibleLevel -= 32;
			this.visibility = this.visibility >> 32;
		}
		this.visibility |= ((ulong)1 << (visibleLevel & 63));
		if ( high == true )
		{
			this.visibility = this.visibility << 32;
			this.visibility |= lower;
		}
	}
	
	public void UpdateInvisibility( int invisibleLevel )
	{
		// Unlike the setters, this clears the bit directly with no split into 32-bit halves.
		this.visibility &= ~((ulong)1 << (invisibleLevel & 63));
	}
	
	// Visually unlocked update, when the player taps you, set a bit so you know they already unlocked this level.
	public void UpdateVisuallyUnlocked( int visUnLevel )
	{
		uint lower = (uint)this.visuallyUnlocked;
		bool high = false;
		if ( visUnLevel >= 32 )
		{
			high = true;
			visUnLevel -= 32;
			this.visuallyUnlocked = this.visuallyUnlocked >> 32;
		}
		this.visuallyUnlocked |= ((ulong)1 << (visUnLevel & 63));
		if ( high == true )
		{
			this.visuallyUnlocked = this.visuallyUnlocked << 32;
			this.visuallyUnlocked |= lower;
		}
	}
	
	public bool IsLevelUnlocked( int levelInQuestion )
	{
		// Casting to long keeps bit 63 usable; the index must be in 0..63.
		return (((long)1 << levelInQuestion) & (long)progress) == ((long)1 << levelInQuestion);
	}
	
	public bool IsLevelComplete( int levelInQuestion )
	{
		return (((long)1 << levelInQuestion) & (long)completion) == ((long)1 << levelInQuestion);
	}
	
	public bool IsLevelVisible( int levelInQuestion )
	{
		return (((long)1 << levelInQuestion) & (long)visibility) == ((long)1 << levelInQuestion);
	}
	
	/// <summary>
	/// Visibility is checked first, then unlock, then completion, so a hidden level is Invisible
	/// whatever its other bits.
	/// </summary>
	public NodeStatus GetNodeStatus( int levelInQuestion )
	{
		if ( IsLevelVisible( levelInQuestion ) )
		{
			if ( IsLevelUnlocked( levelInQuestion ) )
			{
				if ( IsLevelComplete( levelInQuestion ) )
				{
					return NodeStatus.Complete;
				}
				else
				{
					return NodeStatus.Unlocked;
				}
			}
			else
			{
				return NodeStatus.Locked;
			}
		}
		return NodeStatus.Invisible;
	}
	
	public bool IsNodeVisuallyLocked( int levelInQuestion )
	{
		// True when the level has not yet had its unlock shown to the player.
		return (((long)1 << levelInQuestion) & (long)visuallyUnlocked ) == 0;
	}
	
	public bool IsAnyLevelUnlocked()
	{
		return (progress != 0);
	}
	
	public bool AreVinesLifted()
	{
		return vinesLifted;
	}
	
	public bool IsVineLiftPending()
	{
		return vineLiftPending;
	}
	
	public void SetVinesLifted( bool val )
	{
		vinesLifted = val;
	}
	
	public void SetVineLiftPending( bool val )
	{
		vineLiftPending = val;
	}
	
	/// <summary>
	/// The last levels are skipped: 1 for the Joker map, 3 for the others. E.g. with 10 levels on a
	/// suit map only levels 0..6 must be complete.
	/// </summary>
	public bool IsMapComplete( int numLevels )
	{
		bool ret = true;
		bool isSnowMap = (id == MapManager.MAPS.Joker);
		int checkInc = isSnowMap ? 1 : 3;
		for( int i = 0; i < numLevels - checkInc; ++i )
		{
			if( ( ( (long)1 << i ) & (long)this.completion ) == 0 )
			{
				ret = false;
				break;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Highest set bit, or -1 when no level is unlocked.
	/// </summary>
	public int GetLatestUnlockedLevel()
	{
		for( int i = 63; i >= 0; --i )
		{
			if( ( ( (long)1 << i ) & (long)this.progress ) != 0 )
				return i;
		}
		return -1;
	}
	
	public int GetLatestCompletedLevel()
	{
		for( int i = 63; i >= 0; --i )
		{
			if( ( ( (long)1 << i ) & (long)this.completion ) != 0 )
				return i;
		}
		return -1;
	}
}
